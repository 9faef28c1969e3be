using Peltetra.Domain.Entities;
using Peltetra.Infrastructure.Data;

namespace Peltetra.Tests.Desktop.Views;

/// <summary>
/// Puts the rows a view test reads into an emptied database.
/// </summary>
internal sealed class ViewsData
{
    /// <summary>
    /// Read once, so every row and assertion in a run shares the same midnight.
    /// </summary>
    public static readonly DateTime Today = DateTime.Today;

    /// <summary>
    /// Nothing reaches the database until Save, which also disposes this context. No calls belong
    /// after Save.
    /// </summary>
    private readonly AppDbContext _db = new();

    /// <summary>
    /// Each builder starts from an emptied database, so a test sees only the rows it adds.
    /// </summary>
    public ViewsData() => WindowDriver.ClearDatabase();

    public ViewsData Usage(string app, string category, DateTime start, int seconds, bool idle = false)
    {
        // Every usage record needs the id of the group for its app and category.
        _db.AppUsageRecords.Add(new AppUsageRecord
        {
            GroupId = _db.GetOrCreateAppGroup(app, category).Id,
            AppName = app,
            AppCategory = category,
            StartTime = start,
            DurationSeconds = seconds,
            IsIdle = idle
        });
        return this;
    }

    public ViewsData Session(string type, DateTime start, int minutes, string? goal = null)
    {
        // Duration is in minutes and EndTime follows from it, e.g. 25 minutes from 09:00 ends at
        // 09:25.
        _db.Sessions.Add(new Session { Type = type, StartTime = start, EndTime = start.AddMinutes(minutes), Duration = minutes, Goal = goal });
        return this;
    }

    public ViewsData Reminder(DateTime fireAt)
    {
        _db.ReminderItems.Add(new ReminderItem { PublicId = Guid.NewGuid(), Message = "views", FireAt = fireAt });
        return this;
    }

    public void Save()
    {
        _db.SaveChanges();
        _db.Dispose();
    }
}
