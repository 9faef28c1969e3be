using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Peltetra.Desktop;
using Peltetra.Infrastructure.Data;
using Peltetra.Tests.Auth;
using Peltetra.Tests.Desktop.Data;
using Xunit;
using static Peltetra.Tests.Desktop.WindowDriver;

namespace Peltetra.Tests.Desktop.Shell;

/// <summary>
/// Integrations against the stand-in's GitHub and Jira (stubs/PeltetraStubServer, sample data).
/// </summary>
[Collection(DesktopDatabaseCollection.Name)]
public class IntegrationsTests : StubServerTest
{
    public IntegrationsTests() => ClearDatabase();

    private static void AddIntegration(MainWindow window, int type, string key, string baseUrl, string? email = null)
    {
        Get<ComboBox>(window, "IntegrationTypeCombo").SelectedIndex = type;
        Get<TextBox>(window, "IntegrationNameInput").Text = type == 0 ? "GitHub" : "Jira";
        Get<TextBox>(window, "IntegrationKeyInput").Text = key;
        Get<TextBox>(window, "IntegrationBaseUrlInput").Text = baseUrl;
        Get<TextBox>(window, "IntegrationEmailInput").Text = email;
        Click(window, "AddIntegrationButton");
    }

    [AvaloniaFact]
    public async Task GitHub_repositories_are_listed_and_their_issues_imported()
    {
        var window = Open("nav.integrations");
        AddIntegration(window, 0, "gh-stub-token", Url + "/github");
        await Until(() => Rows<object>(window, "GitHubReposList").Count == 2);
        Assert.Equal("GitHub", Assert.Single(Rows<MainWindow.IntegrationRow>(window, "IntegrationsList")).ServiceType);

        Invoke(window, "OpenGitHubIssues_Click", new Button { Tag = "demo-org/focus-timer" });
        await Until(() => { using var db = new AppDbContext(); return db.TaskItems.Count() == 2; });
        using var check = new AppDbContext();
        Assert.Equal("demo-org/focus-timer", check.Projects.Single().RemoteId);
    }

    [AvaloniaFact]
    public async Task A_wrong_GitHub_token_lists_nothing_and_delete_removes_the_integration()
    {
        var window = Open("nav.integrations");
        AddIntegration(window, 0, "wrong-token", Url + "/github");
        await Until(() => Rows<MainWindow.IntegrationRow>(window, "IntegrationsList").Count == 1);
        var row = Rows<MainWindow.IntegrationRow>(window, "IntegrationsList")[0];
        Assert.Empty(Rows<object>(window, "GitHubReposList"));

        Invoke(window, "DeleteIntegration_Click", new Button { Tag = row.Id });
        await Until(() => Rows<MainWindow.IntegrationRow>(window, "IntegrationsList").Count == 0);
    }

    [AvaloniaFact]
    public async Task Jira_projects_are_listed_and_their_tickets_imported()
    {
        var window = Open("nav.integrations");
        AddIntegration(window, 1, "jira-stub-token", Url + "/jira", "alice@example.test");
        await Until(() => Rows<object>(window, "JiraProjectsList").Count == 2);

        Invoke(window, "OnImportJiraIssues", new Button { Tag = "PEL" });
        await Until(() => { using var db = new AppDbContext(); return db.TaskItems.Count() == 2; });
        using var check = new AppDbContext();
        Assert.Equal(new[] { "In Progress", "To Do" }, check.TaskItems.Select(t => t.Status).OrderBy(s => s).ToArray());
    }
}
