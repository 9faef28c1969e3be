using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Microsoft.EntityFrameworkCore;
using Peltetra.Desktop.Services;
using Peltetra.Domain.Entities;
using Peltetra.Domain.Enums;
using Peltetra.Infrastructure.Data;
using static Peltetra.Desktop.Services.LocalizationService;

namespace Peltetra.Desktop;

/// <summary>
/// The views filled from the local database: the dashboard's lists and daily goal, today's
/// activity, one calendar day and the reports of the last seven days.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// The reports cover this many days, today the last of them.
    /// </summary>
    private const int ReportDays = 7;

    /// <summary>
    /// How many apps the top lists show, and how many sessions the dashboard shows.
    /// </summary>
    private const int TopCount = 5;

    /// <summary>
    /// The track height of BuildScoreBarView, so a score of 100 fills it.
    /// </summary>
    private const double ScoreBarHeight = 120;

    /// <summary>
    /// The bar of the whole week's time in the category distribution.
    /// </summary>
    private const double CategoryBarWidth = 400;

    /// <summary>
    /// The bar of a day that reached the daily goal in the day breakdown.
    /// </summary>
    private const double BreakdownBarWidth = 100;

    private static readonly IBrush AccentBrush = new SolidColorBrush(Color.Parse("#89B4FA"));
    private static readonly IBrush ActionTextBrush = new SolidColorBrush(Color.Parse("#1E1E2E"));
    private static readonly IBrush SmallButtonBrush = new SolidColorBrush(Color.Parse("#313244"));
    private static readonly IBrush LinkMutedBrush = new SolidColorBrush(Color.Parse("#6C7086"));

    /// <summary>
    /// The activity list's two item templates: one row per record, or one per app.
    /// </summary>
    private IDataTemplate? _activityDetailTemplate;
    private IDataTemplate? _activitySummaryTemplate;

    /// <summary>
    /// Sets the item templates of these views and the templates of the buttons they style, on the
    /// first load of any of them.
    /// </summary>
    private void EnsureViewTemplates()
    {
        if (_activityDetailTemplate is not null) return;
        _activityDetailTemplate = TemplateOf(XamlViewBuilders.BuildPrimaryView);
        _activitySummaryTemplate = TemplateOf(XamlViewBuilders.BuildSecondaryView);
        TopAppsList.ItemTemplate = TemplateOf(XamlViewBuilders.BuildHeaderRow);
        RecentSessionsList.ItemTemplate = TemplateOf(XamlViewBuilders.BuildItemRow);
        CalendarList.ItemTemplate = TemplateOf(XamlClosure_1.Build_10);
        ScoreTrendList.ItemTemplate = TemplateOf(XamlViewBuilders.BuildScoreBarView);
        CategoryDistList.ItemTemplate = TemplateOf(XamlViewBuilders.BuildCategoryRowView);
        WeeklyAppsList.ItemTemplate = TemplateOf(XamlViewBuilders.BuildRankedAppView);

        // The dashboard's add buttons are its primary actions.
        var actionTemplate = new FuncControlTemplate((_, scope) =>
            (Control)XamlViewBuilders.BuildButtonTemplate(new BuilderServices(this, scope)));
        foreach (var button in new[] { AddReminderButton, AddNoteButton })
        {
            button.Template = actionTemplate;
            button.Background = AccentBrush;
            button.Foreground = ActionTextBrush;
            button.CornerRadius = new CornerRadius(6);
            button.Padding = new Thickness(14, 6);
        }

        // Quit under the score bar is a small button of its panel.
        QuitButton.Template = new FuncControlTemplate((_, scope) =>
            (Control)XamlViewBuilders.BuildBorderTemplate(new BuilderServices(this, scope)));
        QuitButton.Background = SmallButtonBrush;
        QuitButton.Padding = new Thickness(10, 4);

        // The activity's two modes are links; LoadActivity colours the one shown.
        var linkTemplate = (ControlTemplate)Resources["LinkActionTemplate"]!;
        ActivityDetailButton.Template = linkTemplate;
        ActivitySummaryButton.Template = linkTemplate;
    }

    private void LoadDashboard()
    {
        EnsureViewTemplates();
        var today = DateTime.Today;
        var tomorrow = today.AddDays(1);
        using var db = new AppDbContext();

        TopAppsList.ItemsSource = UsageBetween(db, today, tomorrow)
            .Where(r => !r.IsIdle)
            .GroupBy(r => r.AppName)
            .Select(g => new TopAppRow(g.Key, g.Sum(r => r.DurationSeconds)))
            .OrderByDescending(a => a.TotalSeconds)
            .Take(TopCount)
            .ToList();

        RecentSessionsList.ItemsSource = db.Sessions.AsNoTracking()
            .OrderByDescending(s => s.StartTime)
            .Take(TopCount)
            .ToList()
            .Select(s => new RecentSessionRow(SessionText(s), IsBreak(s) ? DashboardBreakDot : DashboardFocusDot,
                $"{s.StartTime:g} – {s.EndTime:t}", MinutesText(s.Duration)))
            .ToList();

        var focusMinutes = db.Sessions
            .Where(s => s.Type == "Focus" && s.StartTime >= today && s.StartTime < tomorrow)
            .Sum(s => s.Duration);
        var goal = UserSettingsService.DailyGoalMinutes;
        var progress = focusMinutes >= goal
            ? T("dashboard.goal_reached")
            : string.Format(T("dashboard.goal_remaining"), goal - focusMinutes, T("time.min"));
        DashboardFocusText.Text =
            $"{T("dashboard.focus_time_label")}: {MinutesText(focusMinutes)} / {T("dashboard.daily_goal")}: {MinutesText(goal)} · {progress}";
        PendingRemindersText.Text = $"{T("dashboard.pending_reminders")}: {_reminderService.PendingCount}";
    }

    /// <summary>
    /// Today's records, the latest first, or one row per app (its first start to its last end),
    /// the longest first.
    /// </summary>
    private void LoadActivity()
    {
        EnsureViewTemplates();
        var today = DateTime.Today;
        List<AppUsageRecord> usage;
        using (var db = new AppDbContext())
            usage = UsageBetween(db, today, today.AddDays(1));

        ActivityList.ItemTemplate = _isActivitySummaryMode ? _activitySummaryTemplate : _activityDetailTemplate;
        ActivityList.ItemsSource = _isActivitySummaryMode
            ? usage.GroupBy(r => r.AppName)
                .OrderByDescending(g => g.Sum(r => r.DurationSeconds))
                .Select(g => new ActivityRow(g.Key, CategoryText(g.Last().AppCategory),
                    TimeRange(g.First().StartTime, g.Max(r => r.StartTime.AddSeconds(r.DurationSeconds))),
                    FormatDuration(g.Sum(r => r.DurationSeconds))))
                .ToList()
            : usage.OrderByDescending(r => r.StartTime)
                .Select(r => new ActivityRow(r.AppName, CategoryText(r.AppCategory),
                    TimeRange(r.StartTime, r.StartTime.AddSeconds(r.DurationSeconds)), FormatDuration(r.DurationSeconds)))
                .ToList();

        ActivityDetailButton.Foreground = _isActivitySummaryMode ? LinkMutedBrush : AccentBrush;
        ActivitySummaryButton.Foreground = _isActivitySummaryMode ? AccentBrush : LinkMutedBrush;
    }

    /// <summary>
    /// The picked day's sessions in order, then its apps (idle time left out), the longest first;
    /// a day without either shows one row saying so.
    /// </summary>
    private void LoadCalendar()
    {
        EnsureViewTemplates();
        // The picker starts on today. Setting it raises OnCalendarDayChanged, whose reload shows
        // the same day again, once.
        var day = (CalendarDayPicker.SelectedDate ??= DateTime.Today).Date;
        var next = day.AddDays(1);
        using var db = new AppDbContext();

        var rows = db.Sessions.AsNoTracking()
            .Where(s => s.StartTime >= day && s.StartTime < next)
            .OrderBy(s => s.StartTime)
            .ToList()
            .Select(s => new CalendarRow(SessionText(s),
                string.IsNullOrWhiteSpace(s.Goal) ? TimeRange(s.StartTime, s.EndTime) : $"{TimeRange(s.StartTime, s.EndTime)} · {s.Goal}",
                IsBreak(s) ? CalBreakBrush : CalFocusBrush, MinutesText(s.Duration)))
            .ToList();

        rows.AddRange(UsageBetween(db, day, next)
            .Where(r => !r.IsIdle)
            .GroupBy(r => r.AppName)
            .OrderByDescending(g => g.Sum(r => r.DurationSeconds))
            .Select(g => new CalendarRow(g.Key,
                $"{T("calendar.app_usage")} · {string.Format(T("calendar.category_records"), CategoryText(g.Last().AppCategory), g.Count())}",
                CalAppBrush, FormatDuration(g.Sum(r => r.DurationSeconds)))));

        if (rows.Count == 0)
            rows.Add(new CalendarRow(T("calendar.no_records_title"), T("calendar.no_records_desc"), CalMutedBrush, ""));
        CalendarList.ItemsSource = rows;
    }

    /// <summary>
    /// The last seven days, today included: each day's focus score, the week's categories and top
    /// apps.
    /// </summary>
    private void LoadReports()
    {
        EnsureViewTemplates();
        var days = ReportDaysEndingToday();
        var today = days[^1];
        var culture = ViewCulture();
        using var db = new AppDbContext();
        var usage = UsageBetween(db, days[0], today.AddDays(1));

        ScoreTrendList.ItemsSource = days.Select(day =>
            {
                var dayUsage = usage.Where(r => r.StartTime.Date == day && !r.IsIdle).ToList();
                var score = WorkspaceSyncService.ScoreOf(dayUsage).focusScore;
                var color = dayUsage.Count == 0 ? "#45475A" : score >= 70 ? "#A6E3A1" : score >= 40 ? "#F9E2AF" : "#F38BA8";
                return new ScoreTrendRow(score.ToString(), day == today ? T("common.today") : day.ToString("ddd", culture),
                    ScoreBarHeight * score / 100, color, dayUsage.Count == 0 ? "#6C7086" : color, day == today);
            })
            .ToList();

        var colors = db.Groups.AsNoTracking()
            .Where(g => g.Type == GroupType.Category)
            .ToDictionary(g => g.DisplayName, g => g.ColorHex);
        var total = Math.Max(1, usage.Sum(r => r.DurationSeconds));
        CategoryDistList.ItemsSource = usage.GroupBy(r => r.AppCategory)
            .Select(g => (Category: g.Key, Seconds: g.Sum(r => r.DurationSeconds)))
            .OrderByDescending(c => c.Seconds)
            .Select(c => new CategoryDistRow(CategoryText(c.Category), FormatDuration(c.Seconds),
                CategoryBarWidth * c.Seconds / total, colors.GetValueOrDefault(c.Category) ?? "#6C7086"))
            .ToList();

        WeeklyAppsList.ItemsSource = usage.Where(r => !r.IsIdle)
            .GroupBy(r => r.AppName)
            .Select(g => (App: g.Key, Seconds: g.Sum(r => r.DurationSeconds)))
            .OrderByDescending(a => a.Seconds)
            .Take(TopCount)
            .Select((a, i) => new WeeklyAppRow($"#{i + 1}", a.App, FormatDuration(a.Seconds)))
            .ToList();
    }

    /// <summary>
    /// The focus sessions of each of the last seven days; the bar is full at the daily goal.
    /// </summary>
    private void LoadDailyBreakdown()
    {
        var days = ReportDaysEndingToday();
        var end = days[^1].AddDays(1);
        var culture = ViewCulture();
        List<Session> sessions;
        using (var db = new AppDbContext())
            sessions = db.Sessions.AsNoTracking()
                .Where(s => s.Type == "Focus" && s.StartTime >= days[0] && s.StartTime < end)
                .ToList();

        var goal = UserSettingsService.DailyGoalMinutes;
        DailyBreakdownList.ItemsSource = days.Select(day =>
            {
                var daySessions = sessions.Where(s => s.StartTime.Date == day).ToList();
                var minutes = daySessions.Sum(s => s.Duration);
                return new DailyBreakdownRow(day.ToString("dddd", culture),
                    BreakdownBarWidth * Math.Min(1.0, (double)minutes / goal),
                    MinutesText(minutes), $"{daySessions.Count} {T("time.sessions")}");
            })
            .ToList();
    }

    private void ActivityDetail_Click(object? s, RoutedEventArgs e)
    {
        _isActivitySummaryMode = false;
        LoadActivity();
    }

    private void ActivitySummary_Click(object? s, RoutedEventArgs e)
    {
        _isActivitySummaryMode = true;
        LoadActivity();
    }

    private void OnCalendarDayChanged(object? s, SelectionChangedEventArgs e) => ScheduleReloadData();

    /// <summary>
    /// The last ReportDays days, today last.
    /// </summary>
    private static List<DateTime> ReportDaysEndingToday() =>
        Enumerable.Range(1 - ReportDays, ReportDays).Select(i => DateTime.Today.AddDays(i)).ToList();

    /// <summary>
    /// The records that began in [start, end), the earliest first.
    /// </summary>
    private static List<AppUsageRecord> UsageBetween(AppDbContext db, DateTime start, DateTime end) =>
        db.AppUsageRecords.AsNoTracking()
            .Where(r => r.StartTime >= start && r.StartTime < end)
            .OrderBy(r => r.StartTime)
            .ToList();

    private static bool IsBreak(Session session) => session.Type == "Break";

    private static string SessionText(Session session) =>
        T(IsBreak(session) ? "calendar.break_session" : "calendar.focus_session");

    private static string CategoryText(string category) => T("category." + category.ToLowerInvariant());

    private static string MinutesText(int minutes) => $"{minutes} {T("time.min")}";

    private static string TimeRange(DateTime start, DateTime end) => $"{start:HH:mm} – {end:HH:mm}";

    /// <summary>
    /// Day names in the interface language.
    /// </summary>
    private static CultureInfo ViewCulture() =>
        CultureInfo.GetCultureInfo(LocalizationService.Current == LocalizationService.Language.Tr ? "tr-TR" : "en-US");
}
