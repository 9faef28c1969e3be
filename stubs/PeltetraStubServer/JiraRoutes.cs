// Stand-in for the Jira Cloud REST API v3 under /jira: project search and issue search by project
// key, for a Jira integration whose BaseUrl points here. Needs Basic auth "email:api-token".
using System.Text;
using System.Text.RegularExpressions;

namespace Peltetra.Stubs;

internal static class JiraRoutes
{
    public static void Map(WebApplication app, StubState s)
    {
        var jira = s.Data.Jira;
        var g = app.MapGroup("/jira/rest/api/3");

        g.MapGet("/project/search", (HttpRequest req) =>
            !Authorized(req, jira) ? Unauthorized()
                : Results.Json(new { values = jira.Projects.Select(p => new { id = p.Id, key = p.Key, name = p.Name }) }));

        g.MapGet("/search", (string? jql, HttpRequest req) =>
        {
            if (!Authorized(req, jira)) return Unauthorized();
            // Only "project = KEY" (key optionally quoted, optionally followed by ORDER BY).
            var m = Regex.Match(jql ?? "", @"^\s*project\s*=\s*""?([A-Za-z][A-Za-z0-9_]*)""?\s*(order\s+by\s.*)?$", RegexOptions.IgnoreCase);
            var p = m.Success ? jira.Projects.FirstOrDefault(x => string.Equals(x.Key, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) : null;
            if (p == null) return Results.Json(new { errorMessages = new[] { $"Unknown project or unsupported JQL: {jql}" } }, statusCode: 400);
            // Unlike Jira, the answer has no startAt, maxResults or total, and it holds every
            // issue of the project at once.
            return Results.Json(new
            {
                issues = p.Issues.Select(i => new { id = i.Id, key = i.Key, fields = new { summary = i.Summary, status = new { name = i.Status } } }),
            });
        });
    }

    private static bool Authorized(HttpRequest req, JiraData jira)
    {
        var auth = req.Headers.Authorization.ToString();
        if (!auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
        try
        {
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..].Trim()));
            var colon = pair.IndexOf(':');
            return colon > 0
                && string.Equals(pair[..colon], jira.Email, StringComparison.OrdinalIgnoreCase)
                && pair[(colon + 1)..] == jira.ApiToken;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    private static IResult Unauthorized() =>
        Results.Json(new { errorMessages = new[] { "Client must be authenticated to access this resource." } }, statusCode: 401);
}
