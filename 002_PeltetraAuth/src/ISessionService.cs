namespace Peltetra.Auth;

/// <summary>
/// Sign-in state, the tokens behind it and the profile, plan and entitlements from the API's /me.
/// </summary>
public interface ISessionService
{
    /// <summary>Raised after sign-in, sign-out, restore and a /me refresh.</summary>
    event EventHandler SessionChanged;

    /// <summary>The settings the service was created with.</summary>
    AuthOptions Options { get; }

    /// <summary>The user's id from /me, or null when signed out.</summary>
    string? UserId { get; }

    /// <summary>The user's e-mail from /me, or null when signed out.</summary>
    string? Email { get; }

    /// <summary>The user's display name from /me, or null when signed out.</summary>
    string? Name { get; }

    /// <summary>The plan from /me; "free" when signed out.</summary>
    string Plan { get; }

    /// <summary>The entitlements from /me; empty when signed out.</summary>
    IReadOnlyList<string> Entitlements { get; }

    /// <summary>True when <see cref="Entitlements"/> holds the id (ordinal comparison).</summary>
    bool HasEntitlement(string entitlementId);

    /// <summary>Loads the saved session, refreshes an expired token and then reads /me.</summary>
    Task RestoreAndRefreshAsync(CancellationToken cancellationToken = default);

    /// <summary>Signs in with the browser, saves the session and reads /me.</summary>
    Task SignInInteractiveAsync(CancellationToken cancellationToken = default);

    /// <summary>Forgets the session in memory and on disk.</summary>
    Task SignOutAsync(CancellationToken cancellationToken = default);

    /// <summary>Reads the profile, plan and entitlements from /me.</summary>
    Task RefreshEntitlementsAsync(CancellationToken cancellationToken = default);

    /// <summary>The access token, refreshed silently when it is about to expire; null when signed out.</summary>
    Task<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default);
}
