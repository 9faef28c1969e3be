using System.Net.Http.Json;
using Microsoft.AspNetCore.Builder;
using Peltetra.Auth;
using Peltetra.Stubs;
using Xunit;

namespace Peltetra.Tests.Auth;

/// <summary>
/// Starts a fresh stand-in server (stubs/PeltetraStubServer, sample data) on a free loopback port
/// for each test, so what one test buys or posts does not leak into another.
/// </summary>
public abstract class StubServerTest : IAsyncLifetime
{
    protected const string SignInSub = "sub-alice";
    protected const string SignInEmail = "alice@example.test";
    protected static readonly HttpClient Http = new();

    private WebApplication? _app;

    protected string Url { get; } = $"http://127.0.0.1:{PeltetraAuthTests.FreePort()}";

    public virtual async Task InitializeAsync()
    {
        _app = StubServer.Build("sample-data.json", Url);
        await _app.StartAsync();
    }

    public virtual async Task DisposeAsync() => await _app!.DisposeAsync();

    /// <summary>Stands in for the browser: follows the authorize URL to the loopback redirect.</summary>
    protected static void FollowInBackground(string url) => _ = Http.GetAsync(url);

    /// <summary>The test-only purchase: a paid plan with the e-mail reports.</summary>
    protected async Task Grant(string sub) =>
        (await Http.PostAsJsonAsync($"{Url}/test/users/{sub}/plan", new { plan = "pro", entitlements = new[] { "email_reports" } })).EnsureSuccessStatusCode();

    protected static string LoopbackRedirect() => $"http://127.0.0.1:{PeltetraAuthTests.FreePort()}/callback/";

    protected AuthOptions OidcOptions() => new()
    {
        ApiBaseUrl = Url,
        Authority = Url + "/auth",
        ClientId = "peltetra-desktop",
        RedirectUri = LoopbackRedirect(),
    };
}
