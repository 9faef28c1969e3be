using System.Net.Http.Json;

namespace Peltetra.Auth;

/// <summary>
/// The API's /me answer: who the caller is and what the caller has bought.
/// </summary>
public record MeResponse(string UserId, string? Email, string? Name, string Plan, IReadOnlyList<string>? Entitlements);

/// <summary>
/// Account calls of the Peltetra API. A non-success status returns null.
/// </summary>
public sealed class AccountApiClient
{
    /// <summary>GET /me</summary>
    public async Task<MeResponse?> GetMeAsync(string baseUrl, string? token, string? devSub, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        using var msg = WorkspaceApiClient.Req(HttpMethod.Get, baseUrl + "/me", token, devSub);
        using var resp = await http.SendAsync(msg, ct);
        if (!resp.IsSuccessStatusCode) return null;
        return await resp.Content.ReadFromJsonAsync<MeResponse>(ct);
    }
}
