// Stand-in for Windows DPAPI (System.Security.Cryptography.ProtectedData), which only Windows has.
// Peltetra.Auth references it off Windows. Data is encrypted for the current user with AES-GCM
// under a key kept in the user's profile (made on first use, owner-only); bytes it did not make,
// or that were changed, fail to unprotect with a CryptographicException, as with DPAPI.
namespace System.Security.Cryptography;

public enum DataProtectionScope
{
    CurrentUser,
}

public static class ProtectedData
{
    private const int NonceSize = 12;
    private const int TagSize = 16;

    /// <summary>nonce | tag | ciphertext; the entropy, when given, must be given again to unprotect.</summary>
    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        var result = new byte[NonceSize + TagSize + userData.Length];
        var nonce = result.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(UserKey(), TagSize);
        aes.Encrypt(nonce, userData, result.AsSpan(NonceSize + TagSize), result.AsSpan(NonceSize, TagSize), optionalEntropy);
        return result;
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        if (encryptedData.Length < NonceSize + TagSize)
            throw new CryptographicException("The data is invalid.");
        var plain = new byte[encryptedData.Length - NonceSize - TagSize];
        using var aes = new AesGcm(UserKey(), TagSize);
        aes.Decrypt(encryptedData.AsSpan(0, NonceSize), encryptedData.AsSpan(NonceSize + TagSize),
            encryptedData.AsSpan(NonceSize, TagSize), plain, optionalEntropy);
        return plain;
    }

    /// <summary>The current user's key, made with mode 0600 the first time it is needed.</summary>
    private static byte[] UserKey()
    {
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ProtectedData");
        var path = Path.Combine(Directory.CreateDirectory(dir).FullName, "current-user.key");
        if (!File.Exists(path))
        {
            var key = RandomNumberGenerator.GetBytes(32);
            try
            {
                using var file = new FileStream(path, new FileStreamOptions
                {
                    Mode = FileMode.CreateNew,
                    Access = FileAccess.Write,
                    UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite,
                });
                file.Write(key);
                return key;
            }
            catch (IOException) when (File.Exists(path))
            {
                // Another process made it first: use that one.
            }
        }
        return File.ReadAllBytes(path);
    }
}
