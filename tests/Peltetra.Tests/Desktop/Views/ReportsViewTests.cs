using Avalonia.Headless.XUnit;
using Peltetra.Desktop;
using Peltetra.Tests.Desktop.Data;
using Xunit;
using static Peltetra.Desktop.Services.LocalizationService;
using static Peltetra.Tests.Desktop.Views.ViewsData;

namespace Peltetra.Tests.Desktop.Views;

/// <summary>
/// Tests in one xUnit collection never run in parallel, so these never clear or fill the shared
/// database while another desktop test is reading it.
/// </summary>
[Collection(DesktopDatabaseCollection.Name)]
public class ReportsViewTests
{
    private static List<MainWindow.ScoreTrendRow> Trend(MainWindow window) =>
        WindowDriver.Rows<MainWindow.ScoreTrendRow>(window, "ScoreTrendList");

    /// <summary>The day breakdown lies in the Tasks section, which loads it.</summary>
    private static List<MainWindow.DailyBreakdownRow> Days(MainWindow window)
    {
        // Leaves the window on the Tasks section, so any assertion on the Reports lists has to
        // come before this call.
        WindowDriver.Show(window, "nav.tasks");
        return WindowDriver.Rows<MainWindow.DailyBreakdownRow>(window, "DailyBreakdownList");
    }

    [AvaloniaFact]
    public void Reports_show_the_weeks_scores_categories_top_apps_and_days()
    {
        // Week totals are 4200 s of Focus (3000 today and 1200 three days ago) and 600 s of
        // Distraction. Only the Focus sessions, 50 and 25 minutes, count toward the day rows.
        new ViewsData()
            .Usage("views-editor", "Focus", Today.AddHours(10), 3000)
            .Usage("views-browser", "Distraction", Today.AddHours(11), 600)
            .Usage("views-editor", "Focus", Today.AddDays(-3), 1200)
            .Session("Focus", Today.AddHours(9), 50)
            .Session("Break", Today.AddHours(10), 5)
            .Session("Focus", Today.AddDays(-3), 25)
            .Save();

        var window = WindowDriver.Open("nav.reports");

        var trend = Trend(window);
        // Index 0 is six days ago and the last index is today. Day -3 scores 1200 s over 20 whole
        // minutes, which is 100. Today scores 3000 s over 60 whole minutes, 83.3, shown as 83.
        Assert.Equal(new[] { "0", "0", "0", "100", "0", "0", "83" }, trend.Select(t => t.ScoreLabel));
        // 99.6 is 83 × 1.2.
        Assert.Equal((T("common.today"), true, 99.6), (trend[^1].DayLabel, trend[^1].IsToday, trend[^1].BarHeight));
        // 4200 s is 70 minutes and 600 s is 10. The widths 350 and 50 keep the same 7 : 1 ratio,
        // five per minute here.
        Assert.Equal(new[] { (T("category.focus"), "1h 10m", 350.0), (T("category.distraction"), "10m", 50.0) },
            WindowDriver.Rows<MainWindow.CategoryDistRow>(window, "CategoryDistList").Select(c => (c.CategoryName, c.DurationLabel, c.BarWidth)));
        // Ranked by weekly total, so views-editor adds up today and day -3 (1h 10m).
        Assert.Equal(new[] { new MainWindow.WeeklyAppRow("#1", "views-editor", "1h 10m"), new MainWindow.WeeklyAppRow("#2", "views-browser", "10m") },
            WindowDriver.Rows<MainWindow.WeeklyAppRow>(window, "WeeklyAppsList"));
        var days = Days(window);
        Assert.Equal(7, days.Count);
        // The 5-minute Break session adds neither minutes nor a session count.
        Assert.Equal(($"50 {T("time.min")}", $"1 {T("time.sessions")}"), (days[^1].FocusText, days[^1].SessionCount));
        // The rows run oldest first like the trend, so index 3 is three days ago.
        Assert.Equal($"25 {T("time.min")}", days[3].FocusText);
    }

    [AvaloniaFact]
    public void A_days_score_counts_focus_seconds_against_whole_non_idle_minutes()
    {
        // 100 + 79 = 179 s of non-idle time is 2 whole minutes. The 600 idle seconds stay out of
        // the count. Day -2 has 59 s, so 0 whole minutes.
        new ViewsData()
            .Usage("views-editor", "Focus", Today.AddHours(9), 100)
            .Usage("views-shell", "Neutral", Today.AddHours(10), 79)
            .Usage("Idle", "Idle", Today.AddHours(11), 600, idle: true)
            .Usage("views-editor", "Focus", Today.AddDays(-2), 59)
            .Save();

        var trend = Trend(WindowDriver.Open("nav.reports"));

        // 100 s over 2 whole minutes, not over 179 s; under one whole minute scores 0.
        Assert.Equal(("83", "0"), (trend[^1].ScoreLabel, trend[^3].ScoreLabel));
    }

    [AvaloniaFact]
    public void The_week_is_today_and_the_six_days_before_and_an_empty_day_shows_zero()
    {
        // Each pair straddles the start of the week: the rows at exactly six days ago count, and
        // those one second earlier must not.
        new ViewsData()
            .Usage("views-editor", "Focus", Today.AddDays(-6), 600)
            .Usage("views-outside", "Distraction", Today.AddDays(-6).AddSeconds(-1), 600)
            .Session("Focus", Today.AddDays(-6), 25)
            .Session("Focus", Today.AddDays(-6).AddSeconds(-1), 25)
            .Save();

        var window = WindowDriver.Open("nav.reports");

        var trend = Trend(window);
        Assert.Equal(7, trend.Count);
        // Day -5 has no rows, and it scores 0 with a zero-height bar rather than failing on an
        // empty day.
        Assert.Equal(("100", "0", 0.0), (trend[0].ScoreLabel, trend[1].ScoreLabel, trend[1].BarHeight));
        Assert.Equal(T("category.focus"), Assert.Single(WindowDriver.Rows<MainWindow.CategoryDistRow>(window, "CategoryDistList")).CategoryName);
        Assert.Equal("views-editor", Assert.Single(WindowDriver.Rows<MainWindow.WeeklyAppRow>(window, "WeeklyAppsList")).AppName);
        var days = Days(window);
        Assert.Equal($"25 {T("time.min")}", days[0].FocusText);
        // The session one second before the week does not reach any row.
        Assert.All(days.Skip(1), d => Assert.Equal(($"0 {T("time.min")}", $"0 {T("time.sessions")}", 0.0), (d.FocusText, d.SessionCount, d.BarWidth)));
    }
}
