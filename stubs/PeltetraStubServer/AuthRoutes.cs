// Stand-in for the sign-in service (the OIDC provider): discovery, authorize with PKCE, token
// (code and refresh grants), userinfo and logout. It approves the data file's signInSub at once.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Peltetra.Stubs;

internal static class AuthRoutes
{
    private const int ExpiresIn = 3600;

    public static void Map(WebApplication app, StubState s)
    {
        var g = app.MapGroup("/auth");

        g.MapGet("/.well-known/openid-configuration", (HttpRequest req) =>
        {
            var issuer = StubServer.Origin(req) + "/auth";
            // OpenID Connect Discovery also requires jwks_uri, subject_types_supported and
            // id_token_signing_alg_values_supported; this document leaves them out.
            return Results.Json(new
            {
                issuer,
                authorization_endpoint = issuer + "/oauth2/authorize",
                token_endpoint = issuer + "/oauth2/token",
                userinfo_endpoint = issuer + "/oauth2/userInfo",
                end_session_endpoint = issuer + "/logout",
                response_types_supported = new[] { "code" },
                code_challenge_methods_supported = new[] { "S256" },
            });
        });

        g.MapGet("/oauth2/authorize", (HttpRequest req) =>
        {
            var q = req.Query;
            string clientId = q["client_id"].ToString(), redirectUri = q["redirect_uri"].ToString(),
                challenge = q["code_challenge"].ToString(), state = q["state"].ToString();
            // Every failure here answers 400 with JSON. A real provider instead redirects back
            // with an error parameter once the client and redirect_uri are valid.
            if (clientId == "" || !Uri.IsWellFormedUriString(redirectUri, UriKind.Absolute)
                || challenge == "" || q["code_challenge_method"] != "S256")
                return Error("invalid_request");

            var code = StubServer.NewToken();
            lock (s.Gate)
                s.Codes[code] = new AuthCode(s.Data.SignInSub, clientId, redirectUri, challenge, DateTime.UtcNow.AddMinutes(5));
            var target = redirectUri + (redirectUri.Contains('?') ? "&" : "?") + "code=" + code
                + (state == "" ? "" : "&state=" + Uri.EscapeDataString(state));
            return Results.Redirect(target);
        });

        g.MapPost("/oauth2/token", async (HttpRequest req) =>
        {
            if (!req.HasFormContentType) return Error("invalid_request");
            var f = await req.ReadFormAsync();
            lock (s.Gate)
            {
                switch (f["grant_type"].ToString())
                {
                    case "authorization_code":
                        // A code is good for one attempt, right or wrong.
                        if (!s.Codes.Remove(f["code"].ToString(), out var c) || c.ExpiresAt < DateTime.UtcNow
                            || f["redirect_uri"] != c.RedirectUri
                            || (f.ContainsKey("client_id") && f["client_id"] != c.ClientId)
                            || f["code_verifier"].ToString() == ""
                            || Challenge(f["code_verifier"].ToString()) != c.Challenge)
                            return Error("invalid_grant");
                        return Issue(s, req, c.Sub, c.ClientId, null);
                    case "refresh_token":
                        var rt = f["refresh_token"].ToString();
                        if (!s.RefreshTokens.TryGetValue(rt, out var r)) return Error("invalid_grant");
                        return Issue(s, req, r.Sub, r.ClientId, rt);
                    default:
                        return Error("unsupported_grant_type");
                }
            }
        });

        g.MapMethods("/oauth2/userInfo", new[] { "GET", "POST" }, (HttpRequest req) =>
        {
            lock (s.Gate)
            {
                var u = s.BearerUser(req);
                return u == null ? Results.Unauthorized() : Results.Json(new { sub = u.Sub, email = u.Email, name = u.Name });
            }
        });

        g.MapGet("/logout", (HttpRequest req) =>
        {
            var back = req.Query["logout_uri"].ToString();
            return Uri.IsWellFormedUriString(back, UriKind.Absolute) ? Results.Redirect(back) : Results.Text("Signed out.");
        });
    }

    private static IResult Error(string error) => Results.Json(new { error }, statusCode: 400);

    private static string Challenge(string verifier) =>
        StubServer.Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));

    /// <summary>New access and id tokens; the refresh token is kept on a refresh grant.</summary>
    private static IResult Issue(StubState s, HttpRequest req, string sub, string clientId, string? refreshToken)
    {
        var user = s.User(sub)!;
        var now = DateTimeOffset.UtcNow;
        var access = StubServer.NewToken();
        s.AccessTokens[access] = (sub, now.UtcDateTime.AddSeconds(ExpiresIn));
        if (refreshToken == null)
        {
            refreshToken = StubServer.NewToken();
            s.RefreshTokens[refreshToken] = (sub, clientId);
        }

        // Shaped like a JWT but unsigned: readers here only decode the payload.
        var header = new { alg = "none", typ = "JWT" };
        var payload = new
        {
            iss = StubServer.Origin(req) + "/auth",
            sub,
            aud = clientId,
            email = user.Email,
            name = user.Name,
            iat = now.ToUnixTimeSeconds(),
            exp = now.ToUnixTimeSeconds() + ExpiresIn,
        };
        var idToken = Part(header) + "." + Part(payload) + ".unsigned";

        return Results.Json(new
        {
            access_token = access,
            id_token = idToken,
            refresh_token = refreshToken,
            token_type = "Bearer",
            expires_in = ExpiresIn,
        });
    }

    private static string Part(object value) => StubServer.Base64Url(JsonSerializer.SerializeToUtf8Bytes(value));
}
