using Peltetra.Domain.Entities;
using Peltetra.Infrastructure.Data;
using Peltetra.Infrastructure.Services;
using Xunit;

namespace Peltetra.Tests.Desktop.Data;

[Collection(DesktopDatabaseCollection.Name)]
public class UsageCalculationServiceTests
{
    [Fact]
    public async Task Score_is_the_distraction_share_of_the_days_non_idle_time()
    {
        var day = new DateTime(2001, 3, 4);
        using (var db = new AppDbContext())
        {
            var groupId = db.GetOrCreateAppGroup("score-test-app").Id;
            void Add(string category, int seconds, bool idle, int hour) => db.AppUsageRecords.Add(new AppUsageRecord
            {
                GroupId = groupId,
                AppName = "score-test-app",
                AppCategory = category,
                StartTime = day.AddHours(hour),
                DurationSeconds = seconds,
                IsIdle = idle
            });
            Add("Distraction", 300, false, 9);
            Add("Focus", 600, false, 10);
            Add("Idle", 900, true, 11);
            // The next day's record does not count.
            Add("Distraction", 900, false, 24);
            db.SaveChanges();
        }

        using var read = new AppDbContext();
        var summary = await new UsageCalculationService(read).GetDailyOverLimitSummaryAsync(day.AddHours(15));

        Assert.NotNull(summary);
        Assert.Equal(33, summary.Score);
    }

    [Fact]
    public async Task A_day_with_nothing_tracked_has_no_summary()
    {
        using var db = new AppDbContext();

        Assert.Null(await new UsageCalculationService(db).GetDailyOverLimitSummaryAsync(new DateTime(1999, 1, 1)));
    }
}
