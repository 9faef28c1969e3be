using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Peltetra.Desktop.Services;

namespace Peltetra.Desktop;

/// <summary>
/// The window's frame: the score bar properties, the sections and their navigation, the tray
/// behaviour and the services that run from start to quit.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Styled properties, so the score bar's colours and height can be bound from XAML.
    /// </summary>
    public static readonly StyledProperty<IBrush?> ScoreColorProperty =
        AvaloniaProperty.Register<MainWindow, IBrush?>(nameof(ScoreColor));
    public static readonly StyledProperty<IBrush?> BarColorProperty =
        AvaloniaProperty.Register<MainWindow, IBrush?>(nameof(BarColor));
    public static readonly StyledProperty<double> BarHeightProperty =
        AvaloniaProperty.Register<MainWindow, double>(nameof(BarHeight));

    public IBrush? ScoreColor { get => GetValue(ScoreColorProperty); set => SetValue(ScoreColorProperty, value); }
    public IBrush? BarColor { get => GetValue(BarColorProperty); set => SetValue(BarColorProperty, value); }
    public double BarHeight { get => GetValue(BarHeightProperty); set => SetValue(BarHeightProperty, value); }

    private readonly ReminderService _reminderService = new();
    private readonly NoteService _noteService = new();

    /// <summary>
    /// A file that deserializes to JSON null also falls back to the defaults. Malformed JSON makes
    /// JsonSerializer throw.
    /// </summary>
    private static Peltetra.Auth.AuthOptions LoadAuthOptions()
    {
        // appsettings.json lies beside the executable; without it the defaults of AuthOptions apply.
        var path = System.IO.Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        if (!System.IO.File.Exists(path)) return new Peltetra.Auth.AuthOptions();
        return System.Text.Json.JsonSerializer.Deserialize<Peltetra.Auth.AuthOptions>(System.IO.File.ReadAllText(path))
               ?? new Peltetra.Auth.AuthOptions();
    }

    /// <summary>
    /// The order of this list is the navigation order. OnNavSelectionChanged matches NavList's
    /// index to this index, and UpdateCurrentView switches on these keys, so a new or renamed key
    /// must change both.
    /// </summary>
    private List<SectionView> BuildSections()
    {
        var sections = new List<SectionView>
        {
            new("nav.dashboard", DashboardSection),
            new("nav.timer", TimerSection),
            new("nav.activity", ActivitySection),
            new("nav.calendar", CalendarSection),
            new("nav.projects", ProjectsSection),
            new("nav.tasks", TasksSection),
            new("nav.reports", ReportsSection),
            new("nav.integrations", IntegrationsSection),
            new("nav.workspace", WorkspaceSection),
            new("nav.settings", SettingsSection),
        };

        // The builders find the window through the provider's root object.
        ProjectsList.ItemTemplate = TemplateOf(XamlClosure_1.Build_11);
        // Every item is built with a provider whose root object is this window.
        ProjectTasksList.ItemTemplate = TemplateOf(XamlViewBuilders.BuildContent);
        CategoryCards.ItemTemplate = TemplateOf(XamlViewBuilders.BuildCategoryRowView);
        RemindersList.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildReminderItem());
        NotesList.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildNoteItem());

        // Reminder events are posted to the UI thread before any window is touched. NotesChanged
        // calls ScheduleReloadData directly, which posts the reload itself.
        _reminderService.ReminderFired += message =>
            Dispatcher.UIThread.Post(() => new ReminderToastWindow(message).Show());
        _reminderService.RemindersChanged += () => Dispatcher.UIThread.Post(ScheduleReloadData);
        _noteService.NotesChanged += ScheduleReloadData;
        LocalizationService.LanguageChanged += () =>
        {
            ApplyLocalization();
            ScheduleReloadData();
        };
        // The reminder timer, the account and the first load start only once the window has
        // opened.
        Opened += (_, _) =>
        {
            ApplyLocalization();
            _reminderService.Start();
            StartAccount();
            ScheduleReloadData();
        };
        return sections;
    }

    /// <summary>
    /// Each built item gets its own BuilderServices, with no name scope.
    /// </summary>
    private FuncDataTemplate<object> TemplateOf(Func<IServiceProvider, object> build) =>
        new((_, _) => (Control)build(new BuilderServices(this, null)));

    /// <summary>
    /// The service provider handed to the view builders: its root object is this window, and a
    /// control template's name scope is passed on when there is one.
    /// </summary>
    private sealed class BuilderServices(MainWindow root, INameScope? nameScope) : IServiceProvider, IRootObjectProvider
    {
        public object RootObject => root;
        public object IntermediateRootObject => root;

        /// <summary>
        /// Every other service comes back as null, so the builders may ask only for these two.
        /// </summary>
        public object? GetService(Type serviceType)
        {
            if (serviceType == typeof(IRootObjectProvider)) return this;
            if (serviceType == typeof(INameScope)) return nameScope;
            return null;
        }
    }

    private partial class XamlClosure_1
    {
        public sealed record Context(MainWindow RootObject);

        /// <summary>
        /// Works only when the provider's root object is a MainWindow, as with BuilderServices. A
        /// provider without IRootObjectProvider ends in a NullReferenceException.
        /// </summary>
        public static Context CreateContext(IServiceProvider serviceProvider) =>
            new((MainWindow)((IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider))!).RootObject);
    }

    private void ApplyLocalization()
    {
        var t = LocalizationService.T;
        Title = "Peltetra";
        AppSubtitleText.Text = t("app.subtitle");

        // Replacing ItemsSource can raise SelectionChanged with a changed index, and the flag
        // keeps OnNavSelectionChanged from switching sections meanwhile. With no selection (-1),
        // the first section is selected.
        _suppressNavEvent = true;
        var selected = Math.Max(0, NavList.SelectedIndex);
        NavList.ItemsSource = _sections.Select(s => t(s.Name)).ToList();
        NavList.SelectedIndex = selected;
        _suppressNavEvent = false;

        DashboardTitle.Text = t("dashboard.title");
        DashboardSubtitle.Text = t("dashboard.subtitle");
        QuitButton.Content = t("app.quit_menu");
        TopAppsTitle.Text = t("dashboard.top_apps_title");
        RecentSessionsTitle.Text = t("dashboard.recent_sessions_title");
        RemindersTitle.Text = t("reminder.title");
        AddReminderButton.Content = t("reminder.add");
        NotesTitle.Text = t("notes.title");
        NoteInput.Watermark = t("notes.prompt");
        // The label follows edit mode, so changing the language while editing a note keeps "Save".
        AddNoteButton.Content = _editingNoteId is null ? t("notes.add") : t("common.save");

        TimerTitle.Text = t("timer.title_label");
        TimerSubtitle.Text = t("timer.subtitle_label");
        FocusGoalLabel.Text = t("setup.goal_label");
        FocusGoalInput.Watermark = t("setup.goal_placeholder");
        HardBlockCheck.Content = t("setup.hard_block");
        StartTimerButton.Content = t("timer.start");
        StopTimerButton.Content = t("timer.stop");
        UpdateTimerDisplay();

        ActivityTitle.Text = t("activity.title_label");
        ActivitySubtitle.Text = t("activity.subtitle_label");
        ActivityDetailButton.Content = t("activity.detail");
        ActivitySummaryButton.Content = t("activity.summary");

        CalendarTitle.Text = t("calendar.title_label");
        CalendarSubtitle.Text = t("calendar.daily_detail_subtitle");

        ProjectsTitle.Text = t("projects.title_label");
        ProjectsSubtitle.Text = t("projects.subtitle_label");
        ProjectNameInput.Watermark = t("projects.name");
        ProjectDescriptionInput.Watermark = t("projects.description");
        AddProjectButton.Content = t("projects.add_btn");
        ProjectBackButton.Content = t("common.back");
        AddTaskButton.Content = t("tasks.new_task");

        ReportsTitle.Text = t("reports.title_label");
        ReportsSubtitle.Text = t("reports.subtitle_label");
        ScoreTrendTitle.Text = t("reports.focus_score_trend");
        CategoryDistTitle.Text = t("reports.category_dist");
        WeeklyAppsTitle.Text = t("reports.top_apps_week");

        IntegrationsTitle.Text = t("integrations.title");
        IntegrationsSubtitle.Text = t("integrations.subtitle");
        AddIntegrationTitle.Text = t("integrations.add_panel_title");
        IntegrationTypeLabel.Text = t("integrations.type");
        IntegrationNameLabel.Text = t("integrations.name");
        IntegrationKeyLabel.Text = t("integrations.api_key");
        IntegrationBaseUrlLabel.Text = t("integrations.base_url");
        IntegrationEmailLabel.Text = t("integrations.email");
        AddIntegrationButton.Content = t("integrations.add");
        RefreshReposButton.Content = t("integrations.sync");

        WorkspaceTitle.Text = t("workspace.title");
        WorkspaceSubtitle.Text = t("workspace.subtitle");
        WorkspaceMembersTitle.Text = t("workspace.members");
        PresenceTitle.Text = t("workspace.online_now");
        LeaderboardTitle.Text = t("workspace.leaderboard_week");
        LeaderboardWeekButton.Content = t("workspace.leaderboard_week_btn");
        LeaderboardMonthButton.Content = t("workspace.leaderboard_month_btn");
        SprintTitle.Text = t("workspace.sprint_label");
        NewSprintButton.Content = t("workspace.new_sprint");

        SettingsTitle.Text = t("settings.title");
        SettingsSubtitle.Text = t("settings.subtitle");
        AccountTitle.Text = t("nav.settings_account");
        SignInButton.Content = t("session.sign_in");
        SignOutButton.Content = t("session.sign_out");
        LanguageTitle.Text = t("settings.language");
        DailyGoalTitle.Text = t("settings.daily_goal");
        SaveGoalButton.Content = t("settings.save");
        SmartSwitchTitle.Text = t("settings.smart_switch_section");
        SmartSwitchEnabledCheck.Content = t("settings.smart_switch_enable");
        SmartSwitchThresholdLabel.Text = t("settings.smart_switch_threshold");
        SmartSwitchWindowLabel.Text = t("settings.smart_switch_window");
        SaveSmartSwitchButton.Content = t("settings.save");
        AppCategoriesTitle.Text = t("settings.app_categories");
        AppCategoriesHint.Text = t("settings.app_categories_hint");
        SaveCategoriesButton.Content = t("settings.categories_save");
    }

    private void OnNavSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Guards the time before _sections is assigned, and a cleared selection (-1).
        if (_suppressNavEvent || _sections is null || NavList.SelectedIndex < 0) return;
        for (var i = 0; i < _sections.Count; i++)
            _sections[i].Control.IsVisible = i == NavList.SelectedIndex;
        ScheduleReloadData();
    }

    /// <summary>
    /// Coalesces reload requests: however many arrive before the dispatcher runs, the current
    /// view is reloaded once.
    /// </summary>
    private void ScheduleReloadData()
    {
        if (_reloadScheduled) return;
        _reloadScheduled = true;
        Dispatcher.UIThread.Post(async () =>
        {
            // The flag is cleared before the await, so a request that arrives during a reload
            // schedules one more reload.
            _reloadScheduled = false;
            await UpdateCurrentView();
        });
    }

    private async Task UpdateCurrentView()
    {
        // Only the visible section is reloaded. Its Name must match a case below, and with no
        // section visible nothing loads.
        var current = _sections.FirstOrDefault(s => s.Control.IsVisible)?.Name;
        switch (current)
        {
            case "nav.dashboard":
                await LoadUsageAsync();
                LoadDashboard();
                LoadRemindersAndNotes();
                break;
            case "nav.timer":
                UpdateTimerDisplay();
                break;
            case "nav.activity":
                LoadActivity();
                break;
            case "nav.calendar":
                LoadCalendar();
                break;
            case "nav.projects":
                LoadProjects();
                break;
            case "nav.tasks":
                LoadTasks();
                LoadDailyBreakdown();
                break;
            case "nav.reports":
                LoadReports();
                break;
            case "nav.integrations":
                await LoadIntegrationsAsync();
                break;
            case "nav.workspace":
                await LoadWorkspaceAsync();
                break;
            case "nav.settings":
                LoadSettings();
                break;
        }
    }

    public void ShowAbout() => new ReminderToastWindow(LocalizationService.T("app.about_toast")).Show();

    /// <summary>
    /// Show alone leaves a minimized window minimized, so its state is restored before Activate
    /// brings it to the front.
    /// </summary>
    public void ShowFromTray()
    {
        Show();
        if (WindowState == WindowState.Minimized)
            WindowState = WindowState.Normal;
        Activate();
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        // Closing only hides the window to the tray; the tray's Quit ends the program.
        if (!((Application.Current as App)?.IsQuitting ?? false))
        {
            e.Cancel = true;
            Hide();
        }
        base.OnClosing(e);
    }

    /// <summary>
    /// Seconds as "1h 5m", "25m" or "40s".
    /// </summary>
    public static string FormatDuration(int totalSeconds) =>
        totalSeconds < 60 ? $"{Math.Max(0, totalSeconds)}s" : FormatTime(totalSeconds);

    private void OpenExternal_Click(object? sender, RoutedEventArgs e)
    {
        // The Tag holds the URL as text. Rows without an external link carry "", which opens
        // nothing.
        if (sender is not Button { Tag: string url } || string.IsNullOrWhiteSpace(url)) return;
        OpenUrl(url);
    }

    /// <summary>
    /// Linux and macOS open the URL with xdg-open and open. Elsewhere the URL goes to the shell,
    /// which needs UseShellExecute set to true, since it defaults to false on .NET Core.
    /// </summary>
    private static void OpenUrl(string url)
    {
        if (OperatingSystem.IsLinux())
            Process.Start("xdg-open", url);
        else if (OperatingSystem.IsMacOS())
            Process.Start("open", url);
        else
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
    }
}
