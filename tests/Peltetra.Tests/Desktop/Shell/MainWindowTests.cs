using System.Net;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using Peltetra.Desktop;
using Peltetra.Desktop.Services;
using Peltetra.Domain.Entities;
using Peltetra.Infrastructure.Data;
using Peltetra.Tests.Desktop.Data;
using Xunit;
using Peltetra.Tests.Desktop.Views;
using static Peltetra.Tests.Desktop.WindowDriver;

namespace Peltetra.Tests.Desktop.Shell;

/// <summary>
/// Tests in this collection share one database and run one at a time, never in parallel.
/// </summary>
[Collection(DesktopDatabaseCollection.Name)]
public class MainWindowTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from an empty database.
    /// </summary>
    public MainWindowTests() => ClearDatabase();

    [AvaloniaFact]
    public void Closing_hides_to_the_tray_until_the_app_quits()
    {
        var window = Open();
        // Before the app quits, closing only hides the window, so it can be shown again from the
        // tray.
        window.Close();
        Assert.False(window.IsVisible);

        window.ShowFromTray();
        Assert.True(window.IsVisible);

        // Quitting is for good in this process: IsQuitting stays set for the window tests after this
        // one, and none of them relies on closing hiding the window.
        ((App)Application.Current!).Quit();
        window.Close();
        Assert.False(window.IsVisible);
        Assert.True(((App)Application.Current!).IsQuitting);
    }

    [AvaloniaFact]
    public async Task Usage_summary_shows_no_data_then_the_distraction_share()
    {
        var window = Open();
        // With no usage saved, the score reads "No data" and the category panel stays hidden.
        await Until(() => Get<TextBlock>(window, "ScoreLabel").Text == "No data");
        Assert.False(Get<StackPanel>(window, "CategoryPanel").IsVisible);

        new ViewsData()
            .Usage("editor", "Focus", DateTime.Today.AddMinutes(1), 1800)
            .Usage("videos", "Distraction", DateTime.Today.AddMinutes(1), 1800)
            .Save();
        // The saved rows show only after the dashboard is opened again, so the test visits another
        // section and comes back.
        Show(window, "nav.timer");
        Show(window, "nav.dashboard");

        // 1800 s of Focus and 1800 s of Distraction: half the tracked time is distraction, so the
        // score is 50.
        await Until(() => Get<TextBlock>(window, "ScoreLabel").Text == "50");
        Assert.Equal(120.0 * 24 / 74, window.BarHeight, 3);
        // Category cards are read by property name because their row type is not named here.
        static object Of(object row, string name) => row.GetType().GetProperty(name)!.GetValue(row)!;
        var categories = Rows<object>(window, "CategoryCards").ToDictionary(c => (string)Of(c, "CategoryName"));
        Assert.Contains("Distraction", categories.Keys);
        // Focus's bar is its half of the day's bar width, drawn in the category's color.
        Assert.Equal(200.0, (double)Of(categories["Focus"], "BarWidth"));
        Assert.Equal(Color.Parse("#A6E3A1"), ((ISolidColorBrush)Of(categories["Focus"], "BarColor")).Color);
    }

    [AvaloniaFact]
    public async Task Projects_are_added_opened_given_a_task_and_deleted()
    {
        var window = Open("nav.projects");
        Get<TextBox>(window, "ProjectNameInput").Text = "Thesis";
        Click(window, "AddProjectButton");
        // A new project has no tasks yet.
        var project = Assert.Single(Rows<MainWindow.ProjectRow>(window, "ProjectsList"));
        Assert.Equal("0 Tasks", project.TaskCount);

        // The handler is called directly with a button whose Tag carries the project id, as the
        // row's own button would pass it.
        Invoke(window, "ViewProject_Click", new Button { Tag = project.Id });
        Assert.True(Get<StackPanel>(window, "ProjectDetailPanel").IsVisible);

        Click(window, "AddTaskButton");
        // The add-task dialog is owned by the main window, and it is the only window that window
        // owns.
        var dialog = Assert.IsType<TaskDetailWindow>(Assert.Single(window.OwnedWindows));
        dialog.FindControl<TextBox>("TitleInput")!.Text = "Write intro";
        Click(dialog, "ConfirmBtn");
        // This waits because the task list updates after the dialog is confirmed, not at once.
        await Until(() => Rows<MainWindow.ProjectDetailTaskRow>(window, "ProjectTasksList").Count == 1);

        Click(window, "ProjectBackButton");
        // Deleting the project also deletes its task, which the check on the database below shows.
        Invoke(window, "DeleteProject_Click", new Button { Tag = project.Id });
        Assert.Empty(Rows<MainWindow.ProjectRow>(window, "ProjectsList"));
        // A fresh context reads the database itself, not the window's lists.
        using var db = new AppDbContext();
        Assert.Empty(db.TaskItems);
    }

    [AvaloniaFact]
    public void Tasks_are_checked_unchecked_and_deleted()
    {
        using (var db = new AppDbContext())
        {
            // The task is saved under a project so that its row can show the project name.
            db.Projects.Add(new Project { Name = "P", CreatedAt = DateTime.Now, Tasks = { new TaskItem { Title = "T", CreatedAt = DateTime.Now } } });
            db.SaveChanges();
        }
        var window = Open("nav.tasks");
        var row = Assert.Single(Rows<MainWindow.TaskRow>(window, "TasksList"));
        Assert.Equal("P", row.ProjectName);

        // The check handlers take a CheckBox whose Tag is the task id.
        Invoke(window, "TaskChecked", new CheckBox { Tag = row.Id });
        Assert.True(Assert.Single(Rows<MainWindow.TaskRow>(window, "TasksList")).IsCompleted);
        Invoke(window, "TaskUnchecked", new CheckBox { Tag = row.Id });
        Assert.False(Assert.Single(Rows<MainWindow.TaskRow>(window, "TasksList")).IsCompleted);
        Invoke(window, "DeleteTask_Click", new Button { Tag = row.Id });
        Assert.Empty(Rows<MainWindow.TaskRow>(window, "TasksList"));
    }

    [AvaloniaFact]
    public void Notes_are_added_edited_and_deleted_and_a_blank_note_is_refused()
    {
        var window = Open();
        var input = Get<TextBox>(window, "NoteInput");
        // Text made only of spaces counts as blank, so no note is added.
        input.Text = "   ";
        Click(window, "AddNoteButton");
        Assert.Empty(Rows<MainWindow.NoteRow>(window, "NotesList"));

        input.Text = "first";
        Click(window, "AddNoteButton");
        var note = Assert.Single(Rows<MainWindow.NoteRow>(window, "NotesList"));

        // Notes carry their id as IdString. Editing loads the note into the same input, and the
        // next add saves over it, so the list still holds one note.
        Invoke(window, "OnEditNote", new Button { Tag = note.IdString });
        Assert.Equal("first", input.Text);
        input.Text = "second";
        Click(window, "AddNoteButton");
        Assert.Equal("second", Assert.Single(Rows<MainWindow.NoteRow>(window, "NotesList")).Content);

        Invoke(window, "OnDeleteNote", new Button { Tag = note.IdString });
        Assert.Empty(Rows<MainWindow.NoteRow>(window, "NotesList"));
    }

    [AvaloniaFact]
    public async Task A_reminder_is_added_through_its_dialog_listed_and_cancelled()
    {
        var window = Open();
        Click(window, "AddReminderButton");
        var dialog = Assert.IsType<QuickReminderWindow>(Assert.Single(window.OwnedWindows));
        // The time is set 30 minutes ahead so that the reminder is still pending.
        dialog.FindControl<TimePicker>("ReminderTimePicker")!.SelectedTime = DateTime.Now.AddMinutes(30).TimeOfDay;
        dialog.FindControl<TextBox>("MessageInput")!.Text = "stretch";
        Click(dialog, "ConfirmBtn");
        await Until(() => Rows<MainWindow.ReminderRow>(window, "RemindersList").Count == 1);
        var reminder = Rows<MainWindow.ReminderRow>(window, "RemindersList")[0];
        Assert.Equal("stretch", reminder.Message);

        // Cancelling reaches the list asynchronously, so the test waits for it to empty.
        Invoke(window, "OnCancelReminder", new Button { Tag = reminder.IdString });
        await Until(() => Rows<MainWindow.ReminderRow>(window, "RemindersList").Count == 0);
    }

    [AvaloniaFact]
    public void A_focus_session_counts_down_is_saved_and_a_break_follows()
    {
        using (var db = new AppDbContext())
        {
            db.Projects.Add(new Project { Name = "P", CreatedAt = DateTime.Now, Tasks = { new TaskItem { Title = "Write intro", CreatedAt = DateTime.Now } } });
            db.SaveChanges();
        }
        var window = Open("nav.projects");
        int taskId;
        using (var db = new AppDbContext()) taskId = db.TaskItems.Single().Id;

        // Focus on a task opens the timer with a 25-minute focus session whose goal is the task
        // title, checked below.
        Invoke(window, "Focus_Click", new Button { Tag = taskId });
        Assert.True(Get<ScrollViewer>(window, "TimerSection").IsVisible);
        Assert.Equal("25:00", Get<TextBlock>(window, "TimerText").Text);
        // One tick takes one second off the clock.
        Invoke(window, "OnSessionTimerTick", null);
        Assert.Equal("24:59", Get<TextBlock>(window, "TimerText").Text);

        // Starting the break saves the focus session, and Stop saves the break. Ordering by Id
        // gives the order in which they were saved.
        window.StartBreakSession(5);
        Assert.Equal("BREAK", Get<TextBlock>(window, "TimerPhaseText").Text);
        Click(window, "StopTimerButton");

        using var check = new AppDbContext();
        var sessions = check.Sessions.OrderBy(s => s.Id).ToList();
        Assert.Equal(new[] { "Focus", "Break" }, sessions.Select(s => s.Type));
        Assert.Equal("Write intro", sessions[0].Goal);
        Assert.Equal("Ready?", Get<TextBlock>(window, "TimerPhaseText").Text);
    }

    /// <summary>
    /// This is a plain Fact: the message builder is static and needs no window.
    /// </summary>
    [Fact]
    public void GitHub_errors_name_bad_credentials_denied_access_or_the_status()
    {
        Assert.Equal(LocalizationService.T("integrations.github_error_bad_credentials"), MainWindow.BuildGitHubErrorMessage(HttpStatusCode.Unauthorized, ""));
        Assert.Equal(LocalizationService.T("integrations.github_error_forbidden"), MainWindow.BuildGitHubErrorMessage(HttpStatusCode.Forbidden, ""));
        // Any other status falls back to the status message, with the numeric code (500 here)
        // filled in.
        Assert.Equal(string.Format(LocalizationService.T("integrations.github_error_status"), 500), MainWindow.BuildGitHubErrorMessage(HttpStatusCode.InternalServerError, ""));
    }
}
