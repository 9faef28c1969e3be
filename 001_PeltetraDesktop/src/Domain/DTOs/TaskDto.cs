using System;
using Peltetra.Domain.Models;

namespace Peltetra.Domain.DTOs;

/// <summary>
/// A task as the new-task dialog hands it over; TargetFocus and ActualDurationMinutes are minutes.
/// </summary>
public class TaskDto
{
    public string Title { get; set; } = string.Empty;
    public TaskProgress Progress { get; set; }
    public int Priority { get; set; }
    public int TargetFocus { get; set; }
    public int ActualDurationMinutes { get; set; }
    public bool IsCompleted { get; set; }
    public DateTime? ScheduledExecutionDate { get; set; }
}
