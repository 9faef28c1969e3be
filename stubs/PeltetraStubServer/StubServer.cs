// Stand-in for the servers the library and the desktop call: builds one app that serves the
// Peltetra API, the sign-in service (/auth), GitHub (/github) and Jira (/jira) from a data file.
using System.Security.Cryptography;
using System.Text.Json;

namespace Peltetra.Stubs;

public static class StubServer
{
    /// <summary>Builds the app bound to <paramref name="url"/> (127.0.0.1 only); not started.</summary>
    public static WebApplication Build(string dataFile, string url)
    {
        if (new Uri(url).Host != "127.0.0.1")
            throw new ArgumentException("The stand-in binds to 127.0.0.1 only.", nameof(url));

        var data = JsonSerializer.Deserialize<StubData>(File.ReadAllText(dataFile), new JsonSerializerOptions(JsonSerializerDefaults.Web))
            ?? throw new InvalidDataException($"No data in {dataFile}");
        var state = new StubState(data);

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();

        AuthRoutes.Map(app, state);
        ApiRoutes.Map(app, state);
        GitHubRoutes.Map(app, state);
        JiraRoutes.Map(app, state);
        return app;
    }

    internal static string Origin(HttpRequest req) => $"{req.Scheme}://{req.Host}{req.PathBase}";

    internal static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd('=');

    internal static string NewToken() => Base64Url(RandomNumberGenerator.GetBytes(32));
}

// The data file: who exists, who signs in, and what GitHub and Jira hold.
internal sealed record StubData(string SignInSub, List<UserData> Users, GitHubData GitHub, JiraData Jira);
internal sealed record UserData(string Sub, string Email, string Name);
internal sealed record GitHubData(string Token, List<RepoData> Repositories);
internal sealed record RepoData(string FullName, string? Description, List<GitHubIssueData> Issues);
internal sealed record GitHubIssueData(int Number, string Title, string State);
internal sealed record JiraData(string Email, string ApiToken, List<JiraProjectData> Projects);
internal sealed record JiraProjectData(string Id, string Key, string Name, List<JiraIssueData> Issues);
internal sealed record JiraIssueData(string Id, string Key, string Summary, string Status);

// What the servers keep in memory while running. Every access holds Gate.
internal sealed class StubState
{
    public readonly Lock Gate = new();
    public readonly StubData Data;
    public readonly Dictionary<string, (string Plan, List<string> Entitlements)> Purchases = new();
    public readonly Dictionary<string, AuthCode> Codes = new();
    public readonly Dictionary<string, (string Sub, DateTime ExpiresAt)> AccessTokens = new();
    public readonly Dictionary<string, (string Sub, string ClientId)> RefreshTokens = new();
    public readonly List<Org> Orgs = new();
    public readonly List<KeptMail> Mails = new();
    public int NextId = 1;

    public StubState(StubData data)
    {
        Data = data;
        if (User(data.SignInSub) == null)
            throw new InvalidDataException($"signInSub '{data.SignInSub}' is not among the users.");
    }

    public UserData? User(string? sub) => Data.Users.FirstOrDefault(u => u.Sub == sub);

    /// <summary>The user of a live bearer token issued by /auth.</summary>
    public UserData? BearerUser(HttpRequest req)
    {
        var auth = req.Headers.Authorization.ToString();
        if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
        return AccessTokens.TryGetValue(auth[7..].Trim(), out var t) && t.ExpiresAt > DateTime.UtcNow ? User(t.Sub) : null;
    }

    /// <summary>The bearer token's user, else the X-Peltetra-Test-Sub header's; a bearer token that is not live counts as none.</summary>
    public UserData? Caller(HttpRequest req)
    {
        if (req.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return BearerUser(req);
        return User(req.Headers["X-Peltetra-Test-Sub"].ToString());
    }

    /// <summary>Unpaid unless a test's own call set a plan.</summary>
    public (string Plan, List<string> Entitlements) PurchaseOf(string sub) =>
        Purchases.TryGetValue(sub, out var p) ? p : ("free", new List<string>());
}

internal sealed record AuthCode(string Sub, string ClientId, string RedirectUri, string Challenge, DateTime ExpiresAt);
internal sealed record KeptMail(string Id, string Sub, string To, string Subject, string Html, DateTime SentAt);
internal sealed record Member(string Sub, string Role, int? DepartmentId);
internal sealed record Sprint(int Id, string Name, int GoalHours, DateTime StartDate, DateTime EndDate);
internal sealed record Snapshot(int FocusMinutes, int FocusScore, string? CurrentGoal, string? CurrentApp, DateTime At, DateTime ActiveSince);

internal sealed class Org
{
    public int Id;
    public string Name = "";
    public string Plan = "";
    public readonly List<Member> Members = new();
    public readonly HashSet<string> Invites = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<(int Id, string Name)> Departments = new();
    public readonly List<Sprint> Sprints = new();
    /// <summary>One snapshot per user per local day; a later post that day replaces it.</summary>
    public readonly Dictionary<(string Sub, DateTime Day), Snapshot> Snapshots = new();
}
