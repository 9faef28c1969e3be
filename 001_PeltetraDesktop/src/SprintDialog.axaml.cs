/*
 * Modal window that collects a sprint's name, start and end dates, focus-hour goal and an optional
 * goal description, and hands them back through a task instead of a dialog return value. The
 * duration combo stores a day count in each item's Tag, and the start-date and duration handlers
 * use it to keep the end date at start plus that many days. Choosing Create validates the input
 * and completes the task with a result. Cancel or any other close completes it with null.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Threading.Tasks;

namespace Peltetra.Desktop;

public partial class SprintDialog : Window
{
    /// <summary>
    /// This can be completed only once, because each caller uses TrySetResult. Whichever of
    /// OnCreate, OnCancel or OnClosing runs first decides the result, and later calls do nothing.
    /// </summary>
    private TaskCompletionSource<SprintDialogResult?> _tcs = new();

    public SprintDialog()
    {
        InitializeComponent();

        // Varsayılan tarihler
        StartDatePicker.SelectedDate = DateTime.Today;
        EndDatePicker.SelectedDate   = DateTime.Today.AddDays(7);

        DurationCombo.SelectedIndex = 0; // 1 hafta
        ApplyLocalization();
    }

    private void ApplyLocalization()
    {
        var t = Services.LocalizationService.T;
        DialogTitleText.Text  = t("sprint.dialog_title");
        NameLabel.Text        = t("sprint.name_label");
        DurationLabel.Text    = t("sprint.duration_label");
        StartDateLabel.Text   = t("sprint.start_date");
        EndDateLabel.Text     = t("sprint.end_date");
        GoalHoursLabel.Text   = t("sprint.goal_hours_label");
        GoalHoursUnit.Text    = t("sprint.goal_hours_unit");
        GoalDescLabel.Text    = t("sprint.goal_desc_label");
        SprintNameBox.Watermark  = t("sprint.name_placeholder");
        SprintGoalBox.Watermark  = t("sprint.goal_placeholder");
        CancelBtn.Content     = t("common.cancel");
        CreateBtn.Content     = t("sprint.create_btn");
        Dur1Week.Content      = t("sprint.dur_1week");
        Dur2Week.Content      = t("sprint.dur_2week");
        Dur3Week.Content      = t("sprint.dur_3week");
        DurCustom.Content     = t("sprint.dur_custom");
    }

    public Task<SprintDialogResult?> ShowAndGetResultAsync(Window owner)
    {
        // The task from ShowDialog is not awaited. Callers await _tcs instead, which is completed
        // just before the window closes.
        ShowDialog(owner);
        return _tcs.Task;
    }

    // ── Olaylar ──────────────────────────────────────────────────────────────

    private void OnDurationChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (DurationCombo.SelectedItem is not ComboBoxItem item) return;
        // A Tag that does not parse, or a Tag of 0 (the custom choice), leaves the end date as the
        // user set it. With Tag "14" and a start on the 1st, the end date becomes the 15th.
        if (!int.TryParse(item.Tag?.ToString(), out int days) || days == 0) return;

        // "Özel" dışındaki süre seçimlerini uygula
        var start = StartDatePicker.SelectedDate?.Date ?? DateTime.Today;
        EndDatePicker.SelectedDate = start.AddDays(days);
    }

    private void OnStartDateChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Süre seçili ise bitiş tarihini güncelle
        if (DurationCombo.SelectedItem is ComboBoxItem item &&
            int.TryParse(item.Tag?.ToString(), out int days) && days > 0)
        {
            // Keeps the fixed duration when the start date moves, so a start moved from the 1st to
            // the 5th with 7 days gives an end on the 12th.
            var start = StartDatePicker.SelectedDate?.Date ?? DateTime.Today;
            EndDatePicker.SelectedDate = start.AddDays(days);
        }
    }

    private void OnCreate(object? sender, RoutedEventArgs e)
    {
        var name = SprintNameBox.Text?.Trim() ?? "";
        if (string.IsNullOrEmpty(name))
        {
            ErrorText.Text = Services.LocalizationService.T("sprint.error_name_required"); ErrorText.IsVisible = true; return;
        }

        // Only a positive whole number passes. Empty text, "0", "-3" and "2.5" all show the goal
        // error.
        if (!int.TryParse(GoalHoursBox.Text?.Trim(), out int goalHours) || goalHours <= 0)
        {
            ErrorText.Text = Services.LocalizationService.T("sprint.error_goal_invalid"); ErrorText.IsVisible = true; return;
        }

        var start = StartDatePicker.SelectedDate?.Date ?? DateTime.Today;
        var end   = EndDatePicker.SelectedDate?.Date ?? DateTime.Today.AddDays(7);

        // An end equal to the start is rejected too, so a sprint spans at least one day.
        if (end <= start)
        {
            ErrorText.Text = Services.LocalizationService.T("sprint.error_date_order"); ErrorText.IsVisible = true; return;
        }

        // Blank or whitespace-only text becomes null rather than an empty string.
        var goal = string.IsNullOrWhiteSpace(SprintGoalBox.Text) ? null : SprintGoalBox.Text.Trim();

        // The result is set before Close, so the TrySetResult(null) in OnClosing cannot replace
        // it.
        _tcs.TrySetResult(new SprintDialogResult(name, start, end, goalHours, goal));
        Close();
    }

    private void OnCancel(object? sender, RoutedEventArgs e)
    {
        _tcs.TrySetResult(null);
        Close();
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        // Covers closing from the title bar or by other means, so an awaiting caller still gets
        // null.
        _tcs.TrySetResult(null);
        base.OnClosing(e);
    }
}

/// <summary>
/// Both dates hold only the date part, because OnCreate takes .Date from the pickers.
/// </summary>
public record SprintDialogResult(
    string Name,
    DateTime StartDate,
    DateTime EndDate,
    int GoalFocusHours,
    string? GoalDescription);
