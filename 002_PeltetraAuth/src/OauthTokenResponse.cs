namespace Peltetra.Auth;

/// <summary>
/// The token endpoint's JSON as sent. The property names are the wire names, so the default
/// serializer options read and write them unchanged.
/// </summary>
public class OauthTokenResponse
{
    public string? access_token { get; set; }
    public string? id_token { get; set; }
    public string? refresh_token { get; set; }
    public string? token_type { get; set; }

    /// <summary>Lifetime of the access token in seconds.</summary>
    public int expires_in { get; set; }
}
