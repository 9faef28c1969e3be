namespace Peltetra.Desktop;

/// <summary>
/// How the calendar section shows its records: one picked day.
/// </summary>
public enum CalendarMode
{
    Daily
}
