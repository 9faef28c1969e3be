/*
 * A dialog that collects a reminder message and a time of day, and exposes the result through
 * Confirmed, Message, Minutes and FireAt once it closes. The two constructors that take arguments
 * set the picker's time. From then on, each change to the picker's SelectedTime recomputes the
 * minutes until that time and redraws the badge. A time at or before now rolls over to the next
 * day. Labels are re-translated on LanguageChanged until the window confirms, cancels or closes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Peltetra.Desktop.Services;

namespace Peltetra.Desktop;

public partial class QuickReminderWindow : Window
{
    public bool   Confirmed  { get; private set; }
    public int    Minutes    { get; private set; }
    public DateTime FireAt  { get; private set; }
    public string Message    { get; private set; } = "";

    /// <summary>
    /// Minutes from now until the picked time, at least 1 once a time is chosen; 0 means no time,
    /// which OnConfirm rejects.
    /// </summary>
    private int _selectedMinutes = 0;
    /// <summary>
    /// Set only by the message-taking constructors; it switches the confirm button to the update
    /// label.
    /// </summary>
    private readonly bool _editMode;
    // The key of the text shown while no time is chosen: the prompt, or the validation text.
    private string _timeTextKey = "reminder.no_time";

    public QuickReminderWindow() { InitializeComponent(); }

    private TimePicker ReminderTimePickerControl =>
        this.FindControl<TimePicker>("ReminderTimePicker")!;

    /// <summary>
    /// Preselects one hour from now, so the badge shows a time straight away.
    /// </summary>
    public QuickReminderWindow(bool newReminder)
    {
        InitializeComponent();
        WireTimePicker();
        ApplyLocalization();
        LocalizationService.LanguageChanged += ApplyLocalization;
        // Unsubscribing on close stops the static event from calling into a closed window.
        Closed += (_, _) => LocalizationService.LanguageChanged -= ApplyLocalization;
        SelectTargetTime(DateTime.Now.AddHours(1));
    }

    /// <summary>
    /// Only the time of day of the computed moment reaches the picker, so the day is worked out
    /// again from the clock.
    /// </summary>
    public QuickReminderWindow(string message, int minutes) : this(message, DateTime.Now.AddMinutes(Math.Max(1, minutes)))
    {
    }

    public QuickReminderWindow(string message, DateTime fireAt)
    {
        InitializeComponent();
        WireTimePicker();
        _editMode = true;
        ApplyLocalization();
        LocalizationService.LanguageChanged += ApplyLocalization;
        Closed += (_, _) => LocalizationService.LanguageChanged -= ApplyLocalization;
        MessageInput.Text = message;
        SelectTargetTime(fireAt);
    }

    private void ApplyLocalization()
    {
        TitleText.Text = LocalizationService.T("reminder.title");
        MessageInput.Watermark = LocalizationService.T("reminder.placeholder");
        WhenLabel.Text = LocalizationService.T("reminder.when");
        // Once a time is chosen the badge replaces this text, so it is only refreshed while
        // nothing is selected.
        if (_selectedMinutes <= 0) SelectedTimeText.Text = LocalizationService.T(_timeTextKey);
        CancelBtn.Content = LocalizationService.T("common.cancel");
        ConfirmBtn.Content = _editMode ? LocalizationService.T("reminder.update") : LocalizationService.T("reminder.confirm");
    }

    private void WireTimePicker()
    {
        var timePicker = ReminderTimePickerControl;
        if (timePicker != null)
        {
            timePicker.PropertyChanged += (_, e) =>
            {
                if (e.Property == TimePicker.SelectedTimeProperty)
                    UpdateSelectedTimeFromPicker();
            };
        }
    }

    private void SelectTargetTime(DateTime targetTime)
    {
        var picker = ReminderTimePickerControl;
        if (picker != null)
            picker.SelectedTime = targetTime.TimeOfDay;

        UpdateSelectedTimeFromPicker();
    }

    private void UpdateSelectedTimeBadge()
    {
        SelectedTimeText.IsVisible = false;
        SelectedTimeBadge.IsVisible = true;
        // Rebuilt from minutes relative to now, so this shows the moment reached by counting from
        // the current clock.
        var targetTime = DateTime.Now.AddMinutes(_selectedMinutes);
        var when = targetTime.Date == DateTime.Today ? "bugün" : "yarın";
        SelectedTimeBadge.Text = $"{when} {targetTime:HH:mm} saatinde hatırlatılacak";
    }

    private void UpdateSelectedTimeFromPicker()
    {
        var selectedTime = ReminderTimePickerControl?.SelectedTime;
        if (selectedTime == null)
        {
            _selectedMinutes = 0;
            SelectedTimeBadge.IsVisible = false;
            SelectedTimeText.IsVisible = true;
            _timeTextKey = "reminder.no_time";
            SelectedTimeText.Text = LocalizationService.T(_timeTextKey);
            SelectedTimeText.Foreground = new SolidColorBrush(Color.Parse("#F38BA8"));
            return;
        }

        var now = DateTime.Now;
        // Example: at 23:30 picking 09:00 gives today 09:00, which is not after now, so it becomes
        // tomorrow 09:00 and 570 minutes.
        var target = now.Date.Add(selectedTime.Value);
        if (target <= now)
            target = target.AddDays(1);

        FireAt = target;
        // Rounds up, so at 10:00:30 picking 10:05 gives 4.5 minutes, stored as 5; the floor of 1
        // keeps the value above the "no time" marker.
        _selectedMinutes = Math.Max(1, (int)Math.Ceiling((target - now).TotalMinutes));
        SelectedTimeText.Foreground = new SolidColorBrush(Color.Parse("#45475A"));
        UpdateSelectedTimeBadge();
    }

    private void OnConfirm(object? sender, RoutedEventArgs e)
    {
        // Both problems are flagged together so the user sees every missing field in one attempt.
        if (_selectedMinutes <= 0 || string.IsNullOrWhiteSpace(MessageInput.Text))
        {
            if (_selectedMinutes <= 0)
            {
                SelectedTimeText.IsVisible = true;
                _timeTextKey = "reminder.select_time";
                SelectedTimeText.Text = LocalizationService.T(_timeTextKey);
                SelectedTimeText.Foreground = new SolidColorBrush(Color.Parse("#F38BA8"));
            }
            if (string.IsNullOrWhiteSpace(MessageInput.Text))
                MessageInput.BorderBrush = new SolidColorBrush(Color.Parse("#F38BA8"));
            return;
        }

        Confirmed = true;
        Message   = MessageInput.Text.Trim();
        Minutes   = _selectedMinutes;
        // FireAt is already past if the dialog stayed open beyond the chosen time, or if it was
        // never set; then it is recomputed from the stored minutes.
        if (FireAt <= DateTime.Now)
            FireAt = DateTime.Now.AddMinutes(_selectedMinutes);
        LocalizationService.LanguageChanged -= ApplyLocalization;
        Close();
    }

    private void OnCancel(object? sender, RoutedEventArgs e)
    {
        // Cancel leaves Confirmed false, so callers should ignore the other properties.
        LocalizationService.LanguageChanged -= ApplyLocalization;
        Close();
    }
}
