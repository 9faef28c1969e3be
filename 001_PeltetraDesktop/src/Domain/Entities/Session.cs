using System;

namespace Peltetra.Domain.Entities;

/// <summary>
/// A finished focus or break period. Duration is in whole minutes, unlike app records, which count
/// seconds.
/// </summary>
public class Session
{
    public int Id { get; set; }

    /// <summary>
    /// "Focus" or "Break".
    /// </summary>
    public string Type { get; set; } = string.Empty;
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public int Duration { get; set; }

    /// <summary>
    /// The task title a focus session was started on, if any.
    /// </summary>
    public string? Goal { get; set; }
}
