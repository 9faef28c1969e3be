using Peltetra.Auth;
using Xunit;

namespace Peltetra.Tests.Auth;

public sealed class SessionServiceTests : StubServerTest
{
    private readonly string _folder = "PeltetraTest-" + Guid.NewGuid().ToString("N");

    public override async Task DisposeAsync()
    {
        await base.DisposeAsync();
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _folder);
        if (Directory.Exists(root))
            Directory.Delete(root, true);
    }

    private TokenSecureStore Store() => new(_folder);

    private SessionService Service(AuthOptions? options = null) =>
        new(options ?? OidcOptions(), Store(), new OidcInteractiveLoginService(FollowInBackground));

    [Fact]
    public async Task SignInInteractive_Oidc_SavesSession_AndReadsUnpaidProfile()
    {
        var session = Service();
        var changed = 0;
        session.SessionChanged += (_, _) => changed++;

        await session.SignInInteractiveAsync();

        Assert.Equal((SignInSub, SignInEmail, "Alice Demo"), (session.UserId, session.Email, session.Name));
        Assert.Equal("free", session.Plan);
        Assert.Empty(session.Entitlements);
        Assert.True(changed > 0);
        Assert.Equal(await session.GetAccessTokenAsync(), (await Store().LoadAsync())!.AccessToken);
    }

    [Fact]
    public async Task OidcLogin_RejectsRedirectWithForeignState()
    {
        var options = OidcOptions();
        var login = new OidcInteractiveLoginService(url => _ = Http.GetAsync(options.RedirectUri + "?code=x&state=forged"));

        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => login.LoginAsync(options, default));
        Assert.Contains("state", ex.Message);
    }

    [Fact]
    public async Task Entitlements_ComeFromMe_OnlyAfterPurchase()
    {
        var session = Service();
        await session.SignInInteractiveAsync();
        Assert.False(session.HasEntitlement("email_reports"));

        await Grant(SignInSub);
        await session.RefreshEntitlementsAsync();

        Assert.Equal("pro", session.Plan);
        Assert.True(session.HasEntitlement("email_reports"));
        Assert.False(session.HasEntitlement("EMAIL_REPORTS"));
    }

    [Fact]
    public async Task RestoreAtStart_UsesSavedSession()
    {
        var first = Service();
        await first.SignInInteractiveAsync();

        var restarted = Service();
        await restarted.RestoreAndRefreshAsync();

        Assert.Equal(SignInEmail, restarted.Email);
        Assert.Equal(await first.GetAccessTokenAsync(), await restarted.GetAccessTokenAsync());
    }

    [Fact]
    public async Task ExpiringToken_IsRefreshedSilently_AndSaved()
    {
        await Service().SignInInteractiveAsync();
        var saved = (await Store().LoadAsync())!;
        saved.AccessTokenExpiresAtUtc = DateTimeOffset.UtcNow.AddSeconds(10);
        await Store().SaveAsync(saved);

        var session = Service();
        await session.RestoreAndRefreshAsync();
        var token = await session.GetAccessTokenAsync();

        Assert.NotEqual(saved.AccessToken, token);
        var stored = (await Store().LoadAsync())!;
        Assert.Equal((token, saved.RefreshToken), (stored.AccessToken, stored.RefreshToken));
        Assert.True(stored.AccessTokenExpiresAtUtc > DateTimeOffset.UtcNow.AddMinutes(30));
        Assert.Equal(SignInEmail, session.Email);
    }

    [Fact]
    public async Task FailedRefresh_KeepsExpiredSession_AndRefusedMeThrows()
    {
        await Store().SaveAsync(new PersistedSession { AccessToken = "stale", RefreshToken = "unknown", AccessTokenExpiresAtUtc = DateTimeOffset.UtcNow.AddMinutes(-1) });
        var session = Service();

        await Assert.ThrowsAsync<InvalidOperationException>(() => session.RestoreAndRefreshAsync());

        Assert.Equal("stale", await session.GetAccessTokenAsync());
        Assert.Equal("stale", (await Store().LoadAsync())!.AccessToken);
    }

    [Fact]
    public async Task DevTestHeader_NamesCallerWithoutSession_ButSignedInTokenWins()
    {
        var options = OidcOptions();
        options.DevTestSub = "sub-bob";
        var session = Service(options);

        await session.RefreshEntitlementsAsync();
        Assert.Null(session.UserId);

        options.UseDevTestHeader = true;
        await session.RefreshEntitlementsAsync();
        Assert.Equal(("sub-bob", "free"), (session.UserId, session.Plan));

        await session.SignInInteractiveAsync();
        Assert.Equal(SignInSub, session.UserId);
    }

    [Fact]
    public async Task SignOut_ForgetsSessionAndProfile()
    {
        var session = Service();
        await session.SignInInteractiveAsync();

        await session.SignOutAsync();

        Assert.Equal((null, null, "free"), (session.UserId, session.Email, session.Plan));
        Assert.Null(await session.GetAccessTokenAsync());
        Assert.Null(await Store().LoadAsync());
    }
}
