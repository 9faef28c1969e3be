/*
 * Runs the OAuth authorization code flow with PKCE against Cognito for a desktop app, keeping
 * configuration and the pending code verifier in static fields that all methods share. Calls go in
 * order: InitializeOauth sets the endpoints, StartLogin or GetLoginUrlAndStorePkce builds the
 * login URL and stores a fresh verifier, WaitForCodeFlow listens on the redirect URI for the
 * browser's callback, and ExchangeCodeForTokens posts the code and verifier to the token endpoint.
 * A parsed token reply is saved through Secrets.SaveSecrets before it is returned.
 */
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Peltetra.Auth;

// ─────────────────────────────────────────────────────────────
//  認証管理クラス（OAuth/OIDC Code + PKCE 対応）
// ─────────────────────────────────────────────────────────────

public static class PeltetraAuth
{
    // Cognito
    private static string? _cognitoDomain;
    private static string? _clientId;
    /// <summary>
    /// Used in four places: sent escaped in the login URL, parsed for host and port by the TCP
    /// listener, added unchanged as the HttpListener prefix, and repeated in the token request,
    /// where it must equal the value sent at login.
    /// </summary>
    private static string? _redirectUri;

    // OAuth/OIDC
    private static string? _authorizationEndpoint;
    private static string? _tokenEndpoint;
    private static string? _userinfoEndpoint;

    // PKCE code_verifier (Authorization Code Flow用)
    private static string? _pkceCodeVerifier;

    /// <summary>
    /// Only trailing slashes are stripped, from the domain and the endpoints; the client id and
    /// redirect URI are kept verbatim. A repeat call replaces every value but keeps any stored
    /// verifier.
    /// </summary>
    public static void InitializeOauth(
        string cognitoDomain,
        string authorizationEndpoint,
        string tokenEndpoint,
        string userinfoEndpoint,
        string clientId,
        string redirectUri
    )
    {
        _cognitoDomain = cognitoDomain.TrimEnd('/');

        _authorizationEndpoint = authorizationEndpoint.TrimEnd('/');
        _tokenEndpoint = tokenEndpoint.TrimEnd('/');
        _userinfoEndpoint = userinfoEndpoint.TrimEnd('/');

        _clientId = clientId;
        _redirectUri = redirectUri;
    }

    /// <summary>
    /// userinfoエンドポイントを返す
    /// </summary>
    public static string? GetUserInfoEndpoint()
    {
        // Null until InitializeOauth runs; CognitoSub sends its userinfo request to this value.
        return _userinfoEndpoint;
    }

    /// <summary>
    /// ブラウザでログインページを開く（PKCE対応）
    /// </summary>
    public static void StartLogin()
    {
        if (
            string.IsNullOrEmpty(_authorizationEndpoint)
            || string.IsNullOrEmpty(_clientId)
            || string.IsNullOrEmpty(_redirectUri)
        )
        {
            throw new InvalidOperationException(
                "Please call InitializeOauth() before StartLogin()."
            );
        }

        var url = GetLoginUrlAndStorePkce();
        Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
    }

    /// <summary>
    /// PKCE対応のログインURLを生成し、code_verifierを内部に保存
    /// </summary>
    public static string GetLoginUrlAndStorePkce()
    {
        if (
            string.IsNullOrEmpty(_authorizationEndpoint)
            || string.IsNullOrEmpty(_clientId)
            || string.IsNullOrEmpty(_redirectUri)
        )
        {
            throw new InvalidOperationException(
                "Please call InitializeOauth() before GetLoginUrlAndStorePkce()."
            );
        }

        // PKCE code_verifier / code_challenge を生成
        _pkceCodeVerifier = PkceHelper.GenerateCodeVerifier();
        // Each call overwrites the stored verifier, so only the code from the latest URL can be
        // exchanged. The verifier is 32 random bytes as unpadded base64url, which is 43
        // characters; the challenge is its SHA-256 hash, encoded the same way.
        var codeChallenge = PkceHelper.GenerateCodeChallenge(_pkceCodeVerifier);

        // Only the redirect URI is percent-escaped; the '+' signs in scope stand for spaces, so
        // the request asks for openid, email and profile.
        return $"{_authorizationEndpoint}"
            + $"?client_id={_clientId}"
            + $"&response_type=code"
            + $"&scope=openid+email+profile"
            + $"&redirect_uri={Uri.EscapeDataString(_redirectUri!)}"
            + $"&code_challenge={codeChallenge}"
            + $"&code_challenge_method=S256";
    }

    // ── TCP ────────────────────────────────────────────────

    /// <summary>
    /// localhostでリダイレクトを待ち受けて認可コードを取得（Authorization Code Flow）
    /// </summary>
    public static (string? code, string? error) WaitForCodeFlow(TimeSpan timeout)
    {
        if (OperatingSystem.IsWindows())
        {
            return WaitForCodeFlowTcp(timeout);
        }

        if (!OperatingSystem.IsLinux() && !OperatingSystem.IsMacOS())
        {
            throw new PlatformNotSupportedException(
                "Currently supported platforms are Windows, Linux, and macOS."
            );
        }

        return WaitForCodeFlowPrefix(timeout);
    }

