// Stand-in for the Peltetra API: /me, organizations (members, invites, departments, focus
// snapshots, dashboard, presence, leaderboard, reports, sprints) and the weekly-report e-mail.
// Every answer is computed from what was posted; plan and entitlements stay unpaid ("free", none)
// unless a test sets them through POST /test/users/{sub}/plan.
namespace Peltetra.Stubs;

internal sealed record PlanBody(string? Plan, List<string>? Entitlements);
internal sealed record OrgBody(string? Name);
internal sealed record SnapshotBody(int FocusMinutes, int FocusScore, string? CurrentGoal, string? CurrentApp);
internal sealed record InviteBody(string? Email, string? Role);
internal sealed record DepartmentBody(string? Name);
internal sealed record SprintBody(string? Name, int GoalHours, DateTime StartDate, DateTime EndDate);
internal sealed record MailBody(string? Subject, string? Html);

internal static class ApiRoutes
{
    /// <summary>The desktop pushes every 5 minutes; a member seen within this window is active.</summary>
    private static readonly TimeSpan ActiveWindow = TimeSpan.FromMinutes(10);
    private static readonly string[] Medals = { "🥇", "🥈", "🥉" };

    public static void Map(WebApplication app, StubState s)
    {
        app.MapGet("/me", (HttpRequest req) => AsCaller(s, req, u =>
        {
            var p = s.PurchaseOf(u.Sub);
            return Results.Json(new { userId = u.Sub, email = u.Email, name = u.Name, plan = p.Plan, entitlements = p.Entitlements });
        }));

        // Test-only: stands in for a purchase.
        app.MapPost("/test/users/{sub}/plan", (string sub, PlanBody b) =>
        {
            lock (s.Gate)
            {
                if (s.User(sub) == null) return Results.NotFound();
                s.Purchases[sub] = (string.IsNullOrWhiteSpace(b.Plan) ? "free" : b.Plan, b.Entitlements ?? new List<string>());
                return Results.Json(new { plan = s.Purchases[sub].Plan, entitlements = s.Purchases[sub].Entitlements });
            }
        });

        app.MapGet("/organizations/mine", (HttpRequest req) => AsCaller(s, req, u =>
            Results.Json(s.Orgs.Where(o => o.Members.Any(m => m.Sub == u.Sub)).Select(o => Summary(o, u.Sub)).ToList())));

        app.MapPost("/organizations", (OrgBody b, HttpRequest req) => AsCaller(s, req, u =>
        {
            if (string.IsNullOrWhiteSpace(b.Name)) return Results.BadRequest();
            // The plan is the caller's purchase, not what the request names.
            var o = new Org { Id = s.NextId++, Name = b.Name.Trim(), Plan = s.PurchaseOf(u.Sub).Plan };
            o.Members.Add(new Member(u.Sub, "owner", null));
            s.Orgs.Add(o);
            return Results.Json(Summary(o, u.Sub));
        }));

        app.MapGet("/organizations/{id:int}/dashboard", (int id, HttpRequest req) => InOrg(s, req, id, (u, o) =>
            Results.Json(new
            {
                members = o.Members.Select(m =>
                {
                    var t = Today(o, m.Sub);
                    return new
                    {
                        userSub = m.Sub, email = s.User(m.Sub)!.Email, role = m.Role, departmentId = m.DepartmentId,
                        todayFocusMinutes = t?.FocusMinutes, todayFocusScore = t?.FocusScore,
                        currentGoal = t?.CurrentGoal, currentApp = t?.CurrentApp, lastUpdated = t?.At,
                    };
                }).ToList(),
            })));

        app.MapPost("/organizations/{id:int}/focus-snapshot", (int id, SnapshotBody b, HttpRequest req) => InOrg(s, req, id, (u, o) =>
        {
            if (b.FocusMinutes is < 0 or > 1440 || b.FocusScore is < 0 or > 100) return Results.BadRequest();
            var now = DateTime.UtcNow;
            var last = Latest(o, u.Sub);
            var since = last != null && now - last.At <= ActiveWindow ? last.ActiveSince : now;
            o.Snapshots[(u.Sub, DateTime.Today)] = new Snapshot(b.FocusMinutes, b.FocusScore, b.CurrentGoal, b.CurrentApp, now, since);
            return Results.Ok();
        }));

        app.MapPost("/organizations/{id:int}/invites", (int id, InviteBody b, HttpRequest req) => InOrg(s, req, id, (u, o) =>
        {
            var role = string.IsNullOrWhiteSpace(b.Role) ? "member" : b.Role;
            if (string.IsNullOrWhiteSpace(b.Email) || !b.Email.Contains('@') || role is not ("member" or "admin"))
                return Results.BadRequest();
            // A user the stand-in knows joins at once; anyone else stays a pending invite.
            var invited = s.Data.Users.FirstOrDefault(x => string.Equals(x.Email, b.Email, StringComparison.OrdinalIgnoreCase));
            if (invited != null)
            {
                if (!o.Members.Any(m => m.Sub == invited.Sub)) o.Members.Add(new Member(invited.Sub, role, null));
            }
            else
                o.Invites.Add(b.Email);
            return Results.Json(new { email = b.Email, role, joined = invited != null });
        }));

        app.MapPost("/organizations/{id:int}/departments", (int id, DepartmentBody b, HttpRequest req) => InOrg(s, req, id, (u, o) =>
        {
            if (string.IsNullOrWhiteSpace(b.Name)) return Results.BadRequest();
            var d = (Id: s.NextId++, Name: b.Name.Trim());
            o.Departments.Add(d);
            return Results.Json(new { id = d.Id, name = d.Name });
        }));

        app.MapGet("/organizations/{id:int}/reports", (int id, HttpRequest req) => InOrg(s, req, id, (u, o) =>
        {
            var from = DateTime.Today.AddDays(-6);
            return Results.Json(new
            {
                departments = o.Departments.Select(d =>
                {
                    var subs = o.Members.Where(m => m.DepartmentId == d.Id).Select(m => m.Sub).ToList();
                    var snaps = subs.SelectMany(x => Days(o, x, from, DateTime.Today)).ToList();
                    return new
                    {
                        id = d.Id, name = d.Name, memberCount = subs.Count,
                        avgFocusScore7d = Avg(snaps), totalFocusMinutes7d = snaps.Sum(x => x.FocusMinutes),
                    };
                }).ToList(),
            });
        }));

        app.MapPost("/organizations/{id:int}/sprints", (int id, SprintBody b, HttpRequest req) => InOrg(s, req, id, (u, o) =>
        {
            if (string.IsNullOrWhiteSpace(b.Name) || b.GoalHours <= 0 || b.StartDate == default || b.EndDate.Date < b.StartDate.Date)
                return Results.BadRequest();
            var sp = new Sprint(s.NextId++, b.Name.Trim(), b.GoalHours, b.StartDate, b.EndDate);
            o.Sprints.Add(sp);
            return Results.Json(new { id = sp.Id });
        }));

        app.MapGet("/organizations/{id:int}/sprints/current", (int id, HttpRequest req) => InOrg(s, req, id, (u, o) =>
        {
            var today = DateTime.Today;
            var sp = o.Sprints.LastOrDefault(x => x.StartDate.Date <= today && today <= x.EndDate.Date);
            return Results.Json(new { sprint = sp == null ? null : SprintStatus(s, o, sp) });
        }));

        app.MapGet("/organizations/{id:int}/presence", (int id, HttpRequest req) => InOrg(s, req, id, (u, o) =>
        {
            var now = DateTime.UtcNow;
            return Results.Json(new
            {
                members = o.Members.Select(m =>
                {
                    var last = Latest(o, m.Sub);
                    var t = Today(o, m.Sub);
                    var active = last != null && now - last.At <= ActiveWindow;
                    return new
                    {
                        userSub = m.Sub, email = s.User(m.Sub)!.Email, role = m.Role, isActive = active,
                        currentGoal = active ? last!.CurrentGoal : null, currentApp = active ? last!.CurrentApp : null,
                        todayFocusMinutes = t?.FocusMinutes, todayFocusScore = t?.FocusScore,
                        activeSinceMinutes = active ? (int?)(now - last!.ActiveSince).TotalMinutes : null,
                        lastSeen = last?.At,
                    };
                }).ToList(),
            });
        }));

        app.MapGet("/organizations/{id:int}/leaderboard", (int id, string? period, HttpRequest req) => InOrg(s, req, id, (u, o) =>
        {
            period = string.IsNullOrEmpty(period) ? "week" : period;
            var days = period switch { "week" => 7, "month" => 30, _ => 0 };
            if (days == 0) return Results.BadRequest();
            var from = DateTime.Today.AddDays(1 - days);
            var rows = o.Members
                .Select(m => (Member: m, Email: s.User(m.Sub)!.Email, Snaps: Days(o, m.Sub, from, DateTime.Today).ToList()))
                .Select(r => (r.Member, r.Email, r.Snaps, Total: r.Snaps.Sum(x => x.FocusMinutes)))
                .OrderByDescending(r => r.Total).ThenBy(r => r.Email, StringComparer.OrdinalIgnoreCase)
                .Select((r, i) => new
                {
                    rank = i + 1, userSub = r.Member.Sub, email = r.Email, role = r.Member.Role,
                    totalFocusMinutes = r.Total, avgFocusScore = Avg(r.Snaps),
                    activeDays = r.Snaps.Count(x => x.FocusMinutes > 0),
                    medal = i < Medals.Length && r.Total > 0 ? Medals[i] : "",
                }).ToList();
            return Results.Json(new { leaderboard = rows, period, from });
        }));

        // The weekly report is kept here and sent nowhere.
        app.MapPost("/reports/weekly-email", (MailBody b, HttpRequest req) => AsCaller(s, req, u =>
        {
            if (string.IsNullOrWhiteSpace(b.Subject) || string.IsNullOrWhiteSpace(b.Html)) return Results.BadRequest();
            var mail = new KeptMail(Guid.NewGuid().ToString("N"), u.Sub, u.Email, b.Subject, b.Html, DateTime.UtcNow);
            s.Mails.Add(mail);
            return Results.Json(new { id = mail.Id });
        }));

        app.MapGet("/reports/weekly-email", (HttpRequest req) => AsCaller(s, req, u =>
            Results.Json(s.Mails.Where(m => m.Sub == u.Sub)
                .Select(m => new { id = m.Id, to = m.To, subject = m.Subject, html = m.Html, sentAt = m.SentAt }).ToList())));
    }

