using System;

namespace Peltetra.Domain.Entities;

/// <summary>
/// A task of a project; imported tasks keep their remote number or key in RemoteId and their web
/// page in ExternalUrl.
/// </summary>
public class TaskItem
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public int ProjectId { get; set; }
    public Project? Project { get; set; }
    public string? Source { get; set; }
    public string? RemoteId { get; set; }
    public string? ExternalUrl { get; set; }
    public string? Status { get; set; }
    public bool IsCompleted { get; set; }
    public DateTime CreatedAt { get; set; }
}
