namespace Peltetra.Auth;

/// <summary>
/// The signed-in session that <see cref="TokenSecureStore"/> keeps between runs.
/// </summary>
public class PersistedSession
{
    public string AccessToken { get; set; } = "";
    public string? RefreshToken { get; set; }
    public DateTimeOffset AccessTokenExpiresAtUtc { get; set; }
    public string? IdToken { get; set; }

    /// <summary>
    /// Maps a token endpoint answer to a session. A refresh answer may omit the refresh token, so
    /// the one already held is kept.
    /// </summary>
    internal static PersistedSession FromTokenResponse(OauthTokenResponse tokens, string? currentRefreshToken = null)
    {
        return new PersistedSession
        {
            AccessToken = tokens.access_token ?? "",
            RefreshToken = string.IsNullOrEmpty(tokens.refresh_token) ? currentRefreshToken : tokens.refresh_token,
            AccessTokenExpiresAtUtc = DateTimeOffset.UtcNow.AddSeconds(tokens.expires_in),
            IdToken = tokens.id_token,
        };
    }
}
