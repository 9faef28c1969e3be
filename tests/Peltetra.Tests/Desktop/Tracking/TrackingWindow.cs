using System.Reflection;
using Avalonia.Controls;
using Peltetra.Desktop;
using Peltetra.Domain.Enums;
using Peltetra.Infrastructure.Data;

namespace Peltetra.Tests.Desktop.Tracking;

/// <summary>
/// What the tracking tests read beside WindowDriver: the alert the window holds, and a database
/// without tracked apps.
/// </summary>
internal static class TrackingWindow
{
    /// <summary>
    /// The one alert the window holds open, if any.
    /// </summary>
    public static AlertNotificationWindow? Alert(MainWindow window) =>
        (AlertNotificationWindow?)typeof(MainWindow)
            .GetField("_alertWindow", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(window);

    public static string? AlertTitle(MainWindow window) =>
        Alert(window)?.FindControl<TextBlock>("AlertTitleText")!.Text;

    /// <summary>
    /// Removes every usage record and app group, leaving the four categories.
    /// </summary>
    public static void ClearApps()
    {
        using var db = new AppDbContext();
        db.AppUsageRecords.RemoveRange(db.AppUsageRecords);
        db.SaveChanges();
        db.Groups.RemoveRange(db.Groups.Where(g => g.Type == GroupType.App));
        db.SaveChanges();
    }
}
