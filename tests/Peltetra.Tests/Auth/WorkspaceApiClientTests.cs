using Peltetra.Auth;
using Xunit;

namespace Peltetra.Tests.Auth;

public sealed class WorkspaceApiClientTests : StubServerTest
{
    private readonly WorkspaceApiClient _api = new();

    [Fact]
    public async Task EachCall_AgainstStandIn()
    {
        const string me = SignInSub;
        var org = await _api.CreateOrgAsync(Url, null, me, "Team A", "team");
        Assert.Equal(("Team A", "owner"), (org!.Name, org.Role));
        Assert.Equal(org.Id, Assert.Single(await _api.GetMyOrgsAsync(Url, null, me)).Id);

        Assert.True(await _api.InviteMemberAsync(Url, null, me, org.Id, "bob@example.test"));
        Assert.True(await _api.CreateDepartmentAsync(Url, null, me, org.Id, "Dev"));
        Assert.True(await _api.PushSnapshotAsync(Url, null, me, org.Id, new FocusSnapshotDto(50, 80, "Docs", "code")));
        var today = DateTime.Today;
        Assert.True(await _api.CreateSprintAsync(Url, null, me, org.Id, "S1", 10, today, today.AddDays(6)));

        var dashboard = await _api.GetDashboardAsync(Url, null, me, org.Id);
        Assert.Equal(50, dashboard!.Members.Single(m => m.UserSub == me).TodayFocusMinutes);
        Assert.Equal(2, dashboard.Members.Count);
        Assert.Equal("Dev", Assert.Single((await _api.GetReportsAsync(Url, null, me, org.Id))!.Departments).Name);
        var sprint = await _api.GetCurrentSprintAsync(Url, null, me, org.Id);
        Assert.Equal(("S1", 50), (sprint!.Name, sprint.ActualMinutes));
        var presence = await _api.GetPresenceAsync(Url, null, me, org.Id);
        Assert.True(presence!.Members.Single(m => m.UserSub == me).IsActive);
        var board = await _api.GetLeaderboardAsync(Url, null, me, org.Id);
        Assert.Equal((1, me, 50), (board!.Leaderboard[0].Rank, board.Leaderboard[0].UserSub, board.Leaderboard[0].TotalFocusMinutes));
    }

    [Fact]
    public async Task NonSuccessStatus_GivesEmptyNullOrFalse()
    {
        // No token and no test header: the stand-in answers 401.
        Assert.Empty(await _api.GetMyOrgsAsync(Url, null, null));
        Assert.Null(await _api.CreateOrgAsync(Url, null, null, "X", "team"));
        Assert.False(await _api.PushSnapshotAsync(Url, null, null, 1, new FocusSnapshotDto(1, 1, null, null)));
        // With a token the client sends no test header: a dead token is refused though a user is named.
        Assert.Empty(await _api.GetMyOrgsAsync(Url, "dead-token", SignInSub));
        // A success without a sprint also gives null.
        var org = await _api.CreateOrgAsync(Url, null, SignInSub, "Team B", "team");
        Assert.Null(await _api.GetCurrentSprintAsync(Url, null, SignInSub, org!.Id));
    }
}
