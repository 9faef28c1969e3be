namespace Peltetra.Domain.Enums;

/// <summary>
/// A category groups apps; an app group holds one tracked application under its category.
/// </summary>
public enum GroupType
{
    Category,
    App
}
