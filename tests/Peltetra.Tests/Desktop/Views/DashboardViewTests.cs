using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Controls;
using Peltetra.Desktop;
using Peltetra.Desktop.Services;
using Peltetra.Tests.Desktop.Data;
using Xunit;
using static Peltetra.Desktop.Services.LocalizationService;
using static Peltetra.Tests.Desktop.Views.ViewsData;

namespace Peltetra.Tests.Desktop.Views;

[Collection(DesktopDatabaseCollection.Name)]
public class DashboardViewTests
{
    [AvaloniaFact]
    public async Task Dashboard_shows_todays_top_apps_recent_sessions_goal_and_pending_reminders()
    {
        // Top apps sum each app's records: 1200 + 600 = 1800 s for the editor. Idle use and
        // yesterday's record are left out.
        new ViewsData()
            .Usage("views-editor", "Focus", Today.AddHours(9), 1200)
            .Usage("views-browser", "Distraction", Today.AddHours(10), 300)
            .Usage("views-editor", "Focus", Today.AddHours(11), 600)
            .Usage("Idle", "Idle", Today.AddHours(12), 900, idle: true)
            .Usage("views-old", "Neutral", Today.AddDays(-1), 5000)
            .Session("Focus", Today.AddHours(9), 30)
            .Session("Break", Today.AddHours(9.5), 5)
            .Reminder(DateTime.Now.AddHours(2))
            .Save();

        var text = await OpenWithGoal(60);

        var apps = WindowDriver.Rows<MainWindow.TopAppRow>(text.Window, "TopAppsList");
        Assert.Equal(new[] { ("views-editor", 1800), ("views-browser", 300) }, apps.Select(a => (a.AppName, a.TotalSeconds)));
        var sessions = WindowDriver.Rows<MainWindow.RecentSessionRow>(text.Window, "RecentSessionsList");
        // Recent sessions are listed newest first: the break at 09:30 comes before the focus
        // session at 09:00.
        Assert.Equal(new[] { T("calendar.break_session"), T("calendar.focus_session") }, sessions.Select(s => s.TypeText));
        Assert.Equal(Color.Parse("#89B4FA"), ((ISolidColorBrush)sessions[0].DotBrush).Color);
        Assert.Equal($"30 {T("time.min")}", sessions[1].DurationText);
        // Against a 60-minute goal, the 30 focus minutes leave 30. Break time does not count
        // toward it.
        Assert.EndsWith(string.Format(T("dashboard.goal_remaining"), 30, T("time.min")), text.Focus);
        Assert.Equal($"{T("dashboard.pending_reminders")}: 1", text.Reminders);
    }

    [AvaloniaFact]
    public async Task Focus_sessions_of_the_whole_goal_reach_it()
    {
        // 40 + 20 = 60 focus minutes today meet the goal. Yesterday's 60 minutes are not counted.
        new ViewsData()
            .Session("Focus", Today.AddHours(8), 40)
            .Session("Focus", Today.AddHours(9), 20)
            .Session("Focus", Today.AddDays(-1), 60)
            .Save();

        var text = await OpenWithGoal(60);

        Assert.StartsWith($"{T("dashboard.focus_time_label")}: 60 {T("time.min")}", text.Focus);
        Assert.EndsWith(T("dashboard.goal_reached"), text.Focus);
    }

    private static async Task<(MainWindow Window, string Focus, string Reminders)> OpenWithGoal(int goal)
    {
        // The goal is a saved setting, so it is restored only after the window has been opened and
        // its texts read.
        var saved = UserSettingsService.DailyGoalMinutes;
        UserSettingsService.SaveDailyGoal(goal);
        try
        {
            var window = WindowDriver.Open();
            // The dashboard loads asynchronously, so this waits until its top-apps list is bound.
            await WindowDriver.Until(() => WindowDriver.Get<ItemsControl>(window, "TopAppsList").ItemsSource != null);
            return (window, WindowDriver.Get<TextBlock>(window, "DashboardFocusText").Text!,
                WindowDriver.Get<TextBlock>(window, "PendingRemindersText").Text!);
        }
        finally
        {
            UserSettingsService.SaveDailyGoal(saved);
        }
    }
}
