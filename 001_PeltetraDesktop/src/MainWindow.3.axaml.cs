/*
 * Immutable row records that hold already formatted text and brushes, so the main window's
 * dashboard, session, activity, calendar and project lists can bind to them directly.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace Peltetra.Desktop;

public partial class MainWindow : Window
{
public sealed record SectionView(string Name, Control Control);

// --- Dashboard data rows ---

public sealed record TopAppRow(string AppName, int TotalSeconds)
{
    /// <summary>
    /// Computed on every read from TotalSeconds through the window's FormatDuration helper, so it
    /// always matches the stored seconds.
    /// </summary>
    public string TotalDuration => FormatDuration(TotalSeconds);
}

public sealed record RecentSessionRow(
    string TypeText,
    IBrush DotBrush,
    string TimeRange,
    string DurationText);

public sealed record ActivityRow(
    string AppName,
    string Category,
    string TimeRange,
    string DurationText);

public sealed record CalendarRow(
    string MainText,
    string SubText,
    IBrush DotBrush,
    string DurationText);

public sealed record ProjectOption(int Id, string Name)
{
    /// <summary>
    /// Returning only Name makes list or combo controls without an item template show the project
    /// name rather than the record's generated text.
    /// </summary>
    public override string ToString() => Name;
}

public sealed record ProjectRow(
    int Id,
    string Name,
    string Description,
    string TaskCount,
    string CreatedText,
    string DetailLabel,
    string DeleteLabel);
}