    /// <summary>401 without a known caller.</summary>
    private static IResult AsCaller(StubState s, HttpRequest req, Func<UserData, IResult> f)
    {
        lock (s.Gate)
        {
            var u = s.Caller(req);
            return u == null ? Results.Unauthorized() : f(u);
        }
    }

    /// <summary>401 without a known caller, 404 for an unknown organization, 403 for a non-member.</summary>
    private static IResult InOrg(StubState s, HttpRequest req, int id, Func<UserData, Org, IResult> f) => AsCaller(s, req, u =>
    {
        var o = s.Orgs.FirstOrDefault(x => x.Id == id);
        if (o == null) return Results.NotFound();
        return o.Members.Any(m => m.Sub == u.Sub) ? f(u, o) : Results.StatusCode(StatusCodes.Status403Forbidden);
    });

    private static object Summary(Org o, string sub) => new
    {
        id = o.Id, name = o.Name, plan = o.Plan, role = o.Members.First(m => m.Sub == sub).Role,
        memberCount = o.Members.Count, maxSeats = 0, pendingInviteCount = o.Invites.Count,
    };

    private static object SprintStatus(StubState s, Org o, Sprint sp)
    {
        var today = DateTime.Today;
        var start = sp.StartDate.Date;
        var end = sp.EndDate.Date;
        var contribution = o.Members
            .Select(m => new { userSub = m.Sub, email = s.User(m.Sub)?.Email, focusMinutes = Days(o, m.Sub, start, end).Sum(x => x.FocusMinutes) })
            .OrderByDescending(c => c.focusMinutes).ToList();
        var actual = contribution.Sum(c => c.focusMinutes);
        var goalMinutes = sp.GoalHours * 60;
        var totalDays = (end - start).Days + 1;
        var elapsed = Math.Clamp((today - start).Days + 1, 1, totalDays);
        // Straight-line projection of the pace so far over the whole sprint.
        var projected = actual * totalDays / elapsed;
        return new
        {
            id = sp.Id, name = sp.Name, goalHours = sp.GoalHours, startDate = sp.StartDate, endDate = sp.EndDate,
            actualMinutes = actual, progressPct = actual * 100 / goalMinutes, daysLeft = Math.Max(0, (end - today).Days),
            projectedTotalMinutes = projected, projectedPct = projected * 100 / goalMinutes, onTrack = projected >= goalMinutes,
            memberContribution = contribution,
        };
    }

    private static Snapshot? Today(Org o, string sub) => o.Snapshots.GetValueOrDefault((sub, DateTime.Today));

    private static Snapshot? Latest(Org o, string sub) =>
        o.Snapshots.Where(k => k.Key.Sub == sub).Select(k => k.Value).MaxBy(v => v.At);

    private static IEnumerable<Snapshot> Days(Org o, string sub, DateTime from, DateTime to) =>
        o.Snapshots.Where(k => k.Key.Sub == sub && k.Key.Day >= from && k.Key.Day <= to).Select(k => k.Value);

    private static int Avg(List<Snapshot> snaps) => snaps.Count == 0 ? 0 : (int)Math.Round(snaps.Average(x => x.FocusScore));
}
