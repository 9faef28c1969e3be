using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Peltetra.Auth;
using Peltetra.Domain.Entities;
using Peltetra.Infrastructure.Data;
using System.Threading;

namespace Peltetra.Desktop.Services;

/// <summary>
/// Periodically pushes today's focus snapshot to the workspace API.
/// Computed from local EF data. Stops cleanly on disposal.
/// </summary>
public sealed class WorkspaceSyncService : IDisposable
{
    private readonly AuthOptions _auth;
    private readonly ISessionService _session;
    private readonly WorkspaceApiClient _client = new();
    private CancellationTokenSource _cts = new();
    private Timer? _timer;
    private int _orgId;

    public WorkspaceSyncService(AuthOptions auth, ISessionService session)
    {
        _auth = auth;
        _session = session;
    }

    public void Start(int orgId)
    {
        _orgId = orgId;
        // Stop cancels the previous source and a cancelled source cannot be reset, so each Start
        // needs a fresh one.
        _cts = new();
        // A zero due time makes the first push happen at once rather than after five minutes.
        _timer = new Timer(_ => _ = PushAsync(), null,
                           TimeSpan.Zero, TimeSpan.FromMinutes(5));
    }

    public void Stop()
    {
        _cts.Cancel();
        _timer?.Dispose();
        _timer = null;
    }

    public Task PushNowAsync() => PushAsync();

    private async Task PushAsync()
    {
        try
        {
            var (activeMinutes, focusScore, topApp) = ComputeToday();
            var dto = new FocusSnapshotDto(
                FocusMinutes:  activeMinutes,
                FocusScore:    focusScore,
                CurrentGoal:   null,
                CurrentApp:    topApp);

            var token = await _session.GetAccessTokenAsync(_cts.Token);
            await _client.PushSnapshotAsync(
                _auth.ApiBaseUrl,
                token,
                _auth.UseDevTestHeader ? _auth.DevTestSub : null,
                _orgId,
                dto,
                _cts.Token);
        }
        catch
        {
            // Background push — errors are swallowed; the next tick will retry.
        }
    }

    private static (int activeMinutes, int focusScore, string? topApp) ComputeToday()
    {
        try
        {
            using var db = new AppDbContext();
            var today = DateTime.Today;
            var usage = db.AppUsageRecords
                .Where(r => r.StartTime >= today && !r.IsIdle)
                .ToList();

            var (activeMinutes, focusScore) = ScoreOf(usage);

            // This is null when there are no focus records. On a tie, the first group encountered
            // wins.
            string? topApp = usage
                .Where(r => r.AppCategory == "Focus")
                .GroupBy(r => r.AppName)
                .OrderByDescending(g => g.Sum(r => r.DurationSeconds))
                .FirstOrDefault()?.Key;

            return (activeMinutes, focusScore, topApp);
        }
        catch
        {
            // A failed read pushes nothing (an all-zero snapshot would overwrite the real one);
            // PushAsync drops the error and the next tick retries.
            throw;
        }
    }

    /// <summary>
    /// The active minutes and focus score of non-idle records; the reports draw the same score.
    /// </summary>
    internal static (int activeMinutes, int focusScore) ScoreOf(IReadOnlyCollection<AppUsageRecord> usage)
    {
        // The sum is truncated to whole minutes, so 359 seconds gives 5.
        int activeMinutes = (int)(usage.Sum(r => r.DurationSeconds) / 60.0);
        int focusSeconds  = usage.Where(r => r.AppCategory == "Focus")
                                   .Sum(r => r.DurationSeconds);

        // The divisor uses truncated minutes, so focus time can exceed it. For example, 150
        // focus seconds over 2 minutes gives 125, which is capped to 100. Zero minutes yields
        // 0 instead of dividing by zero.
        int focusScore = activeMinutes > 0
            ? Math.Min(100, (int)(focusSeconds / (activeMinutes * 60.0) * 100))
            : 0;

        return (activeMinutes, focusScore);
    }

    public void Dispose() => Stop();
}
