using System;
using System.Collections.Generic;

namespace Peltetra.Domain.Entities;

/// <summary>
/// A local project, or one imported from GitHub or Jira (Source and RemoteId then name the remote
/// repository or project key).
/// </summary>
public class Project
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Source { get; set; }
    public string? RemoteId { get; set; }
    public DateTime CreatedAt { get; set; }
    public List<TaskItem> Tasks { get; set; } = new();
}
