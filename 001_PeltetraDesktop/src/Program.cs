using Avalonia;
using System;

namespace Peltetra.Desktop;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Both services keep their values in static state and must be loaded before any window
        // reads them.
        Services.LocalizationService.LoadPreference();
        Services.UserSettingsService.Load();

        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();
}
