using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Peltetra.Desktop;
using Peltetra.Infrastructure.Data;

namespace Peltetra.Tests.Desktop;

/// <summary>
/// Drives the main window as a user would on the headless platform: open it, pick a section,
/// click, and let the dispatcher run what the clicks queued.
/// </summary>
internal static class WindowDriver
{
    public static MainWindow Open(string sectionKey = "nav.dashboard")
    {
        var window = new MainWindow();
        window.Show();
        Show(window, sectionKey);
        return window;
    }

    public static void Show(MainWindow window, string sectionKey)
    {
        var nav = Get<ListBox>(window, "NavList");
        var keys = new[] { "nav.dashboard", "nav.timer", "nav.activity", "nav.calendar", "nav.projects", "nav.tasks",
                           "nav.reports", "nav.integrations", "nav.workspace", "nav.settings" };
        nav.SelectedIndex = Array.IndexOf(keys, sectionKey);
        Dispatcher.UIThread.RunJobs();
    }

    public static T Get<T>(Window window, string name) where T : Control =>
        window.FindControl<T>(name) ?? throw new InvalidOperationException(name);

    public static void Click(Button button)
    {
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
    }

    public static void Click(Window window, string name) => Click(Get<Button>(window, name));

    /// <summary>Calls a window's private handler as its control would, with that control as sender.</summary>
    public static void Invoke(MainWindow window, string handler, Control? sender)
    {
        window.GetType().GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .Invoke(window, handler == "OnSessionTimerTick" ? new object?[] { null, EventArgs.Empty } : new object?[] { sender, null });
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Runs the dispatcher until the condition holds (awaited HTTP and database calls).</summary>
    public static async Task Until(Func<bool> condition, int seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException();
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
    }

    public static List<T> Rows<T>(Window window, string listName) =>
        (Get<ItemsControl>(window, listName).ItemsSource ?? Array.Empty<object>()).Cast<T>().ToList();

    public static void ClearDatabase()
    {
        using var db = new AppDbContext();
        db.TaskItems.RemoveRange(db.TaskItems);
        db.Projects.RemoveRange(db.Projects);
        db.Integrations.RemoveRange(db.Integrations);
        db.Sessions.RemoveRange(db.Sessions);
        db.AppUsageRecords.RemoveRange(db.AppUsageRecords);
        db.Notes.RemoveRange(db.Notes);
        db.ReminderItems.RemoveRange(db.ReminderItems);
        db.SaveChanges();
    }
}
