namespace Peltetra.Auth;

/// <summary>
/// Sign-in through the Cognito hosted UI with <see cref="PeltetraAuth"/> (used when no OIDC
/// Authority is set).
/// </summary>
public sealed class DesktopInteractiveLoginService
{
    private static readonly TimeSpan LoginTimeout = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Opens the login page, waits for the redirect and exchanges the code (the exchange also stores
    /// the tokens through <see cref="Secrets"/>).
    /// </summary>
    public Task<PersistedSession> LoginAsync(AuthOptions options, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(options.CognitoDomain))
            throw new InvalidOperationException("Sign-in failed: CognitoDomain is not set.");
        var domain = options.CognitoDomain.TrimEnd('/');

        // PeltetraAuth blocks while it waits for the redirect, so it runs off the caller's thread.
        return Task.Run(() =>
        {
            PeltetraAuth.InitializeOauth(
                domain,
                $"{domain}/oauth2/authorize",
                $"{domain}/oauth2/token",
                $"{domain}/oauth2/userInfo",
                options.ClientId,
                options.RedirectUri);
            PeltetraAuth.StartLogin();

            var (code, error) = PeltetraAuth.WaitForCodeFlow(LoginTimeout);
            if (code == null)
                throw new InvalidOperationException($"Sign-in failed: {error ?? "no authorization code"}.");

            var tokens = PeltetraAuth.ExchangeCodeForTokens(code)
                ?? throw new InvalidOperationException("Sign-in failed: the token exchange returned nothing.");
            return PersistedSession.FromTokenResponse(tokens);
        }, ct);
    }
}
