using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Peltetra.Domain.Entities;

/// <summary>
/// One uninterrupted stretch of one foreground app, written and extended by FocusTracker. The
/// context reaches these rows both as AppUsageRecords and as Usages.
/// </summary>
public class AppUsageRecord
{
    public int Id { get; set; }

    /// <summary>
    /// The app's own group (Type App), whose parent is its category.
    /// </summary>
    public int GroupId { get; set; }
    public string AppName { get; set; } = string.Empty;

    /// <summary>
    /// The category's name when the stretch began ("Focus", "Distraction", "Neutral", "Idle").
    /// </summary>
    public string AppCategory { get; set; } = string.Empty;
    public DateTime StartTime { get; set; }
    public int DurationSeconds { get; set; }
    public bool IsIdle { get; set; }

    /// <summary>
    /// Not stored; computed from DurationSeconds, so it can only be read after a query.
    /// </summary>
    [NotMapped]
    public TimeSpan Duration => TimeSpan.FromSeconds(DurationSeconds);
}
