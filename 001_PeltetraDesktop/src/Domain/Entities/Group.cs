using System.Collections.Generic;
using Peltetra.Domain.Enums;

namespace Peltetra.Domain.Entities;

/// <summary>
/// A category (Focus, Distraction, Neutral, Idle) or one tracked app. An app group's ParentId is
/// its category, so moving an app to another category changes only that value.
/// </summary>
public class Group
{
    public int Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public GroupType Type { get; set; }
    public string? ColorHex { get; set; }
    public int? ParentId { get; set; }
    public List<Group> Children { get; set; } = new();

    /// <summary>
    /// Hidden groups stay in the database but FilterUtility.ShowGroups leaves them out of views.
    /// </summary>
    public bool IsHidden { get; set; }
}