    private static (string? code, string? error) WaitForCodeFlowTcp(TimeSpan timeout)
    {
        if (string.IsNullOrEmpty(_redirectUri))
            return (null, "redirect_uri is not set");

        // Example: a redirect URI on host localhost with port 8080 listens on loopback port 8080;
        // if no port is written, Uri.Port gives the scheme default, which is 80 for http.
        var uri = new Uri(_redirectUri);
        var host = uri.Host;
        var port = uri.Port;

        // A host name such as "localhost" is no address: the listener takes the loopback one.
        var listener = new System.Net.Sockets.TcpListener(
            System.Net.IPAddress.TryParse(host, out var address) ? address : System.Net.IPAddress.Loopback, port);

        try
        {
            Debug.WriteLine($"Listening for code on {host}:{port}...");
            listener.Start();

            var acceptTask = listener.AcceptTcpClientAsync();
            // Only the first connection within the timeout is served; the finally block stops the
            // listener on every path.
            if (acceptTask.Wait(timeout))
            {
                using var client = acceptTask.Result;

                using var stream = client.GetStream();
                var buffer = new byte[8192];
                var bytesRead = stream.Read(buffer, 0, buffer.Length);
                var request = Encoding.UTF8.GetString(buffer, 0, bytesRead);

                // リクエスト先頭行: "GET /?code=xxx&... HTTP/1.1"
                var requestLine = request.Split('\n')[0].Trim();

                // パスからクエリを抽出
                var pathSegment = requestLine.Split(' ')[1]; // "/?code=xxx"
                // Example: the request line 'GET /?code=abc&state=x HTTP/1.1' yields path
                // '/?code=abc&state=x', query 'code=abc&state=x' and code 'abc'. Only one read of
                // at most 8192 bytes is parsed.
                var queryIndex = pathSegment.IndexOf('?');
                if (queryIndex < 0)
                {
                    return (null, "No query parameters found.");
                }

                var query = pathSegment.Substring(queryIndex + 1);
                var queryParams = System.Web.HttpUtility.ParseQueryString(query);
                // A callback without a code parameter gives a null code and a null error;
                // ExchangeCodeForTokens then returns null.
                var code = queryParams["code"];

                // 「成功」を体裁よく表示
                var responseContent = File.ReadAllText("success.html");
                // success.html is read relative to the current working directory, and if that
                // fails the caught error is returned instead of the parsed code. Content-Length
                // counts UTF-8 bytes, not characters.
                var response =
                    $"HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=UTF-8\r\nContent-Length: {Encoding.UTF8.GetByteCount(responseContent)}\r\n\r\n{responseContent}";

                var responseBytes = Encoding.UTF8.GetBytes(response);

                stream.Write(responseBytes, 0, responseBytes.Length);
                stream.Flush();

                return (code, null);
            }
            else
            {
                return (null, "Timeout waiting for redirect.");
            }
        }
        catch (Exception ex)
        {
            return (null, ex.Message);
        }
        finally
        {
            listener.Stop();
        }
    }

    // ── HTTP Listener ────────────────────────────────────────────────

    /// <summary>
    /// localhostでリダイレクトを待ち受けて認可コードを取得（Authorization Code Flow）
    /// </summary>
    private static (string? code, string? error) WaitForCodeFlowPrefix(TimeSpan timeout)
    {
        if (string.IsNullOrEmpty(_redirectUri))
            return (null, "redirect_uri is not set");

        var listener = new HttpListener();
        // HttpListener only accepts prefixes ending in '/', so on this path the redirect URI needs
        // a trailing slash; InitializeOauth does not add one.
        listener.Prefixes.Add(_redirectUri);

        try
        {
            Debug.WriteLine($"Listening for code on {_redirectUri}...");
            listener.Start();

            var contextTask = listener.GetContextAsync();
            if (!contextTask.Wait(timeout))
                return (null, "Timeout waiting for redirect.");

            var context = contextTask.Result;
            var request = context.Request;

            // HttpListener has already URL-decoded the query; a missing code gives null with no
            // error, as on the Windows path.
            var code = request.QueryString["code"];

            var responseString = File.ReadAllText("success.html");
            var buffer = Encoding.UTF8.GetBytes(responseString);

            context.Response.ContentType = "text/html; charset=UTF-8";
            context.Response.ContentLength64 = buffer.Length;
            context.Response.OutputStream.Write(buffer, 0, buffer.Length);
            context.Response.OutputStream.Close();

            return (code, null);
        }
        catch (Exception ex)
        {
            return (null, ex.Message);
        }
        finally
        {
            listener.Stop();
        }
    }

    // ── Token exchange ────────────────────────────────────────────────

