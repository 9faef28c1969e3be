using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Peltetra.Auth;
using Peltetra.Desktop;
using Peltetra.Desktop.Services;
using Peltetra.Tests.Auth;
using Peltetra.Tests.Desktop.Data;
using Xunit;
using Peltetra.Tests.Desktop.Views;
using static Peltetra.Desktop.Services.LocalizationService;
using static Peltetra.Tests.Desktop.WindowDriver;

namespace Peltetra.Tests.Desktop.Workspace;

/// <summary>
/// The account, the workspace section, the snapshot push and the weekly report of the main window,
/// against the stand-in (stubs/PeltetraStubServer, sample data: alice, bob, carol; no organization
/// until a test creates one).
/// </summary>
[Collection(DesktopDatabaseCollection.Name)]
public class WorkspaceWindowTests : StubServerTest
{
    private const string Bob = "sub-bob";
    private readonly WorkspaceApiClient _api = new();

    public WorkspaceWindowTests() => ClearDatabase();

    /// <summary>
    /// Opens the window with its session pointed at the stand-in, as the given dev user (or signed
    /// out without one): the session reads the options it was made with (from appsettings.json)
    /// on every call, so the test changes them before the window opens.
    /// </summary>
    private MainWindow OpenAs(string? devSub, string section)
    {
        var window = new MainWindow();
        // The session is private to the window, so reflection reaches it. The options must change
        // before Show starts any call with them.
        var session = (ISessionService)typeof(MainWindow).GetField("_session", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(window)!;
        var o = session.Options;
        (o.ApiBaseUrl, o.Authority, o.CognitoDomain, o.UseDevTestHeader, o.DevTestSub) = (Url, null, null, devSub != null, devSub);
        window.Show();
        Show(window, section);
        return window;
    }

    private async Task<int> TeamOfAliceAndBobAsync()
    {
        // The signed-in user creates the organization and invites bob, so both are members.
        var org = await _api.CreateOrgAsync(Url, null, SignInSub, "Team A", "team");
        Assert.True(await _api.InviteMemberAsync(Url, null, SignInSub, org!.Id, "bob@example.test"));
        return org.Id;
    }

    private async Task<int> MailCount(string sub)
    {
        using var msg = new HttpRequestMessage(HttpMethod.Get, Url + "/reports/weekly-email");
        msg.Headers.Add("X-Peltetra-Test-Sub", sub);
        using var resp = await Http.SendAsync(msg);
        return (await resp.Content.ReadFromJsonAsync<List<JsonElement>>())!.Count;
    }

    /// <summary>The report is due on Sunday from 09:00 local time (WeeklyReportScheduler reads DateTime.Now).</summary>
    private static bool ReportDue => DateTime.Now is { DayOfWeek: DayOfWeek.Sunday, Hour: >= 9 };

    private static async Task UntilAsync(Func<Task<bool>> condition)
    {
        var end = DateTime.UtcNow.AddSeconds(10);
        while (!await condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException();
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }
    }

    [AvaloniaFact]
    public async Task Dev_user_is_restored_at_start_the_report_runs_and_sign_out_forgets_the_account()
    {
        await Grant(SignInSub);
        // MinValue marks no week as sent, so the scheduler may send this week.
        UserSettingsService.MarkWeeklyReportSent(DateTime.MinValue);

        var window = OpenAs(SignInSub, "nav.settings");
        await Until(() => Get<TextBlock>(window, "AccountEmailText").Text == SignInEmail);
        Assert.Equal("pro", Get<TextBlock>(window, "AccountPlanText").Text);
        Assert.False(Get<Button>(window, "SignInButton").IsVisible);

        // Started with the window, the scheduler sends once the report is due.
        if (ReportDue)
            await UntilAsync(async () => await MailCount(SignInSub) == 1);
        else
            Assert.Equal(0, await MailCount(SignInSub));

        Click(window, "SignOutButton");
        await Until(() => Get<TextBlock>(window, "AccountEmailText").Text == T("session.signed_out_hint"));
        Assert.True(Get<Button>(window, "SignInButton").IsVisible);
    }

    [AvaloniaFact]
    public async Task Signed_out_the_workspace_has_no_data_and_a_failed_sign_in_shows_a_toast()
    {
        var toasts = new List<ReminderToastWindow>();
        // Catches every toast window that opens. Disposing the hook removes the handler.
        using var hook = Window.WindowOpenedEvent.AddClassHandler<ReminderToastWindow>((toast, _) => toasts.Add(toast));

        var window = OpenAs(null, "nav.workspace");
        await Until(() => Get<TextBlock>(window, "WorkspaceStatusText").Text == T("workspace.no_data"));
        Assert.False(Get<Button>(window, "NewSprintButton").IsEnabled);

        // Without an Authority the desktop flow runs, and without its Cognito domain it throws.
        Click(window, "SignInButton");
        await Until(() => toasts.Count == 1);
        Assert.Contains("CognitoDomain", toasts[0].FindControl<TextBlock>("MessageText")!.Text);
        Assert.True(Get<Button>(window, "SignInButton").IsEnabled);
        toasts[0].Close();
    }

    [AvaloniaFact]
    public async Task Members_presence_leaderboard_and_sprint_come_from_posted_snapshots()
    {
        var orgId = await TeamOfAliceAndBobAsync();
        // 90 focus minutes and a score of 80 become "1h 30m" and "80" in every list below.
        Assert.True(await _api.PushSnapshotAsync(Url, null, Bob, orgId, new FocusSnapshotDto(90, 80, "Release", "code")));
        var today = DateTime.Today;
        // The sprint runs from today through six days on, so it is current.
        Assert.True(await _api.CreateSprintAsync(Url, null, SignInSub, orgId, "S1", 10, today, today.AddDays(6)));

        var window = OpenAs(SignInSub, "nav.workspace");
        // Waits for both members' contribution rows.
        await Until(() => Rows<MainWindow.SprintContributionRow>(window, "SprintContributionList").Count == 2);

        Assert.StartsWith("Team A", Get<TextBlock>(window, "WorkspaceStatusText").Text);
        var bob = Rows<MainWindow.WorkspaceMemberRow>(window, "WorkspaceMembersList").Single(m => m.Email == "bob@example.test");
        Assert.Equal((T("workspace.role_member"), "80", "1h 30m"), (bob.RoleLabel, bob.ScoreText, bob.FocusText));
        Assert.Contains("Release · code", bob.StatusText);
        var online = Rows<MainWindow.PresenceRow>(window, "PresenceList").Single(p => p.Email == "bob@example.test");
        Assert.Equal((T("workspace.active_now"), "80"), (online.ActiveLabel, online.ScoreText));
        var first = Rows<MainWindow.LeaderboardRow>(window, "LeaderboardList")[0];
        Assert.Equal(("🥇", "bob@example.test", "1h 30m"), (first.Medal, first.Email, first.TotalHoursText));
        Assert.StartsWith("S1 · 1h 30m", Get<TextBlock>(window, "SprintText").Text);
        Assert.Equal(new MainWindow.SprintContributionRow("bob@example.test", "1h 30m"),
            Rows<MainWindow.SprintContributionRow>(window, "SprintContributionList")[0]);

        Click(window, "LeaderboardMonthButton");
        await Until(() => Get<TextBlock>(window, "LeaderboardTitle").Text == T("workspace.leaderboard_month"));
    }

    [AvaloniaFact]
    public async Task Once_the_organization_is_known_the_window_pushes_todays_snapshot()
    {
        // 1800 s + 600 s is 40 minutes today. The score is 1800 / 2400, which is 75.
        new ViewsData()
            .Usage("editor", "Focus", DateTime.Today.AddMinutes(1), 1800)
            .Usage("videos", "Distraction", DateTime.Today.AddMinutes(1), 600)
            .Save();
        var orgId = await TeamOfAliceAndBobAsync();

        OpenAs(SignInSub, "nav.settings");

        OrgMemberStatus? alice = null;
        await UntilAsync(async () =>
        {
            // Bob reads the dashboard of the shared organization to see alice's pushed snapshot.
            alice = (await _api.GetDashboardAsync(Url, null, Bob, orgId))!.Members.Single(m => m.UserSub == SignInSub);
            return alice.LastUpdated != null;
        });
        // LastUpdated stays null until a snapshot arrives, which is why the loop waits on it.
        Assert.Equal((40, 75, "editor"), (alice!.TodayFocusMinutes, alice.TodayFocusScore, alice.CurrentApp));
    }

    [AvaloniaFact]
    public async Task New_sprint_dialog_rejects_bad_input_then_creates_the_sprint()
    {
        var orgId = await TeamOfAliceAndBobAsync();
        var window = OpenAs(SignInSub, "nav.workspace");
        await Until(() => Get<TextBlock>(window, "SprintText").Text == T("workspace.sprint_no_active"));

        Click(window, "NewSprintButton");
        var dialog = window.OwnedWindows.OfType<SprintDialog>().Single();
        var error = dialog.FindControl<TextBlock>("ErrorText")!;
        string Create()
        {
            Click(dialog, "CreateBtn");
            return error.Text!;
        }

        // Each check fails on the first broken rule: name, then a whole-number goal, then the date
        // order.
        Assert.Equal(T("sprint.error_name_required"), Create());
        dialog.FindControl<TextBox>("SprintNameBox")!.Text = "Sprint 9";
        dialog.FindControl<TextBox>("GoalHoursBox")!.Text = "12.5";
        Assert.Equal(T("sprint.error_goal_invalid"), Create());
        dialog.FindControl<TextBox>("GoalHoursBox")!.Text = "12";
        var end = dialog.FindControl<CalendarDatePicker>("EndDatePicker")!;
        // An end date before today breaks the date order.
        end.SelectedDate = DateTime.Today.AddDays(-1);
        Assert.Equal(T("sprint.error_date_order"), Create());
        end.SelectedDate = DateTime.Today.AddDays(13);
        Create();

        await Until(() => Get<TextBlock>(window, "SprintText").Text!.StartsWith("Sprint 9"));
        var sprint = await _api.GetCurrentSprintAsync(Url, null, SignInSub, orgId);
        Assert.Equal((12, DateTime.Today.AddDays(13)), (sprint!.GoalHours, sprint.EndDate));
        Assert.False(dialog.IsVisible);
    }

    [AvaloniaFact]
    public async Task Weekly_report_waits_for_the_entitlement_and_goes_once_a_week()
    {
        // A session of its own, as Bob, with no window running a scheduler.
        var session = new SessionService(new AuthOptions { ApiBaseUrl = Url, UseDevTestHeader = true, DevTestSub = Bob });
        await session.RefreshEntitlementsAsync();
        UserSettingsService.MarkWeeklyReportSent(DateTime.MinValue);
        using var cts = new CancellationTokenSource();

        // Unpaid, the first check returns before anything is sent.
        _ = WeeklyReportScheduler.RunAsync(session, new ReportEmailApiClient(), cts.Token);
        Assert.Equal(0, await MailCount(Bob));

        await Grant(Bob);
        await session.RefreshEntitlementsAsync();
        _ = WeeklyReportScheduler.RunAsync(session, new ReportEmailApiClient(), cts.Token);
        // When the report is not due, the condition holds at once.
        await Until(() => !ReportDue || UserSettingsService.WeeklyReportLastSentWeek > DateTime.MinValue);
        Assert.Equal(ReportDue ? 1 : 0, await MailCount(Bob));
        // A second start in the same week finds the week marked as sent.
        _ = WeeklyReportScheduler.RunAsync(session, new ReportEmailApiClient(), cts.Token);
        // Gives the third run time to send, which it must not.
        await Task.Delay(200);
        Assert.Equal(ReportDue ? 1 : 0, await MailCount(Bob));
        cts.Cancel();
    }
}
