namespace Peltetra.Auth;

/// <summary>
/// Sends the weekly report e-mail through the Peltetra API.
/// </summary>
public sealed class ReportEmailApiClient
{
    /// <summary>POST /reports/weekly-email. Returns (true, null), or false with the status and body.</summary>
    public async Task<(bool, string?)> SendWeeklyReportAsync(string baseUrl, string? token, string? devSub, string subject, string html, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        using var msg = WorkspaceApiClient.ReqJson(HttpMethod.Post, baseUrl + "/reports/weekly-email", token, devSub, new { subject, html });
        using var resp = await http.SendAsync(msg, ct);
        if (resp.IsSuccessStatusCode) return (true, null);
        var body = await resp.Content.ReadAsStringAsync(ct);
        return (false, $"{(int)resp.StatusCode} {resp.ReasonPhrase}: {body}");
    }
}