    /// <summary>
    /// 認可コードをトークンに交換（Authorization Code Flow + PKCE）
    /// </summary>
    public static OauthTokenResponse? ExchangeCodeForTokens(string? code)
    {
        // A null code returns before the configuration check and before the try, so no request is
        // made and the stored verifier is kept for another attempt.
        if (code == null)
            return null;

        if (string.IsNullOrEmpty(_tokenEndpoint) || string.IsNullOrEmpty(_clientId))
            throw new InvalidOperationException(
                "Please call InitializeOauth() before ExchangeCodeForTokens()."
            );

        try
        {
            using var client = new HttpClient();

            // The server hashes code_verifier and compares it with the challenge sent at login. If
            // no verifier is stored, the throw happens inside the try, so the finally still runs.
            var formData = new FormUrlEncodedContent(
                new[]
                {
                    new KeyValuePair<string, string>("grant_type", "authorization_code"),
                    new KeyValuePair<string, string>("client_id", _clientId!),
                    new KeyValuePair<string, string>("code", code),
                    new KeyValuePair<string, string>("redirect_uri", _redirectUri!),
                    new KeyValuePair<string, string>(
                        "code_verifier",
                        _pkceCodeVerifier ?? throw new InvalidOperationException("Unlikely")
                    )
                }
            );

            Debug.WriteLine($"Exchanging code for tokens...");
            // Blocks on .Result. Network failures leave this method as exceptions, because only a
            // finally surrounds the call, while HTTP error statuses become null in
            // ProcessTokenResponse.
            var response = client.PostAsync(_tokenEndpoint, formData).Result;
            Debug.WriteLine($"Response: {response.StatusCode}");

            return ProcessTokenResponse(response);
        }
        finally
        {
            // PKCE verifier は使い捨て — 成功・失敗・例外を問わずクリアする
            _pkceCodeVerifier = null;
        }
    }

    private static OauthTokenResponse? ProcessTokenResponse(HttpResponseMessage response)
    {
        // The body is read before the status check so that an error body can be logged.
        var jsonString = response.Content.ReadAsStringAsync().Result;

        Debug.WriteLine($"Response content length: {jsonString.Length}");

        if (!response.IsSuccessStatusCode)
        {
            Debug.WriteLine($"Token response error: {jsonString}");
            return null;
        }

        try
        {
            // Bad JSON or a null result returns null without saving. An exception thrown by
            // Secrets.SaveSecrets is caught the same way, so a valid reply that cannot be saved
            // also gives null.
            var body = JsonSerializer.Deserialize<OauthTokenResponse>(jsonString);
            if (body == null)
            {
                Debug.WriteLine($"Token response result: FAILURE");
                return null;
            }

            Secrets.SaveSecrets(body);

            Debug.WriteLine($"Token response result: SUCCESS");
            return body;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"Token response error: {ex.Message}");
            return null;
        }
    }

    // ── Checker ────────────────────────────────────────────────

    /// <summary>
    /// id_tokenからメールアドレスを抽出
    /// </summary>
    /// <param name="idToken"></param>
    /// <returns></returns>
    public static string? GetEmailFromIdToken(string? idToken)
    {
        // Reads the email claim from the second dot-separated segment, which is the JWT payload. A
        // null token, or one with fewer than two segments, gives null; bad Base64 or JSON in that
        // segment throws.
        if (string.IsNullOrEmpty(idToken))
            return null;

        var parts = idToken.Split('.');
        if (parts.Length < 2)
            return null;

        var payloadJson = Base64UrlDecode(parts[1]);

        using var doc = JsonDocument.Parse(payloadJson);
        return doc.RootElement.TryGetProperty("email", out var email) ? email.GetString() : null;
    }

    // ── LogOut ────────────────────────────────────────────────

    public static void LogOut()
    {
        var logoutUrl =
            $"https://{_cognitoDomain}/logout?client_id={_clientId}&logout_uri={_redirectUri}";

        OpenBrowser(logoutUrl);
    }

    internal static void OpenBrowser(string url)
    {
        // Windows lets the shell open the URL in its default handler; macOS and Linux run open and
        // xdg-open with the URL as the argument.
        if (OperatingSystem.IsWindows())
        {
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            return;
        }

        if (OperatingSystem.IsMacOS())
        {
            Process.Start("open", url);
            return;
        }

        if (OperatingSystem.IsLinux())
        {
            Process.Start("xdg-open", url);
            return;
        }

        throw new PlatformNotSupportedException("Unsupported OS for opening browser");
    }

    // ── Base64 ────────────────────────────────────────────────

    /// <summary>
    /// URL-safe Base64 → 標準文字列に変換してデコードし、JSON文字列を返す
    /// </summary>
    private static string Base64UrlDecode(string input)
    {
        // URL-safe → standard
        var s = input.Replace('-', '+').Replace('_', '/');

        // Unpadded input is padded back according to the remainder: 22 characters (remainder 2)
        // get '==' to reach 24, and 23 get '='. A remainder of 1 cannot come from whole bytes and
        // throws.
        switch (s.Length % 4)
        {
            case 0:
                break;
            case 2:
                s += "==";
                break;
            case 3:
                s += "=";
                break;
            default:
                throw new FormatException("Invalid Base64 URL string length.");
        }

        var bytes = Convert.FromBase64String(s);
        return System.Text.Encoding.UTF8.GetString(bytes);
    }
}
