using Avalonia.Headless.XUnit;
using Peltetra.Desktop;
using Peltetra.Tests.Desktop.Data;
using Xunit;
using static Peltetra.Desktop.Services.LocalizationService;
using static Peltetra.Tests.Desktop.Views.ViewsData;

namespace Peltetra.Tests.Desktop.Views;

[Collection(DesktopDatabaseCollection.Name)]
public class ActivityViewTests
{
    private static MainWindow OpenActivity()
    {
        // The views-old record starts yesterday at 23:00, so it stays out of today's lists.
        new ViewsData()
            .Usage("views-editor", "Focus", Today.AddHours(9), 1200)
            .Usage("views-browser", "Distraction", Today.AddHours(10), 300)
            .Usage("views-editor", "Focus", Today.AddHours(11), 600)
            .Usage("views-old", "Neutral", Today.AddDays(-1).AddHours(23), 5000)
            .Save();
        return WindowDriver.Open("nav.activity");
    }

    /// <summary>
    /// Rows become tuples so that a whole list can be compared in one assertion.
    /// </summary>
    private static List<(string, string, string, string)> Rows(MainWindow window) =>
        WindowDriver.Rows<MainWindow.ActivityRow>(window, "ActivityList")
            .Select(r => (r.AppName, r.Category, r.TimeRange, r.DurationText)).ToList();

    [AvaloniaFact]
    public void Activity_lists_each_of_todays_records_latest_first()
    {
        var window = OpenActivity();

        // Each range runs from the start to the start plus the duration. For example, 1200 s from
        // 09:00 gives 09:00 – 09:20, shown as 20m.
        Assert.Equal(new[]
        {
            ("views-editor", T("category.focus"), "11:00 – 11:10", "10m"),
            ("views-browser", T("category.distraction"), "10:00 – 10:05", "5m"),
            ("views-editor", T("category.focus"), "09:00 – 09:20", "20m"),
        }, Rows(window));
    }

    [AvaloniaFact]
    public void Summary_sums_each_app_from_its_first_start_to_its_last_end_and_detail_switches_back()
    {
        var window = OpenActivity();

        WindowDriver.Click(window, "ActivitySummaryButton");
        // The summary spans each app from its first start to its last end: the editor runs 09:00 –
        // 11:10 with 1200 + 600 = 1800 s, shown as 30m.
        Assert.Equal(new[]
        {
            ("views-editor", T("category.focus"), "09:00 – 11:10", "30m"),
            ("views-browser", T("category.distraction"), "10:00 – 10:05", "5m"),
        }, Rows(window));

        WindowDriver.Click(window, "ActivityDetailButton");
        Assert.Equal(3, Rows(window).Count);
    }
}
