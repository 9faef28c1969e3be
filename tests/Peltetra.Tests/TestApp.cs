using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Peltetra.Desktop;

[assembly: AvaloniaTestApplication(typeof(Peltetra.Tests.TestApp))]

namespace Peltetra.Tests;

/// <summary>
/// The desktop's own App on Avalonia's headless platform, and a temporary home for the whole run:
/// on Linux LocalApplicationData is $XDG_DATA_HOME (database, session store) and ApplicationData
/// is $XDG_CONFIG_HOME (settings), so no test touches the real user's files.
/// </summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    [ModuleInitializer]
    internal static void UseTemporaryHome()
    {
        var home = Directory.CreateTempSubdirectory("peltetra-tests-").FullName;
        // .NET names these folders only once they exist.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(home, "data")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(home, "config")).FullName);
    }
}
