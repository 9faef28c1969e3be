/*
 * Imports a connected GitHub repository's open issues as local tasks when an issue button is
 * clicked, and defines a list option for tasks. The handler takes the repository's full name from
 * the button, then loads the first active GitHub integration from the database and requests that
 * repository's open issues with the integration's key. It then finds or creates the local project
 * and adds tasks only for issue numbers not already stored. Results and errors are reported in
 * toast windows.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Microsoft.EntityFrameworkCore;
using Peltetra.Domain.Entities;
using Peltetra.Infrastructure.Data;
using Peltetra.Auth;
using Peltetra.Desktop.Services;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Net.Http;
using AvColor = Avalonia.Media.Color;
using AvBrush = Avalonia.Media.SolidColorBrush;
using AvGradients = Avalonia.Media.LinearGradientBrush;
using AvGradStop = Avalonia.Media.GradientStop;
using AvCorner = Avalonia.CornerRadius;
using AvThickness = Avalonia.Thickness;
using AvPoint = Avalonia.RelativePoint;

namespace Peltetra.Desktop;

public partial class MainWindow : Avalonia.Controls.Window
{
    /// <summary>
    /// Overriding ToString makes list controls with no item template show only the title.
    /// </summary>
    public sealed record TaskOption(int Id, string Title)
    {
        public override string ToString() => Title;
    }

    private async void OpenGitHubIssues_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button button) return;
        // Tag is checked first, then a FullName property read by reflection from the bound item;
        // the value is expected as "owner/repo".
        string? fullName = button.Tag as string
            ?? button.DataContext?.GetType().GetProperty("FullName")?.GetValue(button.DataContext) as string;
        if (string.IsNullOrWhiteSpace(fullName)) { new ReminderToastWindow("⚠ Repo adı alınamadı").Show(); return; }

        using var db = new AppDbContext();
        // With no active GitHub integration the click does nothing and shows no message.
        var integration = db.Integrations.FirstOrDefault(i => i.ServiceType == "GitHub" && i.IsActive);
        if (integration == null) return;

        try
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Add("Authorization", $"Bearer {integration.ApiKey}");
            http.DefaultRequestHeaders.Add("User-Agent", "Peltetra-App");
            // Only one page is fetched, so at most 50 open issues come in per click.
            var response = await http.GetAsync($"{GitHubApiBase(integration)}/repos/{fullName}/issues?state=open&per_page=50");
            var json = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                // On a failed response nothing has been written to the database yet.
                new ReminderToastWindow($"{BuildGitHubErrorMessage(response.StatusCode, json)} — {fullName}").Show();
                return;
            }
            using var doc = JsonDocument.Parse(json);

            // Find or create project
            var parts = fullName.Split('/');
            // For "octo/demo" with no match, a new project named "demo" is built; without a slash
            // the whole name is used.
            var project = db.Projects.FirstOrDefault(p => p.Source == "GitHub" && p.RemoteId == fullName)
                         ?? new Peltetra.Domain.Entities.Project { Name = parts.Length > 1 ? parts[1] : fullName, Source = "GitHub", RemoteId = fullName, CreatedAt = DateTime.Now };
            // The new project is saved at once so it has a database Id before the tasks reference
            // it.
            if (project.Id == 0) { db.Projects.Add(project); await db.SaveChangesAsync(); }

            int added = 0;
            foreach (var issue in doc.RootElement.EnumerateArray())
            {
                var number = issue.GetProperty("number").GetInt32();
                var remoteId = number.ToString();
                // The check uses project and issue number, so clicking again adds only issues that
                // are new since the last import.
                if (!db.TaskItems.Any(t => t.Source == "GitHub" && t.ProjectId == project.Id && t.RemoteId == remoteId))
                {
                    db.TaskItems.Add(new Peltetra.Domain.Entities.TaskItem
                    {
                        Title      = issue.GetProperty("title").GetString() ?? remoteId,
                        ProjectId  = project.Id,
                        Source     = "GitHub",
                        RemoteId   = remoteId,
                        ExternalUrl= issue.GetProperty("html_url").GetString(),
                        CreatedAt  = DateTime.Now,
                        Status     = "Open"
                    });
                    added++;
                }
            }
            // All new tasks are written in one save after the loop.
            await db.SaveChangesAsync();

            new ReminderToastWindow($"✅ {added} issue aktarıldı — {fullName}").Show();
            ScheduleReloadData();
        }
        catch (Exception ex)
        {
            // Only the first 40 characters of the error are shown; a project created before the
            // failure stays saved.
            new ReminderToastWindow($"⚠ Hata: {ex.Message[..Math.Min(40, ex.Message.Length)]}").Show();
        }
    }
}
