using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Peltetra.Desktop;
using Peltetra.Desktop.Services;
using Peltetra.Infrastructure.Data;
using Peltetra.Infrastructure.Services;
using Peltetra.Tests.Desktop.Data;
using Xunit;
using static Peltetra.Desktop.Services.LocalizationService;
using static Peltetra.Tests.Desktop.Tracking.TrackingWindow;
using static Peltetra.Tests.Desktop.WindowDriver;

namespace Peltetra.Tests.Desktop.Tracking;

[Collection(DesktopDatabaseCollection.Name)]
public class AlertRulesTests
{
    /// <summary>
    /// A fixed base time, so each sample is an offset in seconds from it.
    /// </summary>
    private static readonly DateTime T0 = new(2002, 5, 6, 9, 0, 0);

    /// <summary>
    /// Samples default to a Neutral, non-idle app.
    /// </summary>
    private static void Sample(MainWindow window, string app, int second, string category = "Neutral") =>
        window.OnSample(app, category, false, T0.AddSeconds(second));

    /// <summary>
    /// Sends one sample every SampleSeconds from fromSecond through toSecond, both included, as the
    /// tracker does while one app stays in front.
    /// </summary>
    private static void Use(MainWindow window, string app, int fromSecond, int toSecond)
    {
        for (var second = fromSecond; second <= toSecond; second += FocusTracker.SampleSeconds)
            Sample(window, app, second);
    }

    [AvaloniaFact]
    public void A_sample_reloads_the_dashboard_summary_with_the_tracked_app()
    {
        ClearApps();
        var window = Open();
        string?[] SummaryNames()
        {
            // A queued job can queue another, so queued jobs are run several times, then layout
            // builds the cards' visuals.
            for (var i = 0; i < 20; i++)
                Dispatcher.UIThread.RunJobs();
            window.UpdateLayout();
            return window.FindControl<ItemsControl>("IndividualCards")!
                .GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToArray();
        }
        Assert.DoesNotContain("tracked-editor", SummaryNames());

        // The record is written first: the sample makes the window reload its summary from the
        // database.
        using (var db = new AppDbContext())
            FocusTracker.Record(db, "tracked-editor", false, DateTime.Now);
        window.OnSample("tracked-editor", "Neutral", false, DateTime.Now);

        Assert.Contains("tracked-editor", SummaryNames());
    }

    [AvaloniaFact]
    public void Excessive_usage_alerts_after_an_hour_without_a_break_and_snooze_defers_it()
    {
        var window = Open();
        // The 20-second gap without samples starts the hour again at 120 s.
        Use(window, "long-app", 0, 100);
        // From 120 s to 3715 s is 3595 s of unbroken use, still short of an hour.
        Use(window, "long-app", 120, 3715);
        Assert.Null(Alert(window));

        // At 3720 s the run that began at 120 s reaches 3600 s, a full hour.
        Sample(window, "long-app", 3720);
        Assert.Equal(T("alert.break_time_title"), AlertTitle(window));

        // Snooze holds the alert back until 4320 s, 600 s after it first showed.
        Click(Alert(window)!, "SnoozeBtn");
        Assert.Null(Alert(window));
        Use(window, "long-app", 3725, 4315);
        Assert.Null(Alert(window));
        Sample(window, "long-app", 4320);
        Assert.Equal(T("alert.break_time_title"), AlertTitle(window));

        // Take break starts the break and closes the alert.
        Click(Alert(window)!, "BreakBtn");
        Assert.Null(Alert(window));
        Assert.Equal(T("timer.phase_break"), window.FindControl<TextBlock>("TimerPhaseText")!.Text);
        Click(window, "StopTimerButton");
    }

