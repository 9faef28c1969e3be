using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Peltetra.Domain.Entities;
using Peltetra.Infrastructure.Data;
using static Peltetra.Desktop.Services.LocalizationService;

namespace Peltetra.Desktop;

/// <summary>
/// The focus timer: 25 minutes of focus, saved as a Focus session, then a break in BreakWindow
/// saved as a Break session.
/// </summary>
public partial class MainWindow : Window
{
    private const int FocusMinutes = 25;
    private const int BreakMinutes = 5;

    private string? _focusGoal;

    /// <summary>
    /// While a break runs the timer is enabled too, so the break phase has to be ruled out.
    /// </summary>
    private bool IsFocusRunning => _sessionTimer.IsEnabled && !_isBreakPhase;

    private void StartTimer_Click(object? sender, RoutedEventArgs e) =>
        StartFocusSession(string.IsNullOrWhiteSpace(FocusGoalInput.Text) ? null : FocusGoalInput.Text.Trim());

    private void StopTimer_Click(object? sender, RoutedEventArgs e)
    {
        if (_isBreakPhase)
        {
            // Closing the break window ends the break and saves it.
            _breakWindow?.Close();
            return;
        }
        // Stopping with no focus session running does nothing and saves nothing.
        if (!IsFocusRunning) return;
        _sessionTimer.Stop();
        SaveSession("Focus", _sessionStartTime, _focusGoal);
        CloseMiniTracker();
        UpdateTimerDisplay();
    }

    /// <summary>
    /// Starts a focus session on the task whose id the button's Tag holds, with its title as goal.
    /// </summary>
    private void Focus_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: int taskId }) return;
        using var db = new AppDbContext();
        var task = db.TaskItems.Find(taskId);
        if (task == null) return;
        FocusGoalInput.Text = task.Title;
        StartFocusSession(task.Title);
        NavList.SelectedIndex = _sections.FindIndex(s => s.Control == TimerSection);
    }

    private void StartFocusSession(string? goal)
    {
        // No session starts during a break or while a focus session runs.
        if (_isBreakPhase || IsFocusRunning) return;
        _focusGoal = goal;
        _sessionStartTime = DateTime.Now;
        _remainingSeconds = FocusMinutes * 60;
        _isPaused = false;
        _sessionTimer.Start();
        // An open mini tracker is reused, not created again.
        _miniTracker ??= new MiniTrackerWindow(this);
        _miniTracker.Show();
        UpdateTimerDisplay();
    }

    private void OnSessionTimerTick(object? sender, EventArgs e)
    {
        // Paused ticks take nothing off. Each other tick takes one second off.
        if (_isPaused) return;
        _remainingSeconds--;
        UpdateTimerDisplay();
        if (_remainingSeconds > 0) return;

        _sessionTimer.Stop();
        // A finished break waits for its window to close, which saves it.
        if (_isBreakPhase) return;

        SaveSession("Focus", _sessionStartTime, _focusGoal);
        // The alarm sounds only on Windows. mciSendString is called with no return buffer.
        if (OperatingSystem.IsWindows())
            mciSendString($"play \"{System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Media", "Alarm01.wav")}\"", null!, 0, IntPtr.Zero);
        StartBreakSession(BreakMinutes);
    }

    /// <summary>
    /// Opens the break window for the given minutes; a focus session still running is saved first.
    /// </summary>
    public void StartBreakSession(int minutes)
    {
        // A second break request during a break is ignored.
        if (_isBreakPhase) return;
        if (IsFocusRunning)
        {
            _sessionTimer.Stop();
            SaveSession("Focus", _sessionStartTime, _focusGoal);
        }
        _alertWindow?.Close();
        _alertWindow = null;

        _isBreakPhase = true;
        _sessionStartTime = DateTime.Now;
        _remainingSeconds = minutes * 60;
        _sessionTimer.Start();
        _breakWindow = new BreakWindow(this, minutes);
        // However the break window closes, EndBreak saves the Break session. Its guard makes any
        // later call do nothing.
        _breakWindow.Closed += (_, _) => EndBreak();
        _breakWindow.Show();
        _miniTracker ??= new MiniTrackerWindow(this);
        _miniTracker.Show();
        UpdateTimerDisplay();
    }

    private void EndBreak()
    {
        if (!_isBreakPhase) return;
        _isBreakPhase = false;
        _breakWindow = null;
        _sessionTimer.Stop();
        SaveSession("Break", _sessionStartTime, null);
        // The cycle count rises only when a break ends.
        _currentCycle++;
        CloseMiniTracker();
        UpdateTimerDisplay();
    }

    private void CloseMiniTracker()
    {
        _miniTracker?.Close();
        _miniTracker = null;
    }

    private void UpdateTimerDisplay()
    {
        var running = _sessionTimer.IsEnabled;
        // A stopped timer shows the full focus length, 25:00. 1499 seconds left shows 24:59.
        var seconds = running ? _remainingSeconds : FocusMinutes * 60;
        var time = $"{seconds / 60:D2}:{seconds % 60:D2}";
        TimerText.Text = time;
        TimerPhaseText.Text = !running ? T("timer.ready") : _isBreakPhase ? T("timer.phase_break") : T("timer.phase_focus");
        TimerCycleText.Text = $"{T("timer.cycle")} {_currentCycle}";
        _miniTracker?.Update(_isBreakPhase ? T("mini.break_remaining") : T("mini.focus_remaining"), time);
    }

    private static void SaveSession(string type, DateTime start, string? goal)
    {
        var end = DateTime.Now;
        using var db = new AppDbContext();
        db.Sessions.Add(new Session
        {
            Type = type,
            StartTime = start,
            EndTime = end,
            Duration = (int)Math.Round((end - start).TotalMinutes),
            Goal = goal
        });
        db.SaveChanges();
    }
}
