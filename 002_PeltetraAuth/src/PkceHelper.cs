using System.Security.Cryptography;
using System.Text;

namespace Peltetra.Auth;

/// <summary>
/// PKCE (Proof Key for Code Exchange) 用のコードバリファイア/チャレンジ生成ヘルパ
/// Authorization Code Flow用（Implicit Flowでは未使用）
/// </summary>
public static class PkceHelper
{
    /// <summary>
    /// ランダムなcode_verifierを生成する（43文字以上、128文字以下のURL-safe文字列）
    /// </summary>
    public static string GenerateCodeVerifier()
    {
        // 32 random bytes encode to 43 base64url characters, the minimum verifier length.
        var bytes = new byte[32];
        using var rng = RandomNumberGenerator.Create();
        rng.GetBytes(bytes);
        return Base64UrlEncode(bytes);
    }

    /// <summary>
    /// code_verifierからcode_challenge（S256）を生成する
    /// </summary>
    public static string GenerateCodeChallenge(string verifier)
    {
        var bytes = Encoding.UTF8.GetBytes(verifier);
        var hash = SHA256.HashData(bytes);
        // The 32-byte SHA-256 hash also encodes to 43 characters.
        return Base64UrlEncode(hash);
    }

    private static string Base64UrlEncode(byte[] data)
    {
        // Swapping the two characters and dropping '=' padding makes the value usable in a URL
        // without escaping.
        return Convert.ToBase64String(data).Replace("+", "-").Replace("/", "_").TrimEnd('=');
    }
}
