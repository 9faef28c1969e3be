namespace Peltetra.Auth;

/// <summary>
/// Sign-in and API settings (the desktop reads them from appsettings.json).
/// </summary>
public class AuthOptions
{
    /// <summary>Peltetra API base URL, without a trailing slash.</summary>
    public string ApiBaseUrl { get; set; } = "";

    /// <summary>OIDC issuer. When empty, sign-in uses the desktop flow of <see cref="PeltetraAuth"/>.</summary>
    public string? Authority { get; set; }

    /// <summary>Send <see cref="DevTestSub"/> in the X-Peltetra-Test-Sub header when there is no token.</summary>
    public bool UseDevTestHeader { get; set; }

    public string? DevTestSub { get; set; }

    public string ClientId { get; set; } = "";

    /// <summary>Loopback redirect URI the sign-in listens on; it must end with a slash.</summary>
    public string RedirectUri { get; set; } = "";

    /// <summary>Base URL of the Cognito domain for the desktop flow (its /oauth2/* endpoints).</summary>
    public string? CognitoDomain { get; set; }
}
