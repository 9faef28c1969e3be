// Stand-in for the GitHub REST API under /github: the token's repositories and a repository's
// issues, for a GitHub integration whose BaseUrl points here. Needs "Authorization: Bearer <token>".
namespace Peltetra.Stubs;

internal static class GitHubRoutes
{
    public static void Map(WebApplication app, StubState s)
    {
        var gh = s.Data.GitHub;
        var g = app.MapGroup("/github");

        g.MapGet("/user/repos", (HttpRequest req) =>
        {
            if (!Authorized(req, gh)) return BadCredentials();
            var web = StubServer.Origin(req) + "/github/";
            return Results.Json(gh.Repositories.Select(r => new
            {
                full_name = r.FullName,
                name = r.FullName[(r.FullName.IndexOf('/') + 1)..],
                description = r.Description,
                open_issues_count = r.Issues.Count(i => i.State == "open"),
                html_url = web + r.FullName,
            }));
        });

        g.MapGet("/repos/{owner}/{repo}/issues", (string owner, string repo, string? state, int? per_page, HttpRequest req) =>
        {
            if (!Authorized(req, gh)) return BadCredentials();
            var r = gh.Repositories.FirstOrDefault(x => string.Equals(x.FullName, $"{owner}/{repo}", StringComparison.OrdinalIgnoreCase));
            if (r == null) return Results.Json(new { message = "Not Found" }, statusCode: 404);
            state = string.IsNullOrEmpty(state) ? "open" : state;
            var web = StubServer.Origin(req) + "/github/" + r.FullName + "/issues/";
            // per_page has no upper cap and page is ignored. GitHub caps per_page at 100 and pages
            // the rest.
            return Results.Json(r.Issues.Where(i => state == "all" || i.State == state).Take(per_page ?? 30)
                .Select(i => new { number = i.Number, title = i.Title, html_url = web + i.Number, state = i.State }));
        });
    }

    private static bool Authorized(HttpRequest req, GitHubData gh) =>
        req.Headers.Authorization.ToString() == "Bearer " + gh.Token;

    private static IResult BadCredentials() => Results.Json(new { message = "Bad credentials" }, statusCode: 401);
}
