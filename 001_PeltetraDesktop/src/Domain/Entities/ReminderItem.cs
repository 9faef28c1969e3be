using System;

namespace Peltetra.Domain.Entities;

/// <summary>
/// A pending reminder; ReminderService deletes it when it fires. FireAt is local time.
/// </summary>
public class ReminderItem
{
    public int Id { get; set; }
    public Guid PublicId { get; set; }
    public string Message { get; set; } = string.Empty;
    public DateTime FireAt { get; set; }
}
