/*
 * Builds the desktop application shell. Initialize sets the macOS dock icon (on macOS only), loads
 * the XAML and attaches an application menu with About and Quit items. After framework start-up, a
 * classic desktop lifetime gets a MainWindow, a tray icon and a running FocusTracker. The tray
 * icon's click and its open item both call MainWindow.ShowFromTray. Quit is the exit path shared
 * by both menus: it raises the IsQuitting flag, stops the tracker, disposes the tray icon and
 * shuts the lifetime down. Icons are read as files under the executable's base directory, with
 * fallbacks when one is missing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Avalonia.Themes.Fluent;
using System;

namespace Peltetra.Desktop;

public class App : Application
{
    public override void Initialize()
    {
        // SetMacDockIcon talks to the Objective-C runtime, so it is only called when running on
        // macOS.
        if (OperatingSystem.IsMacOS())
            SetMacDockIcon();

        AvaloniaXamlLoader.Load(this);

        SetupNativeMenu();
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow();
            SetupTrayIcon(desktop);
            // Samples the foreground app from here until Quit; it runs MediaPlaybackMonitor itself.
            Peltetra.Infrastructure.Services.FocusTracker.Start();
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Only Quit sets this flag, and nothing clears it again. It is exposed through IsQuitting.
    /// </summary>
    bool _isQuitting;
    TrayIcon? _trayIcon;

    /// <summary>
    /// Returns null when the lifetime is not a classic desktop one or the main window is not a
    /// MainWindow. The About handler uses ?. and so does nothing in that case.
    /// </summary>
    MainWindow? GetMainWindow() =>
        (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow as MainWindow;

    void SetupNativeMenu()
    {
        var menu = new NativeMenu();

        var aboutItem = new NativeMenuItem(Services.LocalizationService.T("app.about_menu"));
        aboutItem.Click += (_, _) => GetMainWindow()?.ShowAbout();
        menu.Add(aboutItem);

        menu.Add(new NativeMenuItemSeparator());

        // KeyModifiers.Meta is the Command key on macOS, which gives the usual Cmd+Q shortcut.
        var quitItem = new NativeMenuItem(Services.LocalizationService.T("app.quit_menu"))
        {
            Gesture = new KeyGesture(Key.Q, KeyModifiers.Meta)
        };
        quitItem.Click += (_, _) => Quit();
        menu.Add(quitItem);

        NativeMenu.SetMenu(this, menu);
    }

    void SetupTrayIcon(IClassicDesktopStyleApplicationLifetime desktop)
    {
        var openItem = new NativeMenuItem(Services.LocalizationService.T("mini.open_dashboard"));
        openItem.Click += (_, _) => ShowMainWindow(desktop);

        var quitItem = new NativeMenuItem(Services.LocalizationService.T("app.quit_menu"));
        quitItem.Click += (_, _) => Quit();

        var trayMenu = new NativeMenu();
        trayMenu.Add(openItem);
        trayMenu.Add(new NativeMenuItemSeparator());
        trayMenu.Add(quitItem);

        _trayIcon = new TrayIcon
        {
            Icon = LoadTrayIcon(),
            ToolTipText = "Peltetra",
            Menu = trayMenu,
            IsVisible = true
        };
        _trayIcon.Clicked += (_, _) => ShowMainWindow(desktop);

        // The icon is registered on the application. The _trayIcon field keeps its own reference
        // so that Quit can dispose it.
        TrayIcon.SetIcons(this, new TrayIcons { _trayIcon });
    }

    private static WindowIcon? LoadTrayIcon()
    {
        // The lookup order is Assets/Icons/peltetra.ico, then peltetra.ico next to the executable, then
        // Assets/Icons/peltetra-512.png. Returns null when none of them exists.
        var appDir = AppContext.BaseDirectory;
        var icoPath = System.IO.Path.Combine(appDir, "Assets", "Icons", "peltetra.ico");
        if (!System.IO.File.Exists(icoPath))
            icoPath = System.IO.Path.Combine(appDir, "peltetra.ico");
        if (System.IO.File.Exists(icoPath))
            return new WindowIcon(icoPath);

        var pngPath = System.IO.Path.Combine(appDir, "Assets", "Icons", "peltetra-512.png");
        if (!System.IO.File.Exists(pngPath)) return null;
        return new WindowIcon(pngPath);
    }

    /// <summary>
    /// Does nothing if the lifetime's main window is not a MainWindow.
    /// </summary>
    private static void ShowMainWindow(IClassicDesktopStyleApplicationLifetime desktop)
    {
        if (desktop.MainWindow is MainWindow w)
            w.ShowFromTray();
    }

    public bool IsQuitting => _isQuitting;

    public void Quit()
    {
        // The flag is set before Shutdown, so any code that reads IsQuitting while shutdown closes
        // the windows already sees true.
        _isQuitting = true;
        Peltetra.Infrastructure.Services.FocusTracker.Stop();
        _trayIcon?.Dispose();
        // Clearing the field means a second Quit call skips disposing the tray icon again.
        _trayIcon = null;
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.Shutdown();
    }

    private static void SetMacDockIcon()
    {
        // Builds an NSString from a .NET string through alloc followed by initWithUTF8String:.
        IntPtr MakeStr(string s) => MacObjC.ObjcMsgSendStr(
            MacObjC.ObjcMsgSend(MacObjC.ObjcGetClass("NSString"), MacObjC.ObjcSel("alloc")),
            MacObjC.ObjcSel("initWithUTF8String:"), s);

        // Any exception is swallowed, so a failed dock icon never stops start-up.
        try
        {
            var appDir = AppContext.BaseDirectory;
            var icnsPath = System.IO.Path.Combine(appDir, "Assets", "Icons", "peltetra.icns");
            if (!System.IO.File.Exists(icnsPath))
                icnsPath = System.IO.Path.Combine(appDir, "peltetra.icns");
            if (!System.IO.File.Exists(icnsPath)) return;

            var image = MacObjC.ObjcMsgSendPtr(MacObjC.ObjcGetClass("NSImage"), MacObjC.ObjcSel("alloc"));
            image = MacObjC.ObjcMsgSendPtr(image, MacObjC.ObjcSel("initWithContentsOfFile:"), MakeStr(icnsPath));
            // initWithContentsOfFile: returns nil when the file can't be loaded as an image; in
            // that case the application icon is left unchanged.
            if (image == IntPtr.Zero) return;

            var nsApp = MacObjC.ObjcMsgSend(MacObjC.ObjcGetClass("NSApplication"), MacObjC.ObjcSel("sharedApplication"));
            MacObjC.ObjcMsgSendPtr(nsApp, MacObjC.ObjcSel("setApplicationIconImage:"), image);
        }
        catch { /* Not on mac or AppDelegate not available */ }
    }
}
