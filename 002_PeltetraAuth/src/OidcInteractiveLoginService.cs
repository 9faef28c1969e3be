using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace Peltetra.Auth;

/// <summary>
/// Sign-in against an OIDC provider: authorization code + PKCE (S256) in the browser, the
/// redirect caught on the loopback redirect URI, then the token endpoint. Also refreshes tokens.
/// </summary>
public sealed class OidcInteractiveLoginService
{
    private static readonly TimeSpan LoginTimeout = TimeSpan.FromMinutes(5);
    private const string PageHtml = "<!DOCTYPE html><html><body><p>Signed in. You can close this window.</p></body></html>";

    private readonly Action<string> _openBrowser;

    /// <param name="openBrowser">Opens the authorize URL; the system browser when null.</param>
    public OidcInteractiveLoginService(Action<string>? openBrowser = null)
    {
        _openBrowser = openBrowser ?? PeltetraAuth.OpenBrowser;
    }

    /// <summary>
    /// Runs the browser sign-in and returns the new session. Throws when the redirect carries no
    /// code, the state does not match, the token exchange fails or nothing arrives in time.
    /// </summary>
    public async Task<PersistedSession> LoginAsync(AuthOptions options, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        var discovery = await DiscoverAsync(http, options.Authority!, ct);
        var authorizationEndpoint = discovery.GetProperty("authorization_endpoint").GetString();
        var tokenEndpoint = discovery.GetProperty("token_endpoint").GetString()!;

        var verifier = PkceHelper.GenerateCodeVerifier();
        // A second random value of the same form serves as state.
        var state = PkceHelper.GenerateCodeVerifier();
        var url = $"{authorizationEndpoint}"
            + $"?client_id={Uri.EscapeDataString(options.ClientId)}"
            + "&response_type=code"
            + "&scope=openid+email+profile"
            + $"&redirect_uri={Uri.EscapeDataString(options.RedirectUri)}"
            + $"&state={state}"
            + $"&code_challenge={PkceHelper.GenerateCodeChallenge(verifier)}"
            + "&code_challenge_method=S256";

        // The listener starts before the browser opens so the redirect cannot arrive first.
        var listener = new HttpListener();
        listener.Prefixes.Add(options.RedirectUri);
        listener.Start();
        string? code;
        try
        {
            var contextTask = listener.GetContextAsync();
            _openBrowser(url);
            var context = await contextTask.WaitAsync(LoginTimeout, ct);
            var query = context.Request.QueryString;
            code = query["code"];
            var returnedState = query["state"];
            var error = query["error"];

            var page = Encoding.UTF8.GetBytes(PageHtml);
            context.Response.ContentType = "text/html; charset=UTF-8";
            context.Response.ContentLength64 = page.Length;
            context.Response.OutputStream.Write(page, 0, page.Length);
            context.Response.OutputStream.Close();

            if (returnedState != state)
                throw new InvalidOperationException("Sign-in failed: the returned state does not match.");
            if (string.IsNullOrEmpty(code))
                throw new InvalidOperationException($"Sign-in failed: {error ?? "no authorization code"}.");
        }
        finally
        {
            listener.Close();
        }

        var form = new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code",
            ["client_id"] = options.ClientId,
            ["code"] = code,
            ["redirect_uri"] = options.RedirectUri,
            ["code_verifier"] = verifier,
        };
        return await RequestTokensAsync(http, tokenEndpoint, form, null, ct)
            ?? throw new InvalidOperationException("Sign-in failed: the token endpoint refused the code.");
    }

    /// <summary>
    /// Refresh-token grant. Returns the new session (keeping the old refresh token when none is
    /// returned), or null when the refresh fails. Without an Authority the Cognito domain's token
    /// endpoint is used, as the desktop flow signed in there.
    /// </summary>
    public async Task<PersistedSession?> RefreshAsync(AuthOptions options, string refreshToken, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        try
        {
            string? tokenEndpoint;
            if (!string.IsNullOrWhiteSpace(options.Authority))
                tokenEndpoint = (await DiscoverAsync(http, options.Authority, ct)).GetProperty("token_endpoint").GetString();
            else if (!string.IsNullOrWhiteSpace(options.CognitoDomain))
                tokenEndpoint = options.CognitoDomain.TrimEnd('/') + "/oauth2/token";
            else
                return null;

            var form = new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["client_id"] = options.ClientId,
                ["refresh_token"] = refreshToken,
            };
            return await RequestTokensAsync(http, tokenEndpoint!, form, refreshToken, ct);
        }
        catch (HttpRequestException)
        {
            return null;
        }
    }

    private static async Task<JsonElement> DiscoverAsync(HttpClient http, string authority, CancellationToken ct)
    {
        var url = authority.TrimEnd('/') + "/.well-known/openid-configuration";
        return await http.GetFromJsonAsync<JsonElement>(url, ct);
    }

    private static async Task<PersistedSession?> RequestTokensAsync(HttpClient http, string tokenEndpoint, Dictionary<string, string> form, string? currentRefreshToken, CancellationToken ct)
    {
        using var resp = await http.PostAsync(tokenEndpoint, new FormUrlEncodedContent(form), ct);
        if (!resp.IsSuccessStatusCode) return null;
        var tokens = await resp.Content.ReadFromJsonAsync<OauthTokenResponse>(ct);
        if (string.IsNullOrEmpty(tokens?.access_token)) return null;
        return PersistedSession.FromTokenResponse(tokens, currentRefreshToken);
    }
}
