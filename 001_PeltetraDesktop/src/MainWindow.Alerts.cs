using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Microsoft.EntityFrameworkCore;
using Peltetra.Desktop.Services;
using Peltetra.Domain.Enums;
using Peltetra.Infrastructure.Data;
using Peltetra.Infrastructure.Services;
using static Peltetra.Desktop.Services.LocalizationService;

namespace Peltetra.Desktop;

/// <summary>
/// What the tracker's samples raise (the usage alerts and Hard Block) and the settings section.
/// One alert window is open at a time; a rule that fires while one is open waits for a later sample.
/// </summary>
public partial class MainWindow : Window
{
    private static readonly TimeSpan ExcessiveUsageAfter = TimeSpan.FromMinutes(60);

    /// <summary>
    /// The sections that show tracked usage; a sample reloads only these, so the other sections
    /// (settings being edited, the network views) are left alone.
    /// </summary>
    private static readonly string[] UsageViews = { "nav.dashboard", "nav.activity", "nav.calendar", "nav.reports" };

    /// <summary>
    /// The app used without a break since _usageSince; null after an idle sample.
    /// </summary>
    private string? _usageApp;
    private DateTime _usageSince;
    private DateTime _lastSampleAt;
    private DateTime _excessiveAlertAt;

    /// <summary>
    /// The last app in front that was not idle, and the times of the switches away from it that
    /// are still inside the smart-switch window.
    /// </summary>
    private string? _frontApp;
    private readonly Queue<DateTime> _switchTimes = new();

    /// <summary>
    /// The Distraction app already warned about; cleared when another app comes to the front.
    /// </summary>
    private string? _warnedApp;

