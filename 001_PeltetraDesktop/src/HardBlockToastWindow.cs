/*
 * Shows a toast with the given app name plus a fixed suffix, near the top-right of the primary
 * screen, and closes it after three seconds.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using System;


namespace Peltetra.Desktop
{
    public partial class HardBlockToastWindow : Window
    {
        public HardBlockToastWindow()
        {
            InitializeComponent();
        }

        public HardBlockToastWindow(string appName)
        {
            InitializeComponent();
            AppNameText.Text = appName + " engellendi";

            PositionWindow();

            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            timer.Tick += (_, _) =>
            {
                // Stopping first keeps the timer from ticking again on a closed window.
                timer.Stop();
                Close();
            };
            timer.Start();
        }

        private void PositionWindow()
        {
            var screen = Screens.Primary;
            if (screen is null) return;
            var wa = screen.WorkingArea;
            // Width and margins are scaled to pixels: Width 300 at Scaling 1.5 gives Right minus
            // 480, and Y plus 135.
            Position = new PixelPoint(
                (int)(wa.Right - (Width + 20) * screen.Scaling),
                (int)(wa.Y + 90 * screen.Scaling));
        }
    }
}
