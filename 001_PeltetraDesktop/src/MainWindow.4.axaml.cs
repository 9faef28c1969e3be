/*
 * Declares immutable positional records nested in the partial MainWindow, each holding one row's
 * values mostly as preformatted strings and numeric bar sizes.
 */
using Peltetra.Domain;
using Peltetra.Domain.Entities;
using Peltetra.Auth;
using Peltetra.Infrastructure.Data;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using System.Text.Json;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Media.Imaging;

namespace Peltetra.Desktop;

public partial class MainWindow : Window
{
    /// <summary>
    /// Positional records expose init-only properties and compare by value across every member, so
    /// two rows with identical fields count as equal.
    /// </summary>
    public sealed record TaskRow(int Id, string Title, string ProjectName, bool IsCompleted, string CreatedText, string DeleteLabel);
    public sealed record DailyBreakdownRow(string DayName, double BarWidth, string FocusText, string SessionCount);
    public sealed record WeeklyAppRow(string Rank, string AppName, string TotalDuration);
    public sealed record ScoreTrendRow(string ScoreLabel, string DayLabel, double BarHeight, string BarColor, string ScoreColor, bool IsToday);
    public sealed record CategoryDistRow(string CategoryName, string DurationLabel, double BarWidth, string BarColor);
    /// <summary>
    /// LastSyncAt is a string rather than a date type, so any formatting must happen before a row
    /// is built.
    /// </summary>
    public sealed record IntegrationRow(int Id, string Name, string ServiceType, string LastSyncAt, string DeleteLabel);
    public sealed record ProjectDetailTaskRow(int Id, string Title, string StatusText, string CreatedText, string ExternalUrl, string OpenLabel, string FocusLabel);
}