    private readonly List<(int GroupId, ComboBox Combo)> _categoryRows = new();

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // Removing first keeps a window shown again from the tray subscribed once.
        FocusTracker.Sampled -= OnTrackerSampled;
        FocusTracker.Sampled += OnTrackerSampled;
    }

    protected override void OnClosed(EventArgs e)
    {
        FocusTracker.Sampled -= OnTrackerSampled;
        base.OnClosed(e);
    }

    private void OnTrackerSampled(string app, string category, bool isIdle) =>
        Dispatcher.UIThread.Post(() => OnSample(app, category, isIdle, DateTime.Now));

    /// <summary>
    /// Runs the alert rules on one sample taken at now, then reloads the visible usage view.
    /// </summary>
    internal void OnSample(string app, string category, bool isIdle, DateTime now)
    {
        var switched = CountSwitch(app, isIdle, now);
        TrackContinuousUse(app, isIdle, now);

        if (IsFocusRunning && category == "Distraction")
            BlockOrWarn(app, category);
        else
            _warnedApp = null;

        // A break is not interrupted by the usage alerts.
        if (!_isBreakPhase)
        {
            if (switched)
                CheckSmartDistraction();
            CheckExcessiveUsage(now);
        }

        if (UsageViews.Contains(_sections.FirstOrDefault(s => s.Control.IsVisible)?.Name))
            ScheduleReloadData();
    }

    /// <summary>
    /// Counts a switch when a non-idle app other than the last one comes to the front, and forgets
    /// the switches older than the smart-switch window. True when this sample was a switch.
    /// </summary>
    private bool CountSwitch(string app, bool isIdle, DateTime now)
    {
        var switched = !isIdle && _frontApp != null && app != _frontApp;
        if (!isIdle)
            _frontApp = app;
        if (switched)
            _switchTimes.Enqueue(now);

        var windowStart = now.AddMinutes(-UserSettingsService.SmartSwitchWindowMinutes);
        while (_switchTimes.Count > 0 && _switchTimes.Peek() <= windowStart)
            _switchTimes.Dequeue();
        return switched;
    }

    /// <summary>
    /// Another app, an idle sample or a gap of more than two sample periods (nothing was sampled,
    /// as when FocusTracker starts a new record) ends the stretch of continuous use.
    /// </summary>
    private void TrackContinuousUse(string app, bool isIdle, DateTime now)
    {
        var continues = !isIdle && app == _usageApp
                        && now - _lastSampleAt <= TimeSpan.FromSeconds(2 * FocusTracker.SampleSeconds);
        if (!continues)
        {
            _usageApp = isIdle ? null : app;
            _usageSince = now;
            _excessiveAlertAt = now + ExcessiveUsageAfter;
        }
        _lastSampleAt = now;
    }

    private void BlockOrWarn(string app, string category)
    {
        // The check box is followed while the session runs, not only read when it starts.
        _blockerService.IsHardBlockEnabled = HardBlockCheck.IsChecked == true;
        if (_blockerService.TryBlock(app, category))
        {
            new HardBlockToastWindow(app).Show();
            return;
        }

        if (app == _warnedApp || _alertWindow != null) return;
        _warnedApp = app;
        ShowAlert(new AlertNotificationWindow(this, app));
    }

    private void CheckSmartDistraction()
    {
        if (!UserSettingsService.SmartSwitchAlertEnabled
            || _switchTimes.Count < UserSettingsService.SmartSwitchMinCount
            || _alertWindow != null) return;

        var minutes = UserSettingsService.SmartSwitchWindowMinutes;
        ShowAlert(new AlertNotificationWindow(this,
            string.Format(T("alert.smart_switch_count"), _switchTimes.Count, minutes),
            string.Format(T("alert.smart_switch_window_badge"), minutes)));
    }

    private void CheckExcessiveUsage(DateTime now)
    {
        if (_usageApp == null || now < _excessiveAlertAt || _alertWindow != null) return;
        // Once per stretch; Snooze sets the next time.
        _excessiveAlertAt = DateTime.MaxValue;
        ShowAlert(new AlertNotificationWindow(this, _usageApp, now - _usageSince));
    }

    private void ShowAlert(AlertNotificationWindow alert)
    {
        _alertWindow = alert;
        alert.Show();
    }

    /// <summary>
    /// ExcessiveUsage's Snooze: the same stretch alerts again the given minutes after the last sample.
    /// </summary>
    public void SnoozeAlert(int minutes)
    {
        _excessiveAlertAt = _lastSampleAt.AddMinutes(minutes);
        _alertWindow = null;
    }

    /// <summary>
    /// SmartDistraction's Got it: the switches counted so far raise no further alert.
    /// </summary>
    public void AcknowledgeSmartDistractionAlert()
    {
        _switchTimes.Clear();
        _alertWindow = null;
    }

    public void DismissAlert() => _alertWindow = null;

    // ── Settings ────────────────────────────────────────────────────────────

    private void LoadSettings()
    {
        // Selecting the current language again changes nothing in OnLanguageChanged.
        LanguageCombo.SelectedIndex = LocalizationService.Current == LocalizationService.Language.Tr ? 0 : 1;
        DailyGoalInput.Value = UserSettingsService.DailyGoalMinutes;
        SmartSwitchEnabledCheck.IsChecked = UserSettingsService.SmartSwitchAlertEnabled;
        SmartSwitchMinCountInput.Value = UserSettingsService.SmartSwitchMinCount;
        SmartSwitchWindowInput.Value = UserSettingsService.SmartSwitchWindowMinutes;
        LoadAppCategories();
    }

    /// <summary>
    /// One row per tracked app: its name and its category. The tracker's own Idle entry is left
    /// out; it is not an app.
    /// </summary>
    private void LoadAppCategories()
    {
        using var db = new AppDbContext();
        var categories = db.Groups.Where(g => g.Type == GroupType.Category).OrderBy(g => g.Id).ToList();
        var apps = db.Groups
            .Where(g => g.Type == GroupType.App && g.DisplayName != FocusTracker.IdleAppName)
            .OrderBy(g => g.DisplayName)
            .ToList();

        _categoryRows.Clear();
        var rows = new List<Control>();
        foreach (var app in apps)
        {
            var combo = new ComboBox { MinWidth = 160 };
            foreach (var category in categories)
                combo.Items.Add(new ComboBoxItem { Content = CategoryText(category.DisplayName), Tag = category.Id });
            combo.SelectedIndex = categories.FindIndex(c => c.Id == app.ParentId);
            _categoryRows.Add((app.Id, combo));

            var name = new TextBlock { Text = app.DisplayName, Foreground = Brush.Parse("#CDD6F4"), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(combo, 1);
            rows.Add(new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Avalonia.Thickness(0, 0, 0, 6), Children = { name, combo } });
        }

        if (rows.Count == 0)
            rows.Add(new TextBlock { Text = T("settings.app_categories_empty"), Foreground = Brush.Parse("#6C7086") });
        AppCategoriesList.ItemsSource = rows;
    }

    private void OnLanguageChanged(object? s, SelectionChangedEventArgs e)
    {
        if (LanguageCombo.SelectedIndex < 0) return;
        SetLanguage(LanguageCombo.SelectedIndex == 0 ? LocalizationService.Language.Tr : LocalizationService.Language.En);
    }

    private void SaveGoal_Click(object? s, RoutedEventArgs e)
    {
        UserSettingsService.SaveDailyGoal((int)(DailyGoalInput.Value ?? UserSettingsService.DailyGoalMinutes));
        DailyGoalInput.Value = UserSettingsService.DailyGoalMinutes;
    }

    private void SaveSmartSwitch_Click(object? s, RoutedEventArgs e)
    {
        UserSettingsService.SaveSmartSwitchSettings(
            SmartSwitchEnabledCheck.IsChecked == true,
            (int)(SmartSwitchMinCountInput.Value ?? UserSettingsService.SmartSwitchMinCount),
            (int)(SmartSwitchWindowInput.Value ?? UserSettingsService.SmartSwitchWindowMinutes));
        SmartSwitchMinCountInput.Value = UserSettingsService.SmartSwitchMinCount;
        SmartSwitchWindowInput.Value = UserSettingsService.SmartSwitchWindowMinutes;
    }

    /// <summary>
    /// Moves each app whose category changed under the new category and relabels its records, so
    /// the summaries count its past usage there too.
    /// </summary>
    private void SaveCategories_Click(object? s, RoutedEventArgs e)
    {
        using var db = new AppDbContext();
        foreach (var (groupId, combo) in _categoryRows)
        {
            if ((combo.SelectedItem as ComboBoxItem)?.Tag is not int categoryId) continue;
            var app = db.Groups.Find(groupId);
            var category = db.Groups.Find(categoryId);
            if (app == null || category == null || app.ParentId == categoryId) continue;

            app.ParentId = categoryId;
            db.AppUsageRecords.Where(r => r.GroupId == groupId)
                .ExecuteUpdate(r => r.SetProperty(u => u.AppCategory, category.DisplayName));
        }
        db.SaveChanges();
        ScheduleReloadData();
    }
}
