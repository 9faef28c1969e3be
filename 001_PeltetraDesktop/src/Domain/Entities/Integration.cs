using System;

namespace Peltetra.Domain.Entities;

/// <summary>
/// A GitHub or Jira connection. BaseUrl empty means the service's public address; Email is used by
/// Jira only.
/// </summary>
public class Integration
{
    public int Id { get; set; }

    /// <summary>
    /// "GitHub" or "Jira".
    /// </summary>
    public string ServiceType { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string ApiKey { get; set; } = string.Empty;
    public string? BaseUrl { get; set; }
    public string? Email { get; set; }
    public bool IsActive { get; set; }
    public DateTime? LastSyncAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
