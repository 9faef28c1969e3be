/*
 * Shows a reminder message in a small always-on-top window near the top-right of the primary
 * screen, which closes when the dismiss handler runs or when a 90-second timer fires, stopping the
 * timer first in both cases.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.Threading;

namespace Peltetra.Desktop;

public partial class ReminderToastWindow : Window
{
    private readonly DispatcherTimer _autoClose;

    /// <summary>
    /// Sets no message, position or timer interval, and never starts the timer.
    /// </summary>
    public ReminderToastWindow()
    {
        InitializeComponent();
        _autoClose = new DispatcherTimer();
    }

    public ReminderToastWindow(string message)
    {
        InitializeComponent();
        MessageText.Text = message;
        PositionWindow();

        Opened += (_, _) =>
        {
            // Turning Topmost off and back on re-applies the always-on-top state when the window
            // opens.
            Topmost = false;
            Topmost = true;
            Activate();
        };

        _autoClose = new DispatcherTimer { Interval = TimeSpan.FromSeconds(90) };
        _autoClose.Tick += (_, _) =>
        {
            _autoClose.Stop();
            Close();
        };
        _autoClose.Start();
    }

    private void OnDismiss(object? sender, RoutedEventArgs e)
    {
        _autoClose.Stop();
        Close();
    }

    private void PositionWindow()
    {
        var screen = Screens.Primary;
        // With no primary screen the window keeps its default position.
        if (screen == null) return;
        var wa = screen.WorkingArea;
        // Width and margins are logical units scaled to pixels: a right edge of 1920, Width 300
        // and scaling 1.5 give X = 1920 − 320 × 1.5 = 1440.
        Position = new PixelPoint(
            (int)(wa.Right - (Width + 20) * screen.Scaling),
            (int)(wa.Y + 90 * screen.Scaling)
        );
    }
}
