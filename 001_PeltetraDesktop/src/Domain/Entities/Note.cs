using System;

namespace Peltetra.Domain.Entities;

/// <summary>
/// Callers find a note by PublicId; Id is the database key only.
/// </summary>
public class Note
{
    public int Id { get; set; }
    public Guid PublicId { get; set; }
    public string Content { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
