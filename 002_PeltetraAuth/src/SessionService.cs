/*
 * Keeps the signed-in user's tokens and profile in memory, loads and saves the tokens through a
 * token store, and fills user id, email, name, plan and entitlements from the account API's /me
 * call. Restore and sign-in both end in RefreshEntitlementsAsync. That method gets a token through
 * GetAccessTokenAsync, which refreshes it when it is near expiry, and then applies the API reply.
 * Sign-out and a missing token reset the profile to plan "free" with no entitlements, and most
 * changes raise SessionChanged for listeners.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Peltetra.Auth;

/// <summary>
/// Giris, oturum ve API /me verisi — UI hem <see cref="RestoreAndRefreshAsync"/> hem de ortak <see cref="SessionChanged"/> ögesine bakar.
/// </summary>
public sealed class SessionService : ISessionService
{
    private readonly ITokenSecureStore _store;
    private readonly OidcInteractiveLoginService _oidc;
    private readonly DesktopInteractiveLoginService _desktopLogin;
    private readonly AccountApiClient _api;
    /// <summary>
    /// Current tokens. Null means signed out, and GetAccessTokenAsync then returns null without
    /// touching the store.
    /// </summary>
    private PersistedSession _memory;
    private string _email;
    private string _name;
    private string _userId;
    private System.Collections.Generic.IReadOnlyList<string> _entitlements = System.Array.Empty<string>();
    private string _plan = "free";

    public event System.EventHandler SessionChanged;

    /// <summary>
    /// Any dependency left null is replaced by a default instance, so tests can inject fakes for
    /// some dependencies and keep the rest.
    /// </summary>
    public SessionService(AuthOptions options, ITokenSecureStore? store = null, OidcInteractiveLoginService? oidc = null, DesktopInteractiveLoginService? desktopLogin = null, AccountApiClient? api = null)
    {
        Options = options;
        _store = store ?? new TokenSecureStore();
        _oidc = oidc ?? new OidcInteractiveLoginService();
        _desktopLogin = desktopLogin ?? new DesktopInteractiveLoginService();
        _api = api ?? new AccountApiClient();
    }
    /// <inheritdoc />
    public AuthOptions Options { get; }

    /// <inheritdoc />
    public string? UserId => _userId;

    /// <inheritdoc />
    public string? Email => _email;

    /// <inheritdoc />
    public string? Name => _name;

    /// <inheritdoc />
    public string Plan => _plan;

    /// <inheritdoc />
    public IReadOnlyList<string> Entitlements => _entitlements;

    /// <inheritdoc />
    public bool HasEntitlement(string entitlementId)
    {
        // Uses an ordinal comparison, so ids must match exactly in case and characters.
        return _entitlements.Contains(entitlementId, System.StringComparer.Ordinal);
    }

    /// <inheritdoc />
    public async Task RestoreAndRefreshAsync(System.Threading.CancellationToken cancellationToken = default)
    {
        _memory = await _store.LoadAsync(cancellationToken).ConfigureAwait(false);
        // Refreshes here only when the token has already expired. A token due within 30 seconds is
        // refreshed later by GetAccessTokenAsync inside RefreshEntitlementsAsync. If the refresh
        // returns null, the loaded session is kept.
        if (_memory is { RefreshToken: { } rt } && _memory.AccessTokenExpiresAtUtc <= System.DateTimeOffset.UtcNow)
        {
            var tok = await _oidc.RefreshAsync(Options, rt, cancellationToken).ConfigureAwait(false);
            if (tok != null) { _memory = tok; await _store.SaveAsync(_memory, cancellationToken).ConfigureAwait(false); }
        }

        await RefreshEntitlementsAsync(cancellationToken).ConfigureAwait(false);
        // RefreshEntitlementsAsync may already have raised SessionChanged, so listeners can get
        // two events for one restore.
        RaiseChanged();
    }

    /// <inheritdoc />
    public async Task SignInInteractiveAsync(System.Threading.CancellationToken cancellationToken = default)
    {
        // A blank Authority selects the desktop login flow, and any other value uses OIDC.
        var session = string.IsNullOrWhiteSpace(Options.Authority)
            ? await _desktopLogin.LoginAsync(Options, cancellationToken).ConfigureAwait(false)
            : await _oidc.LoginAsync(Options, cancellationToken).ConfigureAwait(false);
        _memory = session;
        // The session is saved before the /me call. If that call throws, the user stays signed in
        // on disk but no event is raised.
        await _store.SaveAsync(session, cancellationToken).ConfigureAwait(false);
        await RefreshEntitlementsAsync(cancellationToken).ConfigureAwait(false);
        RaiseChanged();
    }

    /// <inheritdoc />
    public async Task SignOutAsync(System.Threading.CancellationToken cancellationToken = default)
    {
        _memory = null;
        _entitlements = System.Array.Empty<string>();
        _plan = "free";
        _email = null;
        _name = null;
        _userId = null;
        await _store.ClearAsync(cancellationToken).ConfigureAwait(false);
        RaiseChanged();
    }

    /// <inheritdoc />
    public async Task RefreshEntitlementsAsync(System.Threading.CancellationToken cancellationToken = default)
    {
        string? token = null;
        if (_memory is not null)
            token = await GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);

        // The dev branch is taken only when there is no access token. It sends DevTestSub instead
        // of a bearer token, and a null reply resets the profile through ApplyMe.
        if (Options.UseDevTestHeader && string.IsNullOrEmpty(token) && !string.IsNullOrWhiteSpace(Options.DevTestSub))
        {
            var dev = await _api.GetMeAsync(Options.ApiBaseUrl, null, Options.DevTestSub, cancellationToken).ConfigureAwait(false);
            ApplyMe(dev);
            RaiseChanged();
            return;
        }

        // With no token and no dev fallback, the profile is reset to free without raising
        // SessionChanged.
        if (string.IsNullOrEmpty(token))
        {
            _entitlements = System.Array.Empty<string>();
            _plan = "free";
            _email = null;
            _name = null;
            _userId = null;
            return;
        }

        // With a token, a null /me reply throws instead of resetting, so the previous profile
        // stays in place.
        var me = await _api.GetMeAsync(Options.ApiBaseUrl, token, null, cancellationToken).ConfigureAwait(false)
            ?? throw new System.InvalidOperationException("API oturumu dogrulayamadi. API deploy/env ayarlarini kontrol et.");
        ApplyMe(me);
        RaiseChanged();
    }

    /// <inheritdoc />
    public async Task<string?> GetAccessTokenAsync(System.Threading.CancellationToken cancellationToken = default)
    {
        if (_memory is null)
            return null;

        // Süre dolmak üzere: sessiz yenile
        if (_memory.AccessTokenExpiresAtUtc <= System.DateTimeOffset.UtcNow.AddSeconds(30) && !string.IsNullOrEmpty(_memory.RefreshToken))
        {
            // The refresh window is 30 seconds: a token expiring 20 seconds from now falls inside
            // it, provided a refresh token exists. A null refresh result keeps the old session, so
            // the possibly expired token is still returned.
            var t = await _oidc.RefreshAsync(Options, _memory.RefreshToken, cancellationToken).ConfigureAwait(false);
            if (t != null)
            {
                _memory = t;
                await _store.SaveAsync(_memory, cancellationToken).ConfigureAwait(false);
            }
        }

        return _memory.AccessToken;
    }

    /// <summary>
    /// A null reply gives the same profile reset as sign-out but leaves the tokens and store alone.
    /// Plan is taken as sent, and null entitlements become an empty list.
    /// </summary>
    private void ApplyMe(MeResponse? me)
    {
        if (me == null)
        {
            _entitlements = System.Array.Empty<string>();
            _plan = "free";
            _email = null;
            _name = null;
            _userId = null;
            return;
        }

        _userId = me.UserId;
        _email = me.Email;
        _name = me.Name;
        _plan = me.Plan;
        _entitlements = me.Entitlements ?? System.Array.Empty<string>();
    }

    /// <summary>
    /// Runs handlers synchronously. Earlier awaits use ConfigureAwait(false), so handlers may run
    /// off the UI thread and must marshal back themselves.
    /// </summary>
    private void RaiseChanged() => SessionChanged?.Invoke(this, System.EventArgs.Empty);
}
