using Peltetra.Domain.Entities;
using Peltetra.Infrastructure.Data;
using Peltetra.Infrastructure.Services;
using Xunit;

namespace Peltetra.Tests.Desktop.Data;

[Collection(DesktopDatabaseCollection.Name)]
public class FocusTrackerTests
{
    private static readonly DateTime T0 = new(2002, 5, 6, 10, 0, 0);

    private static AppUsageRecord Sample(string app, bool idle, int atSecond)
    {
        using var db = new AppDbContext();
        return FocusTracker.Record(db, app, idle, T0.AddSeconds(atSecond));
    }

    [Fact]
    public void Samples_extend_the_same_app_and_start_a_new_record_otherwise()
    {
        var first = Sample("tracker-a", false, 0);
        var extended = Sample("tracker-a", false, 5);
        var switched = Sample("tracker-b", false, 10);
        var idle = Sample("tracker-b", true, 15);
        var afterGap = Sample("Idle", true, 40);

        Assert.Equal("Neutral", first.AppCategory);
        Assert.Equal(first.Id, extended.Id);
        Assert.Equal(10, extended.DurationSeconds);
        Assert.NotEqual(first.Id, switched.Id);
        Assert.NotEqual(switched.Id, idle.Id);
        Assert.Equal(("Idle", "Idle", true), (idle.AppName, idle.AppCategory, idle.IsIdle));
        Assert.NotEqual(idle.Id, afterGap.Id);

        using var db = new AppDbContext();
        Assert.Equal(10, db.AppUsageRecords.Single(r => r.Id == first.Id).DurationSeconds);
    }

    [Theory]
    [InlineData(300, false, true)]
    [InlineData(299, false, false)]
    [InlineData(600, true, false)]
    public void No_input_for_five_minutes_is_idle_unless_media_plays(int secondsSinceInput, bool mediaPlaying, bool idle)
    {
        Assert.Equal(idle, FocusTracker.IsIdle(TimeSpan.FromSeconds(secondsSinceInput), mediaPlaying));
    }

    [Fact]
    public void A_sample_without_a_display_writes_nothing()
    {
        var display = Environment.GetEnvironmentVariable("DISPLAY");
        var raised = false;
        void OnSampled(string app, string category, bool idle) => raised = true;
        Environment.SetEnvironmentVariable("DISPLAY", null);
        FocusTracker.Sampled += OnSampled;
        try
        {
            int before;
            using (var db = new AppDbContext())
                before = db.AppUsageRecords.Count();

            FocusTracker.Sample();

            using var read = new AppDbContext();
            Assert.Equal(before, read.AppUsageRecords.Count());
            Assert.False(raised);
        }
        finally
        {
            FocusTracker.Sampled -= OnSampled;
            Environment.SetEnvironmentVariable("DISPLAY", display);
        }
    }
}
