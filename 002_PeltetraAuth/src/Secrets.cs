/*
 * Persists the OAuth token reply between runs as secret.json in a folder under the user's local
 * application data, encrypted with Windows DPAPI for the current user and stored as Base64 text.
 * SaveSecrets serializes and encrypts; IsSecretExists decides whether a usable refresh token is on
 * disk; LoadSecrets checks first and then reads and decrypts the file again. GetEmailFromIdToken
 * reads the email claim with a more lenient Base64url decoder than the one in PeltetraAuth.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Web;

namespace Peltetra.Auth;

public static class Secrets
{
    /// <summary>
    /// Under the user's local application data folder, so the secrets are found whatever the
    /// working directory.
    /// </summary>
    private static readonly string s_baseDircetory = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        "Peltetra.Desktop.Cynenia");

    /// <summary>
    /// セキュアにトークンを保存する
    /// </summary>
    /// <param name="tokenResponse"></param>
    public static void SaveSecrets(OauthTokenResponse? tokenResponse)
    {
        // A null reply is ignored, so an earlier secret.json stays in place; otherwise the whole
        // file is overwritten.
        if (tokenResponse == null)
            return;

        var plainText = JsonSerializer.Serialize(tokenResponse);
        var encryptedJson = Encrypt(plainText);

        var secretDir = s_baseDircetory;
        var writePath = Path.Combine(secretDir, "secret.json");

        if (!Directory.Exists(secretDir))
        {
            Directory.CreateDirectory(secretDir);
        }

        File.WriteAllText(writePath, encryptedJson);
    }

    /// <summary>
    /// id_tokenからメールアドレスを抽出
    /// </summary>
    /// <param name="idToken"></param>
    /// <returns></returns>
    public static string? GetEmailFromIdToken(string? idToken)
    {
        if (string.IsNullOrEmpty(idToken))
            return null;

        var parts = idToken.Split('.');
        if (parts.Length < 2)
            return null;

        var payload = parts[1];
        var json = Base64UrlDecode(payload);

        using var doc = JsonDocument.Parse(json);

        return doc.RootElement.TryGetProperty("email", out var email) ? email.GetString() : null;
    }

    /// <summary>
    /// 有効なシークレットが存在するときはtrue, そうでなければfalse
    /// </summary>
    /// <returns></returns>
    public static bool IsSecretExists()
    {
        var secretDir = s_baseDircetory;
        var path = Path.Combine(secretDir, "secret.json");
        try
        {
            // Both custom exceptions only route control to the catch, so a missing file, failed
            // decryption, bad JSON or an empty refresh_token all give false.
            if (!File.Exists(path))
            {
                throw new SecretsFileDoesntExistException();
            }
            var encText = File.ReadAllText(path);
            var raw = Decrypt(encText);
            var dict = JsonSerializer.Deserialize<OauthTokenResponse>(raw);
            if (dict == null || string.IsNullOrEmpty(dict.refresh_token))
            {
                throw new RefreshTokenIsEmptyException();
            }
        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// JSONデコードするだけ
    /// </summary>
    /// <returns></returns>
    public static OauthTokenResponse? LoadSecrets()
    {
        // The file is read and decrypted twice, once inside IsSecretExists and once here; null
        // means no usable refresh token was found.
        if (!IsSecretExists())
            return null;
        var secretDir = s_baseDircetory;
        var path = Path.Combine(secretDir, "secret.json");
        var encText = File.ReadAllText(path);
        var raw = Decrypt(encText);
        var dict = JsonSerializer.Deserialize<OauthTokenResponse>(raw);
        return dict;
    }

    /// <summary>
    /// Base64URLデコード（最大限安定化させた版）
    /// </summary>
    /// <param name="base64Url"></param>
    /// <returns></returns>
    /// <exception cref="FormatException"></exception>
    private static string Base64UrlDecode(string base64Url)
    {
        // クエリ文字列解釈で起きがちな "+"->" " と URL エンコードのケアを先に戻す
        // ParseQueryString は + をスペースに変換するので戻してやる
        var base64 = base64Url.Replace(' ', '+');

        // % エンコードだけ残っている場合に備えて最終デコード（二重デコードによる破損を防ぐ為一度のみ）
        base64 = Uri.UnescapeDataString(base64);

        // Order matters: spaces and percent escapes are undone first, for example '%2F' back to
        // '/', and only then are base64url's '-' and '_' mapped to '+' and '/'.
        base64 = base64.Replace('-', '+').Replace('_', '/');

        // Padding is restored from the length remainder; a remainder of 1 throws, with the
        // original input in the message.
        switch (base64.Length % 4)
        {
            case 0:
                break;
            case 2:
                base64 += "==";
                break;
            case 3:
                base64 += "=";
                break;
            default:
                throw new FormatException($"Invalid Base64URL length: {base64Url}");
        }

        var data = Convert.FromBase64String(base64);
        return Encoding.UTF8.GetString(data);
    }

    /// <summary>
    /// 暗号化処理
    /// </summary>
    /// <param name="plainText"></param>
    /// <returns></returns>
    private static string Encrypt(string plainText)
    {
        var data = Encoding.UTF8.GetBytes(plainText);
        // No extra entropy is passed, and the CurrentUser scope ties decryption to the same
        // Windows user account.
        var enc = ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);

        return Convert.ToBase64String(enc);
    }

    /// <summary>
    /// 複合化処理
    /// </summary>
    /// <param name="encText"></param>
    /// <returns></returns>
    private static string Decrypt(string encText)
    {
        // Throws when the text is not Base64 or the data cannot be unprotected for this user;
        // IsSecretExists turns either failure into false.
        var data = Convert.FromBase64String(encText);
        var raw = ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);

        return Encoding.UTF8.GetString(raw);
    }
}
