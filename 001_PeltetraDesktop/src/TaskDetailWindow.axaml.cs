using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Peltetra.Desktop.Services;
using Peltetra.Domain.DTOs;
using Peltetra.Domain.Models;

namespace Peltetra.Desktop;

/// <summary>
/// Dialog for a new task: its title, target focus minutes and planned date.
/// </summary>
public partial class TaskDetailWindow : Window
{
    /// <summary>
    /// Null until a button closes the dialog: true after Confirm, false after Cancel. Closing the
    /// window any other way leaves it null.
    /// </summary>
    public bool? IsValid { get; private set; }
    public TaskDto? SelectedTask { get; private set; }
    public string TaskTitle { get; private set; } = "";

    public TaskDetailWindow() { InitializeComponent(); }

    public TaskDetailWindow(string title)
    {
        InitializeComponent();
        TitleInput.Text = title;
        TitleLabel.Text = LocalizationService.T("setup.task");
        TargetFocusLabel.Text = $"{LocalizationService.T("setup.work")} ({LocalizationService.T("time.min")})";
        CancelBtn.Content = LocalizationService.T("common.cancel");
        ConfirmBtn.Content = LocalizationService.T("common.add");
    }

    private void OnConfirm(object? sender, RoutedEventArgs e)
    {
        var title = TitleInput.Text?.Trim();
        // A blank or whitespace-only title keeps the dialog open and sets nothing. The border
        // turns red so the user sees why.
        if (string.IsNullOrEmpty(title))
        {
            TitleInput.BorderBrush = new SolidColorBrush(Color.Parse("#F38BA8"));
            return;
        }

        TaskTitle = title;
        SelectedTask = new TaskDto
        {
            Title = title,
            Progress = TaskProgress.NotStarted,
            TargetFocus = (int)(TargetFocusInput.Value ?? 0),
            IsCompleted = false,
            ScheduledExecutionDate = ScheduledDatePicker.SelectedDate
        };
        // Set before Close so the caller sees it once the dialog has closed.
        IsValid = true;
        Close();
    }

    private void OnCancel(object? sender, RoutedEventArgs e)
    {
        IsValid = false;
        Close();
    }
}
