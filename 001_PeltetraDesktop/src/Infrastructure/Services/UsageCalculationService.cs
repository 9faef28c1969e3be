using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Peltetra.Infrastructure.Data;

namespace Peltetra.Infrastructure.Services;

/// <summary>
/// Day summaries computed from the tracked app records of the given context.
/// </summary>
public class UsageCalculationService
{
    private readonly AppDbContext _db;

    public UsageCalculationService(AppDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Null when no record starts on that day. Otherwise Score is the share (0-100, truncated) of
    /// the day's non-idle seconds spent in Distraction apps; a day that was idle throughout scores 0.
    /// A record belongs to the day it starts on.
    /// </summary>
    public async Task<DailyOverLimitSummary?> GetDailyOverLimitSummaryAsync(DateTime day)
    {
        var start = day.Date;
        var end = start.AddDays(1);
        var records = await _db.AppUsageRecords.AsNoTracking()
            .Where(r => r.StartTime >= start && r.StartTime < end)
            .Select(r => new { r.AppCategory, r.DurationSeconds, r.IsIdle })
            .ToListAsync();
        if (records.Count == 0)
            return null;

        var active = records.Where(r => !r.IsIdle).Sum(r => (long)r.DurationSeconds);
        var distraction = records.Where(r => !r.IsIdle && r.AppCategory == "Distraction").Sum(r => (long)r.DurationSeconds);
        var score = active > 0 ? (int)(distraction * 100 / active) : 0;
        return new DailyOverLimitSummary(score);
    }
}

/// <summary>
/// Score: percent of the day's active time in Distraction apps.
/// </summary>
public sealed record DailyOverLimitSummary(int Score);
