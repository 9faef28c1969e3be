/*
 * Runs a break countdown of a given number of minutes, ticking once per second on the UI
 * dispatcher. The window shows mm:ss, a progress bar that drains from 100 to 0, and one randomly
 * picked localized tip. At zero the timer stops and the window switches to a finished state
 * instead of closing; the skip button, now labelled continue, stops the timer and closes the
 * window. The parameterless constructor serves the designer and creates no timer.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace Peltetra.Desktop;

public partial class BreakWindow : Window
{
    private readonly DispatcherTimer _timer;
    private int _remainingSeconds;
    private readonly int _totalSeconds;

    public BreakWindow()
    {
        InitializeComponent();
        _timer = null!; // Dummy for design mode
    }

    public BreakWindow(MainWindow parent, int minutes)
    {
        InitializeComponent();

        // For example, 5 minutes gives 300 seconds. _totalSeconds keeps this starting value as the
        // 100% mark for the progress bar.
        _remainingSeconds = minutes * 60;
        _totalSeconds = _remainingSeconds;

        // Shows the full time ("05:00", bar at 100) before the first tick arrives.
        UpdateDisplay();

        // Calming tips (locale-aware)
        string[] tips = {
            Services.LocalizationService.T("break.tip_close_eyes"),
            Services.LocalizationService.T("break.tip_breathe"),
            Services.LocalizationService.T("break.tip_drink_water"),
            Services.LocalizationService.T("break.tip_look_far"),
            Services.LocalizationService.T("break.tip_stretch"),
            Services.LocalizationService.T("break.tip_walk"),
            Services.LocalizationService.T("break.tip_wrists")
        };
        // Picks an index from 0 to 6, so each of the seven tips can appear.
        TipText.Text = tips[new Random().Next(tips.Length)];

        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _timer.Tick += OnTick;
        _timer.Start();
    }

    private void OnTick(object? sender, EventArgs e)
    {
        _remainingSeconds--;
        
        // With 300 seconds, the 300th tick lands here. That final tick writes 00:00 and 0 directly
        // instead of calling UpdateDisplay.
        if (_remainingSeconds <= 0)
        {
            _timer.Stop();
            CountdownText.Text = "00:00";
            BreakProgress.Value = 0;
            MoodIcon.Text = "✅";
            TipText.Text = Services.LocalizationService.T("break.finished_tip");
            SkipBtn.Content = Services.LocalizationService.T("break.continue");
        }
        else
        {
            UpdateDisplay();
        }
    }

    private void UpdateDisplay()
    {
        var mins = _remainingSeconds / 60;
        var secs = _remainingSeconds % 60;
        CountdownText.Text = $"{mins:D2}:{secs:D2}";
        // For example, 150 of 300 seconds left gives 50.
        BreakProgress.Value = (double)_remainingSeconds / _totalSeconds * 100;
    }

    private void OnSkip(object? sender, RoutedEventArgs e)
    {
        _timer.Stop();
        Close();
    }

    protected override void OnClosed(EventArgs e)
    {
        // Stopping the timer here also covers a close from the window frame, so no further ticks
        // reach a closed window.
        _timer.Stop();
        base.OnClosed(e);
    }
}
