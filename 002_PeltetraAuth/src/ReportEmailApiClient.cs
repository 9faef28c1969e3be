using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace Peltetra.Auth;

/// <summary>
/// Sends the weekly report e-mail through the Peltetra API.
/// </summary>
public sealed class ReportEmailApiClient
{
    private static readonly JsonSerializerOptions _json = new(JsonSerializerDefaults.Web);

    /// <summary>POST /reports/weekly-email. Returns (true, null), or false with the status and body.</summary>
    public async Task<(bool, string?)> SendWeeklyReportAsync(string baseUrl, string? token, string? devSub, string subject, string html, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        using var msg = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/reports/weekly-email");
        // Same rule as WorkspaceApiClient: a bearer token wins over the test header.
        if (!string.IsNullOrEmpty(token))
            msg.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        else if (!string.IsNullOrEmpty(devSub))
            msg.Headers.Add("X-Peltetra-Test-Sub", devSub);
        msg.Content = JsonContent.Create(new { subject, html }, options: _json);
        using var resp = await http.SendAsync(msg, ct);
        if (resp.IsSuccessStatusCode) return (true, null);
        var body = await resp.Content.ReadAsStringAsync(ct);
        return (false, $"{(int)resp.StatusCode} {resp.ReasonPhrase}: {body}");
    }
}
