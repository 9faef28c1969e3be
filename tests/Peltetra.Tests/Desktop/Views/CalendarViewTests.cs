using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using Peltetra.Desktop;
using Peltetra.Tests.Desktop.Data;
using Xunit;
using static Peltetra.Desktop.Services.LocalizationService;
using static Peltetra.Tests.Desktop.Views.ViewsData;

namespace Peltetra.Tests.Desktop.Views;

[Collection(DesktopDatabaseCollection.Name)]
public class CalendarViewTests
{
    private static List<MainWindow.CalendarRow> Rows(MainWindow window) =>
        WindowDriver.Rows<MainWindow.CalendarRow>(window, "CalendarList");

    /// <summary>
    /// The color is compared as its #aarrggbb string.
    /// </summary>
    private static string Color(MainWindow.CalendarRow row) => ((ISolidColorBrush)row.DotBrush).Color.ToString();

    [AvaloniaFact]
    public void Calendar_shows_todays_sessions_then_its_apps()
    {
        // The break is added before the focus session, yet the rows come out by start time. The
        // idle usage and yesterday's session do not appear.
        new ViewsData()
            .Session("Break", Today.AddHours(9).AddMinutes(25), 5)
            .Session("Focus", Today.AddHours(9), 25, "Write report")
            .Usage("views-editor", "Focus", Today.AddHours(10), 1200)
            .Usage("views-editor", "Focus", Today.AddHours(11), 600)
            .Usage("views-browser", "Distraction", Today.AddHours(12), 300)
            .Usage("Idle", "Idle", Today.AddHours(13), 900, idle: true)
            .Session("Focus", Today.AddDays(-1).AddHours(9), 25)
            .Save();

        var window = WindowDriver.Open("nav.calendar");

        Assert.Equal(Today, WindowDriver.Get<CalendarDatePicker>(window, "CalendarDayPicker").SelectedDate);
        var rows = Rows(window);
        // Apps are grouped one row per app with their record count: 1200 + 600 s gives 30m for the
        // editor.
        Assert.Equal(new[]
        {
            (T("calendar.focus_session"), "09:00 – 09:25 · Write report", "25 " + T("time.min"), "#ffa6e3a1"),
            (T("calendar.break_session"), "09:25 – 09:30", "5 " + T("time.min"), "#ff89b4fa"),
            ("views-editor", $"{T("calendar.app_usage")} · {string.Format(T("calendar.category_records"), T("category.focus"), 2)}", "30m", "#fff5c2e7"),
            ("views-browser", $"{T("calendar.app_usage")} · {string.Format(T("calendar.category_records"), T("category.distraction"), 1)}", "5m", "#fff5c2e7"),
        }, rows.Select(r => (r.MainText, r.SubText, r.DurationText, Color(r))));
    }

    [AvaloniaFact]
    public void A_picked_day_shows_its_own_rows_and_an_empty_day_one_row_saying_so()
    {
        new ViewsData()
            .Session("Focus", Today.AddHours(9), 25)
            .Usage("views-editor", "Focus", Today.AddDays(-1).AddHours(23).AddMinutes(50), 1200)
            .Save();
        var window = WindowDriver.Open("nav.calendar");
        var picker = WindowDriver.Get<CalendarDatePicker>(window, "CalendarDayPicker");

        picker.SelectedDate = Today.AddDays(-1);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(new[] { "views-editor" }, Rows(window).Select(r => r.MainText));

        picker.SelectedDate = Today.AddDays(-2);
        Dispatcher.UIThread.RunJobs();
        // A day with no records shows one placeholder row with an empty duration.
        var empty = Assert.Single(Rows(window));
        Assert.Equal((T("calendar.no_records_title"), T("calendar.no_records_desc"), ""), (empty.MainText, empty.SubText, empty.DurationText));
    }
}
