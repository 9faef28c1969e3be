namespace Peltetra.Domain.Models;

public enum TaskProgress
{
    /// <summary>
    /// The only value, and also what an unset Progress holds.
    /// </summary>
    NotStarted
}
