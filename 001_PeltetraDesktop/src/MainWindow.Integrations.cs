using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Peltetra.Domain.Entities;
using Peltetra.Infrastructure.Data;
using static Peltetra.Desktop.Services.LocalizationService;

namespace Peltetra.Desktop;

/// <summary>
/// GitHub and Jira integrations: the stored connections, their repositories and projects, and the
/// import of their issues as tasks.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Shows the stored connections. The remote lists load only once, until a connection is added
    /// or removed.
    /// </summary>
    private async Task LoadIntegrationsAsync()
    {
        // The remote lists load first, so the rows show the sync time they just recorded.
        if (!_integrationReposLoaded)
            await LoadRemoteProjectsAsync();

        using var db = new AppDbContext();
        // ToList before Select, so T and the date format run in memory rather than in SQL.
        IntegrationsList.ItemsSource = db.Integrations
            .OrderBy(i => i.Name)
            .ToList()
            .Select(i => new IntegrationRow(i.Id, i.Name, i.ServiceType,
                i.LastSyncAt?.ToString("g") ?? T("integrations.not_connected"), T("common.delete_btn")))
            .ToList();
    }

    private void AddIntegration_Click(object? sender, RoutedEventArgs e)
    {
        var name = IntegrationNameInput.Text?.Trim();
        var key = IntegrationKeyInput.Text?.Trim();
        // Name and key are required; base URL and email are optional.
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(key)) return;

        using (var db = new AppDbContext())
        {
            // Index 1 of the type combo is Jira; any other selection saves GitHub. A blank URL or
            // email is stored as null.
            db.Integrations.Add(new Integration
            {
                ServiceType = IntegrationTypeCombo.SelectedIndex == 1 ? "Jira" : "GitHub",
                Name = name,
                ApiKey = key,
                BaseUrl = string.IsNullOrWhiteSpace(IntegrationBaseUrlInput.Text) ? null : IntegrationBaseUrlInput.Text.Trim(),
                Email = string.IsNullOrWhiteSpace(IntegrationEmailInput.Text) ? null : IntegrationEmailInput.Text.Trim(),
                IsActive = true,
                CreatedAt = DateTime.Now
            });
            db.SaveChanges();
        }
        IntegrationNameInput.Text = IntegrationKeyInput.Text = IntegrationBaseUrlInput.Text = IntegrationEmailInput.Text = string.Empty;
        // Makes the next load fetch the remote lists again with the new connection.
        _integrationReposLoaded = false;
        ScheduleReloadData();
    }

    private void DeleteIntegration_Click(object? sender, RoutedEventArgs e)
    {
        // The row's button carries the integration Id in Tag.
        if (sender is not Button { Tag: int id }) return;
        using (var db = new AppDbContext())
        {
            // Deletes nothing when the Id is already gone.
            db.Integrations.RemoveRange(db.Integrations.Where(i => i.Id == id));
            db.SaveChanges();
        }
        _integrationReposLoaded = false;
        ScheduleReloadData();
    }

    private async void RefreshRepos_Click(object? sender, RoutedEventArgs e) => await LoadRemoteProjectsAsync();

    /// <summary>
    /// Lists the repositories of the active GitHub integration and the projects of the active Jira
    /// integration.
    /// </summary>
    private async Task LoadRemoteProjectsAsync()
    {
        // Set first, so a reload that starts while this awaits does not load the lists a second
        // time.
        _integrationReposLoaded = true;
        using var db = new AppDbContext();
        // Only the first active connection of each service is used.
        var gitHub = db.Integrations.FirstOrDefault(i => i.ServiceType == "GitHub" && i.IsActive);
        var jira = db.Integrations.FirstOrDefault(i => i.ServiceType == "Jira" && i.IsActive);

        // Cleared first, so a failed request leaves an empty list rather than the previous one.
        GitHubReposList.ItemsSource = null;
        if (gitHub != null)
        {
            try
            {
                using var http = new HttpClient();
                // A new client for each call, carrying the token only on its own headers.
                http.DefaultRequestHeaders.Add("Authorization", $"Bearer {gitHub.ApiKey}");
                http.DefaultRequestHeaders.Add("User-Agent", "Peltetra-App");
                // Only the first page is read, so at most 100 repositories are listed.
                var response = await http.GetAsync($"{GitHubApiBase(gitHub)}/user/repos?per_page=100");
                var json = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    // Goes through the throttle, so there is at most one toast a minute.
                    ShowGitHubRepoError(BuildGitHubErrorMessage(response.StatusCode, json));
                }
                else
                {
                    using var doc = JsonDocument.Parse(json);
                    GitHubReposList.ItemsSource = doc.RootElement.EnumerateArray()
                        .Select(r => new
                        {
                            FullName = r.GetProperty("full_name").GetString(),
                            Description = r.TryGetProperty("description", out var d) ? d.GetString() : null,
                            OpenIssues = r.TryGetProperty("open_issues_count", out var n) ? n.GetInt32() : 0
                        })
                        .ToList();
                    // Written by the SaveChanges at the end, together with Jira's time.
                    gitHub.LastSyncAt = DateTime.Now;
                }
            }
            catch (Exception)
            {
                ShowGitHubRepoError(T("integrations.github_error_generic"));
            }
        }

        JiraProjectsList.ItemsSource = null;
        if (jira != null)
        {
            try
            {
                using var http = CreateJiraClient(jira);
                var response = await http.GetAsync($"{jira.BaseUrl?.TrimEnd('/')}/rest/api/3/project/search");
                if (!response.IsSuccessStatusCode)
                {
                    new ReminderToastWindow($"⚠ Jira ({(int)response.StatusCode})").Show();
                }
                else
                {
                    using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
                    JiraProjectsList.ItemsSource = doc.RootElement.GetProperty("values").EnumerateArray()
                        .Select(p => new { Name = p.GetProperty("name").GetString(), Key = p.GetProperty("key").GetString() })
                        .ToList();
                    jira.LastSyncAt = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                // Shows at most the first 40 characters of the message; shorter messages are shown
                // whole.
                new ReminderToastWindow($"⚠ Hata: {ex.Message[..Math.Min(40, ex.Message.Length)]}").Show();
            }
        }
        // Saves whichever LastSyncAt values were set; a service whose request failed keeps its old
        // time.
        db.SaveChanges();
    }

    private void ShowGitHubRepoError(string message)
    {
        // At most one error toast a minute, since each reload can repeat the request.
        if (DateTime.Now < _gitHubRepoErrorToastSuppressedUntil) return;
        _gitHubRepoErrorToastSuppressedUntil = DateTime.Now.AddMinutes(1);
        new ReminderToastWindow(message).Show();
    }

    /// <summary>
    /// The integration's own base URL when it has one, else GitHub's public API.
    /// </summary>
    private static string GitHubApiBase(Integration integration) =>
        string.IsNullOrWhiteSpace(integration.BaseUrl) ? "https://api.github.com" : integration.BaseUrl.TrimEnd('/');

    /// <summary>
    /// Internal so tests can check the mapping: 401 and 403 have their own texts, and any other
    /// status shows its number.
    /// </summary>
    internal static string BuildGitHubErrorMessage(HttpStatusCode status, string body) => status switch
    {
        HttpStatusCode.Unauthorized => T("integrations.github_error_bad_credentials"),
        HttpStatusCode.Forbidden => T("integrations.github_error_forbidden"),
        _ => string.Format(T("integrations.github_error_status"), (int)status)
    };

    private static HttpClient CreateJiraClient(Integration integration)
    {
        var http = new HttpClient();
        // Example: email a@b and key k encode "a@b:k". A null Email encodes as ":k".
        var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{integration.Email}:{integration.ApiKey}"));
        http.DefaultRequestHeaders.Add("Authorization", $"Basic {basic}");
        http.DefaultRequestHeaders.Add("Accept", "application/json");
        return http;
    }

    private async void OnImportJiraIssues(object? sender, RoutedEventArgs e)
    {
        // The Import button carries the Jira project key in Tag.
        if (sender is not Button { Tag: string key } || string.IsNullOrWhiteSpace(key)) return;

        using var db = new AppDbContext();
        var integration = db.Integrations.FirstOrDefault(i => i.ServiceType == "Jira" && i.IsActive);
        if (integration == null) return;

        try
        {
            using var http = CreateJiraClient(integration);
            var baseUrl = integration.BaseUrl?.TrimEnd('/');
            // The JQL is escaped as a whole; maxResults=50 brings in at most 50 issues per import.
            var response = await http.GetAsync($"{baseUrl}/rest/api/3/search?jql={Uri.EscapeDataString($"project={key}")}&maxResults=50");
            if (!response.IsSuccessStatusCode)
            {
                new ReminderToastWindow($"⚠ Jira ({(int)response.StatusCode}) — {key}").Show();
                return;
            }
            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());

            // Reuses the project imported earlier under this key, so repeated imports add to it.
            var project = db.Projects.FirstOrDefault(p => p.Source == "Jira" && p.RemoteId == key)
                         ?? new Project { Name = key, Source = "Jira", RemoteId = key, CreatedAt = DateTime.Now };
            // Id 0 means the project is new; saving now gives it the Id its tasks need.
            if (project.Id == 0) { db.Projects.Add(project); await db.SaveChangesAsync(); }

            int added = 0;
            foreach (var issue in doc.RootElement.GetProperty("issues").EnumerateArray())
            {
                var remoteId = issue.GetProperty("key").GetString() ?? "";
                // Issues already imported into this project are skipped, so a re-import adds only
                // new keys.
                if (db.TaskItems.Any(t => t.Source == "Jira" && t.ProjectId == project.Id && t.RemoteId == remoteId))
                    continue;
                var fields = issue.GetProperty("fields");
                // An issue without a status is stored as "Open".
                db.TaskItems.Add(new TaskItem
                {
                    Title = fields.GetProperty("summary").GetString() ?? remoteId,
                    ProjectId = project.Id,
                    Source = "Jira",
                    RemoteId = remoteId,
                    ExternalUrl = $"{baseUrl}/browse/{remoteId}",
                    CreatedAt = DateTime.Now,
                    Status = fields.TryGetProperty("status", out var status) ? status.GetProperty("name").GetString() : "Open"
                });
                added++;
            }
            // One save for all the new tasks.
            await db.SaveChangesAsync();

            // added counts only new tasks, not the skipped ones.
            new ReminderToastWindow($"✅ {added} ticket aktarıldı — {key}").Show();
            ScheduleReloadData();
        }
        catch (Exception ex)
        {
            new ReminderToastWindow($"⚠ Hata: {ex.Message[..Math.Min(40, ex.Message.Length)]}").Show();
        }
    }
}
