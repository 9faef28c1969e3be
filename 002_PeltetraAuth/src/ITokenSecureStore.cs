namespace Peltetra.Auth;

/// <summary>
/// Persisted copy of the session between runs.
/// </summary>
public interface ITokenSecureStore
{
    /// <summary>Returns the saved session, or null when there is none or it cannot be read.</summary>
    Task<PersistedSession?> LoadAsync(CancellationToken cancellationToken = default);

    /// <summary>Replaces the saved session.</summary>
    Task SaveAsync(PersistedSession session, CancellationToken cancellationToken = default);

    /// <summary>Deletes the saved session.</summary>
    Task ClearAsync(CancellationToken cancellationToken = default);
}
