using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Peltetra.Auth;
using Peltetra.Desktop.Services;

namespace Peltetra.Desktop;

/// <summary>
/// The account (sign-in, restore at start, sign-out), the team workspace section, the snapshot
/// push to the first organization and the weekly report that runs from start to quit.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>How often the presence list is refreshed while the workspace section is shown.</summary>
    private static readonly TimeSpan PresenceInterval = TimeSpan.FromSeconds(30);

    private readonly WorkspaceApiClient _workspaceApi = new();
    private readonly CancellationTokenSource _weeklyReportCts = new();
    private bool _accountStarted;
    private string _leaderboardPeriod = "week";

    /// <summary>
    /// Runs on every open (the window is shown again from the tray), so only the first one counts:
    /// the saved session is restored, then the weekly report runs until the window closes.
    /// </summary>
    private async void StartAccount()
    {
        if (_accountStarted) return;
        _accountStarted = true;

        // The session raises its event on whatever thread finished the call.
        _session.SessionChanged += (_, _) => Dispatcher.UIThread.Post(OnSessionChanged);
        LocalizationService.LanguageChanged += ShowAccount;
        Closed += (_, _) =>
        {
            LocalizationService.LanguageChanged -= ShowAccount;
            _weeklyReportCts.Cancel();
            _workspaceSync?.Dispose();
            _presenceTimer?.Stop();
        };
        ShowAccount();

        try
        {
            await _session.RestoreAndRefreshAsync();
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
        _ = WeeklyReportScheduler.RunAsync(_session, new ReportEmailApiClient(), _weeklyReportCts.Token);
    }

    private async void OnSessionChanged()
    {
        ShowAccount();
        if (_session.UserId is null)
        {
            _workspaceSync?.Stop();
            _orgId = 0;
        }
        else
        {
            try
            {
                await FindOrgAsync();
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }
        ScheduleReloadData();
    }

    private void ShowAccount()
    {
        var signedIn = _session.UserId is not null;
        AccountEmailText.Text = signedIn ? _session.Email ?? _session.UserId : LocalizationService.T("session.signed_out_hint");
        AccountPlanText.Text = signedIn ? _session.Plan : "";
        SignInButton.IsVisible = !signedIn;
        SignOutButton.IsVisible = signedIn;
    }

    private async void SignIn_Click(object? s, RoutedEventArgs e)
    {
        SignInButton.IsEnabled = false;
        try
        {
            await _session.SignInInteractiveAsync();
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
        finally
        {
            SignInButton.IsEnabled = true;
        }
    }

    private async void SignOut_Click(object? s, RoutedEventArgs e)
    {
        try
        {
            await _session.SignOutAsync();
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
    }

    private static void ShowError(Exception ex) => new ReminderToastWindow(ex.Message).Show();

    /// <summary>The bearer token, else the dev test header's user, as WeeklyReportScheduler sends them.</summary>
    private async Task<(string? Token, string? DevSub)> CallerAsync()
    {
        var opts = _session.Options;
        return (await _session.GetAccessTokenAsync(), opts.UseDevTestHeader ? opts.DevTestSub : null);
    }

    /// <summary>
    /// The caller's first organization, or null when signed out or in none. The snapshot push
    /// follows it: started when it is first known, stopped when there is none.
    /// </summary>
    private async Task<OrgSummary?> FindOrgAsync()
    {
        var (token, devSub) = await CallerAsync();
        if (string.IsNullOrEmpty(token) && string.IsNullOrEmpty(devSub)) return null;

        var org = (await _workspaceApi.GetMyOrgsAsync(_session.Options.ApiBaseUrl, token, devSub)).FirstOrDefault();
        if (org?.Id == _orgId) return org;

        _workspaceSync?.Stop();
        _orgId = org?.Id ?? 0;
        if (org is null) return null;
        _workspaceSync ??= new WorkspaceSyncService(_session.Options, _session);
        _workspaceSync.Start(_orgId);
        return org;
    }

    private async Task LoadWorkspaceAsync()
    {
        var t = LocalizationService.T;
        WorkspaceMembersList.ItemTemplate ??= new FuncDataTemplate<object>((_, _) => BuildMemberCard());
        PresenceList.ItemTemplate ??= TemplateOf(XamlViewBuilders.BuildContent2);
        LeaderboardList.ItemTemplate ??= TemplateOf(XamlViewBuilders.BuildProfileCard);
        SprintContributionList.ItemTemplate ??= TemplateOf(XamlViewBuilders.BuildContactFocusRow);
        LeaderboardTitle.Text = t(_leaderboardPeriod == "month" ? "workspace.leaderboard_month" : "workspace.leaderboard_week");

        try
        {
            var org = await FindOrgAsync();
            NewSprintButton.IsEnabled = org is not null;
            if (org is null)
            {
                _presenceTimer?.Stop();
                WorkspaceStatusText.Text = t("workspace.no_data");
                WorkspaceMembersList.ItemsSource = null;
                PresenceList.ItemsSource = null;
                LeaderboardList.ItemsSource = null;
                SprintText.Text = "";
                SprintContributionList.ItemsSource = null;
                return;
            }
            WorkspaceStatusText.Text = $"{org.Name} · {string.Format(t("workspace.member_count"), org.MemberCount)}";

            var baseUrl = _session.Options.ApiBaseUrl;
            var (token, devSub) = await CallerAsync();
            var dashboard = await _workspaceApi.GetDashboardAsync(baseUrl, token, devSub, org.Id);
            WorkspaceMembersList.ItemsSource = dashboard?.Members.Select(ToMemberRow).ToList();

            await LoadPresenceAsync(org.Id);

            var board = await _workspaceApi.GetLeaderboardAsync(baseUrl, token, devSub, org.Id, _leaderboardPeriod);
            LeaderboardList.ItemsSource = board?.Leaderboard.Select(ToLeaderboardRow).ToList();

            var sprint = await _workspaceApi.GetCurrentSprintAsync(baseUrl, token, devSub, org.Id);
            SprintText.Text = sprint is null ? t("workspace.sprint_no_active") : SprintSummary(sprint);
            SprintContributionList.ItemsSource = sprint?.MemberContribution
                .Select(c => new SprintContributionRow(c.Email ?? c.UserSub, FormatTime(c.FocusMinutes * 60)))
                .ToList();

            if (_presenceTimer is null)
            {
                _presenceTimer = new DispatcherTimer { Interval = PresenceInterval };
                _presenceTimer.Tick += OnPresenceTick;
            }
            _presenceTimer.Start();
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
    }

    private async Task LoadPresenceAsync(int orgId)
    {
        var (token, devSub) = await CallerAsync();
        var presence = await _workspaceApi.GetPresenceAsync(_session.Options.ApiBaseUrl, token, devSub, orgId);
        PresenceList.ItemsSource = presence?.Members.OrderByDescending(m => m.IsActive).Select(ToPresenceRow).ToList();
    }

    private async void OnPresenceTick(object? sender, EventArgs e)
    {
        if (!WorkspaceSection.IsVisible || _orgId == 0)
        {
            _presenceTimer!.Stop();
            return;
        }
        try
        {
            await LoadPresenceAsync(_orgId);
        }
        catch
        {
            // Background refresh: the next tick tries again.
        }
    }

    private void LeaderboardWeek_Click(object? s, RoutedEventArgs e)
    {
        _leaderboardPeriod = "week";
        ScheduleReloadData();
    }

    private void LeaderboardMonth_Click(object? s, RoutedEventArgs e)
    {
        _leaderboardPeriod = "month";
        ScheduleReloadData();
    }

    private async void NewSprint_Click(object? s, RoutedEventArgs e)
    {
        if (_orgId == 0) return;
        var result = await new SprintDialog().ShowAndGetResultAsync(this);
        if (result is null) return;
        try
        {
            var (token, devSub) = await CallerAsync();
            await _workspaceApi.CreateSprintAsync(_session.Options.ApiBaseUrl, token, devSub, _orgId,
                result.Name, result.GoalFocusHours, result.StartDate, result.EndDate);
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
        ScheduleReloadData();
    }

    private static string SprintSummary(SprintStatus sprint)
    {
        var t = LocalizationService.T;
        var forecast = string.Format(
            t(sprint.OnTrack ? "workspace.sprint_forecast_on_track" : "workspace.sprint_forecast_off_track"),
            sprint.ProjectedTotalMinutes / 60, sprint.ProjectedTotalMinutes % 60);
        var text = $"{sprint.Name} · {FormatTime(sprint.ActualMinutes * 60)} / {t("workspace.sprint_goal_prefix")} "
                   + $"{sprint.GoalHours}{t("time.hour_short")} ({sprint.ProgressPct}%) · "
                   + $"{sprint.DaysLeft} {t("workspace.sprint_days_left")}\n{forecast}";
        return sprint.MemberContribution.Count == 0 ? text : $"{text}\n{t("workspace.sprint_contribution")}";
    }

    private static WorkspaceMemberRow ToMemberRow(OrgMemberStatus m)
    {
        var t = LocalizationService.T;
        var updated = m.LastUpdated is { } at
            ? $"{t("workspace.updated")} {at.ToLocalTime():HH:mm}"
            : t("workspace.never_seen");
        return new WorkspaceMemberRow(
            InitialOf(m.Email),
            m.Email,
            RoleBrush(m.Role),
            RoleText(m.Role),
            JoinParts(m.CurrentGoal, m.CurrentApp, updated),
            ScoreFill(m.TodayFocusScore),
            m.TodayFocusScore?.ToString() ?? "–",
            FormatTime((m.TodayFocusMinutes ?? 0) * 60),
            t("workspace.today"));
    }

    private static PresenceRow ToPresenceRow(PresenceMember m)
    {
        var t = LocalizationService.T;
        var email = m.Email ?? m.UserSub;
        string status;
        if (m.IsActive)
            status = JoinParts(m.CurrentGoal, m.CurrentApp,
                string.Format(t("workspace.active_since"), m.ActiveSinceMinutes ?? 0, t("time.min")));
        else if (m.LastSeen is { } seen)
            status = $"{t("workspace.last_seen")} {seen.ToLocalTime():HH:mm}";
        else
            status = t("workspace.never_seen");

        return new PresenceRow(
            Brush.Parse("#313244"),
            InitialOf(email),
            Brush.Parse(m.IsActive ? "#A6E3A1" : "#45475A"),
            email,
            t(m.IsActive ? "workspace.active_now" : "workspace.offline"),
            Brush.Parse(m.IsActive ? "#A6E3A1" : "#6C7086"),
            status,
            m.TodayFocusScore?.ToString() ?? "–",
            ScoreInk(m.TodayFocusScore),
            FormatTime((m.TodayFocusMinutes ?? 0) * 60));
    }

    private static LeaderboardRow ToLeaderboardRow(LeaderboardEntry e)
    {
        var t = LocalizationService.T;
        return new LeaderboardRow(
            e.Medal,
            InitialOf(e.Email),
            e.Email,
            $"{e.ActiveDays} {t("workspace.active_days")}",
            string.Format(t("workspace.avg_score"), e.AvgFocusScore),
            FormatTime(e.TotalFocusMinutes * 60));
    }

    private static string InitialOf(string? email) =>
        string.IsNullOrEmpty(email) ? "?" : char.ToUpperInvariant(email[0]).ToString();

    private static string JoinParts(params string?[] parts) =>
        string.Join(" · ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));

    private static string RoleText(string role) => role switch
    {
        "owner" => LocalizationService.T("workspace.role_owner"),
        "admin" => LocalizationService.T("workspace.role_admin"),
        _ => LocalizationService.T("workspace.role_member"),
    };

    private static IBrush RoleBrush(string role) => Brush.Parse(role switch
    {
        "owner" => "#6B4FA0",
        "admin" => "#2F5F8F",
        _ => "#45475A",
    });

    /// <summary>The score circle's fill: green from 70, amber from 40, red below, grey without a score.</summary>
    private static IBrush ScoreFill(int? score) => Brush.Parse(score switch
    {
        null => "#313244",
        >= 70 => "#2E6B3F",
        >= 40 => "#7A5A1E",
        _ => "#7A2E3B",
    });

    /// <summary>The score text's colour, on the same bands as <see cref="ScoreFill"/>.</summary>
    private static IBrush ScoreInk(int? score) => Brush.Parse(score switch
    {
        null => "#6C7086",
        >= 70 => "#A6E3A1",
        >= 40 => "#FAB387",
        _ => "#F38BA8",
    });

    // --- Workspace rows (each holds what its card binds) ---

    public sealed record WorkspaceMemberRow(
        string Initial,
        string Email,
        IBrush RoleBg,
        string RoleLabel,
        string StatusText,
        IBrush ScoreBg,
        string ScoreText,
        string FocusText,
        string TodayLabel);

    public sealed record PresenceRow(
        IBrush AvatarBg,
        string Initial,
        IBrush StatusDot,
        string Email,
        string ActiveLabel,
        IBrush ActiveLabelColor,
        string StatusLine,
        string ScoreText,
        IBrush ScoreColor,
        string FocusText);

    public sealed record LeaderboardRow(
        string Medal,
        string Initial,
        string Email,
        string ActiveDaysText,
        string AvgScoreText,
        string TotalHoursText);

    public sealed record SprintContributionRow(string Email, string FocusText);
}
