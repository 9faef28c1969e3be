// Calls the Peltetra.Auth members the desktop does not, against the stand-in server
// (stubs/PeltetraStubServer), and prints what each returned. Argument: the API base URL
// (default http://127.0.0.1:5080). Run it in its output folder: WaitForCodeFlow reads success.html
// from the working directory.
using System.Text.Encodings.Web;
using System.Text.Json;
using Peltetra.Auth;

var baseUrl = (args.Length > 0 ? args[0] : "http://127.0.0.1:5080").TrimEnd('/');
var auth = baseUrl + "/auth";
const string ClientId = "peltetra-example";
const string RedirectUri = "http://127.0.0.1:53683/callback/";
var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
using var browser = new HttpClient();

// Sign-in through PeltetraAuth, with this program as the browser while WaitForCodeFlow listens.
PeltetraAuth.InitializeOauth(auth, auth + "/oauth2/authorize", auth + "/oauth2/token", auth + "/oauth2/userInfo", ClientId, RedirectUri);
var loginUrl = PeltetraAuth.GetLoginUrlAndStorePkce();
Show("GetLoginUrlAndStorePkce", loginUrl);
var waiting = Task.Run(() => PeltetraAuth.WaitForCodeFlow(TimeSpan.FromSeconds(30)));
var page = await Browse(loginUrl);
var (code, error) = await waiting;
Show("WaitForCodeFlow", new { code, error });
Show("page shown to the browser", page.ReplaceLineEndings(""));

// The exchange also keeps the tokens through Secrets (DPAPI; off Windows, stubs/ProtectedData).
var tokens = PeltetraAuth.ExchangeCodeForTokens(code);
Show("ExchangeCodeForTokens", tokens);
var (idToken, accessToken) = (tokens?.id_token, tokens?.access_token);

Show("GetEmailFromIdToken", PeltetraAuth.GetEmailFromIdToken(idToken));
Show("CognitoSub.GetCognitoSubAsync", await CognitoSub.GetCognitoSubAsync(browser, accessToken!));

// Workspace calls as the signed-in user. The bearer token wins; the test header is sent only
// without one.
var api = new WorkspaceApiClient();
var token = accessToken;
const string DevSub = "sub-alice";
var org = await api.CreateOrgAsync(baseUrl, token, DevSub, "Example Team", "free");
Show("CreateOrgAsync", org);
Show("InviteMemberAsync", await api.InviteMemberAsync(baseUrl, token, DevSub, org!.Id, "bob@example.test"));
Show("CreateDepartmentAsync", await api.CreateDepartmentAsync(baseUrl, token, DevSub, org.Id, "Engineering"));
Show("GetReportsAsync", await api.GetReportsAsync(baseUrl, token, DevSub, org.Id));

// Follows a URL and its redirects as a browser would, retrying while the listener is not up yet.
async Task<string> Browse(string url)
{
    for (var i = 0; ; i++)
    {
        try { return await browser.GetStringAsync(url); }
        catch (HttpRequestException) when (i < 50) { await Task.Delay(100); }
    }
}

void Show(string call, object? value) =>
    Console.WriteLine($"{call}: {(value as string ?? JsonSerializer.Serialize(value, json))}");
