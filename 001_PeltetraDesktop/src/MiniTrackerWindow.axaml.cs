using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Peltetra.Desktop;

/// <summary>
/// Small always-on-top window with the running timer's countdown.
/// </summary>
public partial class MiniTrackerWindow : Window
{
    private readonly MainWindow _mainWindow;

    public MiniTrackerWindow()
    {
        InitializeComponent();
        _mainWindow = null!;
    }

    public MiniTrackerWindow(MainWindow mainWindow)
    {
        InitializeComponent();
        _mainWindow = mainWindow;
        OpenDashboardBtn.Content = Services.LocalizationService.T("mini.open_dashboard");
    }

    public void Update(string phase, string time)
    {
        PhaseText.Text = phase;
        CountdownText.Text = time;
    }

    private void OnOpenDashboard(object? sender, RoutedEventArgs e) => _mainWindow.ShowFromTray();
}
