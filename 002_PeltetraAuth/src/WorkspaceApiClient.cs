/*
 * Wraps the organization endpoints of the workspace API. Each public method builds a request with
 * Req or ReqJson, sends it on a new HttpClient created and disposed for that call, and maps the
 * response. On a non-success status, GETs return null, or an empty list for the organization list,
 * and POSTs return false. Transport errors and malformed JSON bodies are not caught and reach the
 * caller as exceptions. Paths start with "/" and are appended to baseUrl by plain concatenation,
 * so baseUrl is expected without a trailing slash.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Peltetra.Auth;

public sealed class WorkspaceApiClient
{
    /// <summary>
    /// Web defaults write camelCase property names and read names case-insensitively, also
    /// accepting numbers written as strings.
    /// </summary>
    private static readonly JsonSerializerOptions _json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// A non-empty token becomes a Bearer header, and devSub is then ignored. With no token, a
    /// non-empty devSub goes in the X-Peltetra-Test-Sub header. With neither, the request is sent
    /// without authentication.
    /// </summary>
    internal static HttpRequestMessage Req(HttpMethod method, string url, string? token, string? devSub)
    {
        var msg = new HttpRequestMessage(method, url);
        if (!string.IsNullOrEmpty(token))
            msg.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        else if (!string.IsNullOrEmpty(devSub))
            msg.Headers.Add("X-Peltetra-Test-Sub", devSub);
        return msg;
    }

    internal static HttpRequestMessage ReqJson<T>(HttpMethod method, string url, string? token, string? devSub, T body)
    {
        var msg = Req(method, url, token, devSub);
        // The body is serialized with the Web options, so an anonymous body such as new { name,
        // plan } goes out as {"name":…,"plan":…}.
        msg.Content = JsonContent.Create(body, options: _json);
        return msg;
    }

    /// <summary>GET /organizations/mine</summary>
    public async Task<List<OrgSummary>> GetMyOrgsAsync(string baseUrl, string? token, string? devSub, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        using var resp = await http.SendAsync(Req(HttpMethod.Get, baseUrl + "/organizations/mine", token, devSub), ct);
        // A failed status and a JSON null body both yield an empty list, so this method never
        // returns null.
        if (!resp.IsSuccessStatusCode) return new List<OrgSummary>();
        return await resp.Content.ReadFromJsonAsync<List<OrgSummary>>(_json, ct) ?? new();
    }

    /// <summary>GET /organizations/{id}/dashboard</summary>
    public async Task<OrgDashboard?> GetDashboardAsync(string baseUrl, string? token, string? devSub, int orgId, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        using var resp = await http.SendAsync(Req(HttpMethod.Get, $"{baseUrl}/organizations/{orgId}/dashboard", token, devSub), ct);
        // Null means either a failed status or a JSON null body, and callers cannot tell the two
        // apart.
        if (!resp.IsSuccessStatusCode) return null;
        return await resp.Content.ReadFromJsonAsync<OrgDashboard>(_json, ct);
    }

    /// <summary>POST /organizations/{id}/focus-snapshot</summary>
    public async Task<bool> PushSnapshotAsync(string baseUrl, string? token, string? devSub, int orgId, FocusSnapshotDto dto, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        using var resp = await http.SendAsync(ReqJson(HttpMethod.Post, $"{baseUrl}/organizations/{orgId}/focus-snapshot", token, devSub, dto), ct);
        // The response body is not read; only the status decides the result.
        return resp.IsSuccessStatusCode;
    }

    /// <summary>POST /organizations — yeni ekip oluştur</summary>
    public async Task<OrgSummary?> CreateOrgAsync(string baseUrl, string? token, string? devSub, string name, string plan, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        // The plan string is sent as given, and the created organization is read back from the
        // response body.
        using var resp = await http.SendAsync(ReqJson(HttpMethod.Post, baseUrl + "/organizations", token, devSub, new { name, plan }), ct);
        if (!resp.IsSuccessStatusCode) return null;
        return await resp.Content.ReadFromJsonAsync<OrgSummary>(_json, ct);
    }

    /// <summary>POST /organizations/{id}/invites</summary>
    public async Task<bool> InviteMemberAsync(string baseUrl, string? token, string? devSub, int orgId, string email, string role = "member", CancellationToken ct = default)
    {
        using var http = new HttpClient();
        // Email and role are sent together as the JSON body, and the result depends only on the
        // status.
        using var resp = await http.SendAsync(ReqJson(HttpMethod.Post, $"{baseUrl}/organizations/{orgId}/invites", token, devSub, new { email, role }), ct);
        return resp.IsSuccessStatusCode;
    }

    /// <summary>POST /organizations/{id}/departments</summary>
    public async Task<bool> CreateDepartmentAsync(string baseUrl, string? token, string? devSub, int orgId, string name, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        using var resp = await http.SendAsync(ReqJson(HttpMethod.Post, $"{baseUrl}/organizations/{orgId}/departments", token, devSub, new { name }), ct);
        return resp.IsSuccessStatusCode;
    }

    /// <summary>GET /organizations/{id}/reports</summary>
    public async Task<OrgReports?> GetReportsAsync(string baseUrl, string? token, string? devSub, int orgId, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        using var resp = await http.SendAsync(Req(HttpMethod.Get, $"{baseUrl}/organizations/{orgId}/reports", token, devSub), ct);
        if (!resp.IsSuccessStatusCode) return null;
        return await resp.Content.ReadFromJsonAsync<OrgReports>(_json, ct);
    }

    /// <summary>GET /organizations/{id}/sprints/current</summary>
    public async Task<SprintStatus?> GetCurrentSprintAsync(string baseUrl, string? token, string? devSub, int orgId, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        using var resp = await http.SendAsync(Req(HttpMethod.Get, $"{baseUrl}/organizations/{orgId}/sprints/current", token, devSub), ct);
        if (!resp.IsSuccessStatusCode) return null;
        // The sprint arrives inside a wrapper object. A null wrapper or a missing sprint both give
        // null, the same as having no current sprint.
        var wrapper = await resp.Content.ReadFromJsonAsync<SprintWrapper>(_json, ct);
        return wrapper?.Sprint;
    }

    /// <summary>POST /organizations/{id}/sprints</summary>
    public async Task<bool> CreateSprintAsync(string baseUrl, string? token, string? devSub, int orgId, string name, int goalHours, DateTime startDate, DateTime endDate, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        // System.Text.Json writes the DateTime values in ISO 8601 form, with any offset following
        // their Kind.
        using var resp = await http.SendAsync(ReqJson(HttpMethod.Post, $"{baseUrl}/organizations/{orgId}/sprints", token, devSub,
            new { name, goalHours, startDate, endDate }), ct);
        return resp.IsSuccessStatusCode;
    }

    /// <summary>GET /organizations/{id}/presence</summary>
    public async Task<PresenceResult?> GetPresenceAsync(string baseUrl, string? token, string? devSub, int orgId, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        using var resp = await http.SendAsync(Req(HttpMethod.Get, $"{baseUrl}/organizations/{orgId}/presence", token, devSub), ct);
        if (!resp.IsSuccessStatusCode) return null;
        return await resp.Content.ReadFromJsonAsync<PresenceResult>(_json, ct);
    }

    /// <summary>GET /organizations/{id}/leaderboard</summary>
    public async Task<LeaderboardResult?> GetLeaderboardAsync(string baseUrl, string? token, string? devSub, int orgId, string period = "week", CancellationToken ct = default)
    {
        using var http = new HttpClient();
        // Period goes into the query string exactly as passed, and is "week" unless the caller
        // gives another value.
        using var resp = await http.SendAsync(Req(HttpMethod.Get, $"{baseUrl}/organizations/{orgId}/leaderboard?period={period}", token, devSub), ct);
        if (!resp.IsSuccessStatusCode) return null;
        return await resp.Content.ReadFromJsonAsync<LeaderboardResult>(_json, ct);
    }
}
