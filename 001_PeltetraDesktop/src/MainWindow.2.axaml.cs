/*
 * Holds static read-only brushes, parsed once from hex colors and shared by every MainWindow
 * instance, named for dashboard dots and calendar elements.
 */
using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Peltetra.Infrastructure.Data;

namespace Peltetra.Desktop
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The dashboard dot colors repeat the CalFocusBrush and CalBreakBrush hex values, but as
        /// separate brush objects.
        /// </summary>
        private static readonly IBrush DashboardFocusDot = new SolidColorBrush(Color.Parse("#A6E3A1"));
        private static readonly IBrush DashboardBreakDot = new SolidColorBrush(Color.Parse("#89B4FA"));
        private static readonly IBrush CalFocusBrush = new SolidColorBrush(Color.Parse("#A6E3A1"));
        private static readonly IBrush CalBreakBrush = new SolidColorBrush(Color.Parse("#89B4FA"));
        private static readonly IBrush CalAppBrush = new SolidColorBrush(Color.Parse("#F5C2E7"));
        /// <summary>
        /// Uses the same hex value as the break brushes.
        /// </summary>
        private static readonly IBrush CalWeekBrush = new SolidColorBrush(Color.Parse("#89B4FA"));
        private static readonly IBrush CalMutedBrush = new SolidColorBrush(Color.Parse("#6C7086"));
    }
}
