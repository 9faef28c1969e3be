using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.EntityFrameworkCore;
using Peltetra.Domain.Entities;
using Peltetra.Infrastructure.Data;
using static Peltetra.Desktop.Services.LocalizationService;

namespace Peltetra.Desktop;

/// <summary>
/// Projects with their tasks, and the task list of the tasks section.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Shows either the project list or one project's tasks, never both. The detail view needs
    /// _showProjectDetails and a selected id; otherwise the list is loaded.
    /// </summary>
    private void LoadProjects()
    {
        using var db = new AppDbContext();
        ProjectListPanel.IsVisible = !_showProjectDetails;
        ProjectDetailPanel.IsVisible = _showProjectDetails;

        if (_showProjectDetails && _selectedProjectId is int projectId)
        {
            var project = db.Projects.AsNoTracking().FirstOrDefault(p => p.Id == projectId);
            ProjectDetailTitle.Text = project?.Name;
            // AddTask_Click reads the project id from the button's Tag as text.
            AddTaskButton.Tag = projectId.ToString();
            // Open tasks sort before completed ones because false orders before true, and the
            // newest come first within each group. The query runs in the database at the first
            // ToList; the rows and their localized texts are then built in memory.
            ProjectTasksList.ItemsSource = db.TaskItems.AsNoTracking()
                .Where(t => t.ProjectId == projectId)
                .OrderBy(t => t.IsCompleted).ThenByDescending(t => t.CreatedAt)
                .ToList()
                .Select(t => new ProjectDetailTaskRow(t.Id, t.Title, t.Status ?? T("tasks.unknown_status"),
                    t.CreatedAt.ToString("g"), t.ExternalUrl ?? "", T("common.open_browser"), T("common.focus_btn")))
                .ToList();
            return;
        }

        // Include loads each project's tasks, so Tasks.Count is the real number of tasks and not
        // zero.
        ProjectsList.ItemsSource = db.Projects.AsNoTracking()
            .Include(p => p.Tasks)
            .OrderByDescending(p => p.CreatedAt)
            .ToList()
            .Select(p => new ProjectRow(p.Id, p.Name,
                string.IsNullOrWhiteSpace(p.Description) ? T("projects.no_description") : p.Description,
                string.Format(T("projects.task_count"), p.Tasks.Count), p.CreatedAt.ToString("g"),
                T("projects.detail_btn"), T("common.delete_btn")))
            .ToList();
    }

    private void AddProject_Click(object? sender, RoutedEventArgs e)
    {
        // A name that is empty or only whitespace adds nothing. The description may stay null.
        var name = ProjectNameInput.Text?.Trim();
        if (string.IsNullOrEmpty(name)) return;

        using (var db = new AppDbContext())
        {
            db.Projects.Add(new Project { Name = name, Description = ProjectDescriptionInput.Text?.Trim(), Source = "Local", CreatedAt = DateTime.Now });
            db.SaveChanges();
        }
        ProjectNameInput.Text = ProjectDescriptionInput.Text = string.Empty;
        ScheduleReloadData();
    }

    private void ViewProject_Click(object? sender, RoutedEventArgs e)
    {
        // This button's Tag holds the project id as an int, unlike AddTaskButton, which holds it
        // as text.
        if (sender is not Button { Tag: int id }) return;
        _selectedProjectId = id;
        _showProjectDetails = true;
        ScheduleReloadData();
    }

    private void ProjectBack_Click(object? sender, RoutedEventArgs e)
    {
        _showProjectDetails = false;
        _selectedProjectId = null;
        ScheduleReloadData();
    }

    private void DeleteProject_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: int id }) return;
        using (var db = new AppDbContext())
        {
            // The project's tasks go in the same SaveChanges as the project, so no task keeps the
            // id of a deleted project.
            db.TaskItems.RemoveRange(db.TaskItems.Where(t => t.ProjectId == id));
            db.Projects.RemoveRange(db.Projects.Where(p => p.Id == id));
            db.SaveChanges();
        }
        ScheduleReloadData();
    }

    private void LoadTasks()
    {
        using var db = new AppDbContext();
        // While the list is rebound, SetTaskCompleted ignores the check events that the new rows'
        // check boxes raise.
        _isLoadingTasks = true;
        TasksList.ItemsSource = db.TaskItems.AsNoTracking()
            .Include(t => t.Project)
            .OrderBy(t => t.IsCompleted).ThenByDescending(t => t.CreatedAt)
            .ToList()
            .Select(t => new TaskRow(t.Id, t.Title, t.Project?.Name ?? T("tasks.unknown_project"), t.IsCompleted,
                t.CreatedAt.ToString("g"), T("common.delete_btn")))
            .ToList();
        _isLoadingTasks = false;
    }

    private void TaskChecked(object? sender, RoutedEventArgs e) => SetTaskCompleted(sender, true);

    private void TaskUnchecked(object? sender, RoutedEventArgs e) => SetTaskCompleted(sender, false);

    private void SetTaskCompleted(object? sender, bool completed)
    {
        // The check box's Tag holds the task id as an int.
        if (_isLoadingTasks || sender is not CheckBox { Tag: int id }) return;
        using var db = new AppDbContext();
        var task = db.TaskItems.FirstOrDefault(t => t.Id == id);
        // A check box that only shows the stored state when its row appears changes nothing.
        if (task is null || task.IsCompleted == completed) return;
        task.IsCompleted = completed;
        db.SaveChanges();
        ScheduleReloadData();
    }

    private void DeleteTask_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: int id }) return;
        using (var db = new AppDbContext())
        {
            db.TaskItems.RemoveRange(db.TaskItems.Where(t => t.Id == id));
            db.SaveChanges();
        }
        ScheduleReloadData();
    }
}
