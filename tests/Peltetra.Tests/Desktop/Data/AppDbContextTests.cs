using Peltetra.Domain.Entities;
using Peltetra.Domain.Enums;
using Peltetra.Infrastructure.Data;
using Xunit;

namespace Peltetra.Tests.Desktop.Data;

[Collection(DesktopDatabaseCollection.Name)]
public class AppDbContextTests
{
    [Fact]
    public void The_four_categories_are_seeded_once()
    {
        using (new AppDbContext())
        {
        }

        using var db = new AppDbContext();
        var names = db.Groups.Where(g => g.Type == GroupType.Category).Select(g => g.DisplayName).ToList();
        foreach (var name in new[] { "Focus", "Distraction", "Neutral", "Idle" })
            Assert.Equal(1, names.Count(n => n == name));
    }

    [Fact]
    public void Usages_and_AppUsageRecords_reach_the_same_rows()
    {
        int id;
        using (var db = new AppDbContext())
        {
            var app = db.GetOrCreateAppGroup("usages-test-app");
            var record = new AppUsageRecord
            {
                GroupId = app.Id,
                AppName = "usages-test-app",
                AppCategory = "Neutral",
                StartTime = new DateTime(2003, 1, 2, 9, 0, 0),
                DurationSeconds = 90
            };
            db.Usages.Add(record);
            db.SaveChanges();
            id = record.Id;
        }

        using var read = new AppDbContext();
        var stored = read.AppUsageRecords.Single(r => r.Id == id);
        Assert.Equal(TimeSpan.FromSeconds(90), stored.Duration);
    }

    [Fact]
    public void ShowGroups_leaves_hidden_groups_out()
    {
        using var db = new AppDbContext();
        db.GetOrCreateAppGroup("filter-visible-app");
        db.GetOrCreateAppGroup("filter-hidden-app").IsHidden = true;
        db.SaveChanges();

        var shown = db.Groups.Where(db.FilterUtility.ShowGroups(GroupType.App)).Select(g => g.DisplayName).ToList();

        Assert.Contains("filter-visible-app", shown);
        Assert.DoesNotContain("filter-hidden-app", shown);
        Assert.DoesNotContain("Focus", shown);
    }
}