    [AvaloniaFact]
    public void Smart_switch_counts_switches_inside_its_window_until_acknowledged()
    {
        // These settings are saved to disk and shared by every test, so the finally block restores
        // them.
        var saved = (UserSettingsService.SmartSwitchAlertEnabled, UserSettingsService.SmartSwitchMinCount,
                     UserSettingsService.SmartSwitchWindowMinutes);
        // Enabled: 3 switches within 2 minutes raise the alert.
        UserSettingsService.SaveSmartSwitchSettings(true, 3, 2);
        try
        {
            var window = Open();
            Sample(window, "a", 0);
            Sample(window, "b", 10);
            Sample(window, "a", 20);
            // Both switches are two minutes old or more at 140 s: one switch, then two.
            Sample(window, "b", 140);
            Sample(window, "a", 150);
            // Idle is no app: back to "a" after it is not a switch.
            window.OnSample("Idle", "Idle", true, T0.AddSeconds(160));
            Sample(window, "a", 170);
            Assert.Null(Alert(window));

            // Inside the window from 60 s to 180 s there are now three switches: at 140 s, 150 s
            // and 180 s. The return to "a" at 170 s is not counted.
            Sample(window, "b", 180);
            Assert.Equal(T("alert.distraction_detected_title"), AlertTitle(window));
            Assert.Equal(string.Format(T("alert.smart_switch_count"), 3, 2),
                         Alert(window)!.FindControl<TextBlock>("AppNameText")!.Text);

            // Got it: the three switches counted so far do not alert again.
            Click(Alert(window)!, "SnoozeBtn");
            // After acknowledging, the switches at 190 s and 200 s are only two new ones. The
            // third, at 210 s, alerts again.
            Sample(window, "a", 190);
            Sample(window, "b", 200);
            Assert.Null(Alert(window));
            Sample(window, "a", 210);
            Assert.NotNull(Alert(window));
            Click(Alert(window)!, "CloseBtn");

            // Once disabled, three switches in a row raise no alert.
            UserSettingsService.SaveSmartSwitchSettings(false, 3, 2);
            Sample(window, "b", 220);
            Sample(window, "a", 230);
            Sample(window, "b", 240);
            Assert.Null(Alert(window));
        }
        finally
        {
            UserSettingsService.SaveSmartSwitchSettings(saved.Item1, saved.Item2, saved.Item3);
        }
    }

    [AvaloniaFact]
    public void A_distraction_app_during_focus_warns_once_until_another_app_comes_in_front()
    {
        var window = Open();
        // Outside a focus session a distraction app raises no warning.
        Sample(window, "fun-app", 0, "Distraction");
        Assert.Null(Alert(window));

        Click(window, "StartTimerButton");
        try
        {
            Sample(window, "fun-app", 5, "Distraction");
            Assert.Equal(T("alert.focus_broken_title"), AlertTitle(window));
            Click(Alert(window)!, "SnoozeBtn");
            // The same app still in front after a snooze is not warned about again.
            Sample(window, "fun-app", 10, "Distraction");
            Assert.Null(Alert(window));

            // A different app coming to the front re-arms the warning.
            Sample(window, "editor", 15, "Focus");
            Sample(window, "fun-app", 20, "Distraction");
            Assert.Equal(T("alert.focus_broken_title"), AlertTitle(window));
            Click(Alert(window)!, "CloseBtn");
        }
        finally
        {
            Click(window, "StopTimerButton");
        }
    }

    [AvaloniaFact]
    public void Hard_block_turned_on_during_focus_closes_the_distraction_app_instead_of_warning()
    {
        // A copy of sleep under a name no other process has stands in for the distracting app.
        var dir = Directory.CreateTempSubdirectory("hardblock-").FullName;
        var name = "pltdst" + Guid.NewGuid().ToString("N")[..6];
        File.Copy("/bin/sleep", Path.Combine(dir, name));
        // It sleeps for 60 s, which is longer than the 5 s wait below, so an exit within that wait
        // shows that the block closed it.
        using var app = Process.Start(Path.Combine(dir, name), "60");
        var window = Open();
        Click(window, "StartTimerButton");
        try
        {
            window.FindControl<CheckBox>("HardBlockCheck")!.IsChecked = true;
            Sample(window, name, 0, "Distraction");

            // The blocked app is closed instead of raising an alert.
            Assert.True(app.WaitForExit(5000));
            Assert.Null(Alert(window));
        }
        finally
        {
            Click(window, "StopTimerButton");
            // The process is killed if it is still running, and the temporary folder is removed in
            // every case.
            if (!app.HasExited)
                app.Kill();
            Directory.Delete(dir, recursive: true);
        }
    }
}
