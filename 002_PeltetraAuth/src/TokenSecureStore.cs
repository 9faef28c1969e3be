/*
 * Persists a single PersistedSession as compact JSON in one file under the user's local
 * application data folder. On Windows the bytes are encrypted with DPAPI for the current user.
 * Elsewhere they are written as plain UTF-8, and the file is limited to owner read/write.
 * LoadAsync reverses these steps, SaveAsync overwrites the whole file and ClearAsync deletes it.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Peltetra.Auth;

/// <summary>
/// Yerel depoda tokenları güvenli (Windows: CurrentUser DPAPI; diğer: dosya, <see cref="UnixFileMode"/> kısıtlı) saklama.
/// </summary>
public sealed class TokenSecureStore : ITokenSecureStore
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = false };

    private readonly string _filePath;

    public TokenSecureStore(string? appFolderName = null)
    {
        // The folder name defaults to "Peltetra" and the folder is created up front, so later
        // saves only have to create the file.
        var root = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create),
            appFolderName ?? "Peltetra");
        System.IO.Directory.CreateDirectory(root);
        _filePath = System.IO.Path.Combine(root, "session_store.dat");
    }

    /// <inheritdoc />
    public async Task ClearAsync(System.Threading.CancellationToken cancellationToken = default)
    {
        // Yield hands the caller its task before the synchronous file calls run.
        await Task.Yield();
        if (File.Exists(_filePath))
            File.Delete(_filePath);
    }

    /// <inheritdoc />
    public async Task<PersistedSession?> LoadAsync(System.Threading.CancellationToken cancellationToken = default)
    {
        await Task.Yield();
        if (!File.Exists(_filePath))
            return null;
        try
        {
            var ct = await File.ReadAllBytesAsync(_filePath, cancellationToken).ConfigureAwait(false);
            var json = OperatingSystem.IsWindows()
                ? Encoding.UTF8.GetString(ProtectedData.Unprotect(ct, null, DataProtectionScope.CurrentUser))
                : Encoding.UTF8.GetString(ct);
            return JsonSerializer.Deserialize<PersistedSession>(json, JsonOptions);
        }
        catch
        {
            // Any read, decrypt or JSON failure reads as no session. A corrupt file, or one
            // protected for another Windows user, therefore behaves like being signed out.
            return null;
        }
    }

    /// <inheritdoc />
    public async Task SaveAsync(PersistedSession session, System.Threading.CancellationToken cancellationToken = default)
    {
        var json = JsonSerializer.Serialize(session, JsonOptions);
        var b = Encoding.UTF8.GetBytes(json);
        var protectedB = OperatingSystem.IsWindows()
            ? ProtectedData.Protect(b, null, DataProtectionScope.CurrentUser)
            : b;
        if (!OperatingSystem.IsWindows())
        {
            // Yalnızca sahibi: rw — before the tokens are written: a new file is created with that
            // mode and an older one narrowed to it; a filesystem that refuses the mode fails the save.
            var mode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
            // OpenOrCreate does not truncate, and the stream is closed at once. The later
            // WriteAllBytesAsync replaces the whole content.
            new FileStream(_filePath, new FileStreamOptions { Mode = FileMode.OpenOrCreate, Access = FileAccess.Write, UnixCreateMode = mode }).Dispose();
            File.SetUnixFileMode(_filePath, mode);
        }
        await File.WriteAllBytesAsync(_filePath, protectedB, cancellationToken).ConfigureAwait(false);
    }
}
