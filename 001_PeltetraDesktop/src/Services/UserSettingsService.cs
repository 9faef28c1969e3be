/*
 * Holds user preferences in static properties that start with built-in defaults and are persisted
 * as a flat JSON object in user_settings.json under the roaming application data folder. Load
 * overwrites the defaults only for keys that are present and readable. Each Save… method updates
 * the in-memory value, then rewrites the whole file with every current setting. Load and Save
 * swallow every exception, so a missing or broken file leaves the current values and a failed
 * write loses nothing in memory.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Peltetra.Desktop.Services;

public static class UserSettingsService
{
    public static int DailyGoalMinutes { get; private set; } = 240;
    /// <summary>
    /// MinValue means no report has been marked as sent yet.
    /// </summary>
    public static System.DateTime WeeklyReportLastSentWeek { get; private set; } = System.DateTime.MinValue;
    public static bool SmartSwitchAlertEnabled { get; private set; } = true;
    public static int SmartSwitchMinCount { get; private set; } = 15;
    public static int SmartSwitchWindowMinutes { get; private set; } = 10;

    /// <summary>
    /// Keys that are absent keep their current values. dailyGoalMinutes is read without a type
    /// check, so a non-numeric value throws into the catch and the keys after it are not read.
    /// </summary>
    public static void Load()
    {
        try
        {
            var path = GetPath();
            if (!File.Exists(path))
                return;

            var json = File.ReadAllText(path);
            var dict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json);
            if (dict is null)
                return;

            if (dict.TryGetValue("dailyGoalMinutes", out var goal))
                DailyGoalMinutes = goal.GetInt32();
            // Read back from the yyyy-MM-dd text that Save writes; an unparsable value leaves the
            // old date.
            if (dict.TryGetValue("weeklyReportLastSentWeek", out var weekV)
                && System.DateTime.TryParse(weekV.GetString(), out var weekDt))
                WeeklyReportLastSentWeek = weekDt;

            if (dict.TryGetValue("smartSwitchAlertEnabled", out var sme)
                && sme.ValueKind is JsonValueKind.True or JsonValueKind.False)
                SmartSwitchAlertEnabled = sme.GetBoolean();

            // Clamped the same way as in SaveSmartSwitchSettings: 150 becomes 99 and 1 becomes 2.
            if (dict.TryGetValue("smartSwitchMinCount", out var smc) && smc.ValueKind == JsonValueKind.Number)
                SmartSwitchMinCount = System.Math.Clamp(smc.GetInt32(), 2, 99);

            if (dict.TryGetValue("smartSwitchWindowMinutes", out var smw) && smw.ValueKind == JsonValueKind.Number)
                SmartSwitchWindowMinutes = System.Math.Clamp(smw.GetInt32(), 2, 60);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Example: 0 or -30 is stored as 1, so the goal is never zero.
    /// </summary>
    public static void SaveDailyGoal(int minutes)
    {
        DailyGoalMinutes = System.Math.Max(1, minutes);
        Save();
    }

    /// <summary>
    /// Only the date part is kept, matching the date-only text Save writes.
    /// </summary>
    public static void MarkWeeklyReportSent(System.DateTime weekStart)
    {
        WeeklyReportLastSentWeek = weekStart.Date;
        Save();
    }

    /// <summary>
    /// Example: windowMinutes 0 becomes 2 and 120 becomes 60.
    /// </summary>
    public static void SaveSmartSwitchSettings(bool enabled, int minCount, int windowMinutes)
    {
        SmartSwitchAlertEnabled = enabled;
        SmartSwitchMinCount = System.Math.Clamp(minCount, 2, 99);
        SmartSwitchWindowMinutes = System.Math.Clamp(windowMinutes, 2, 60);
        Save();
    }

    /// <summary>
    /// Writes all five settings each time, so saving one setting also persists the others' current
    /// in-memory values.
    /// </summary>
    private static void Save()
    {
        try
        {
            var path = GetPath();
            // The Peltetra folder under the roaming application data folder may not exist on first
            // save.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var dict = new Dictionary<string, object>
            {
                ["dailyGoalMinutes"] = DailyGoalMinutes,
                ["weeklyReportLastSentWeek"] = WeeklyReportLastSentWeek.ToString("yyyy-MM-dd"),
                ["smartSwitchAlertEnabled"] = SmartSwitchAlertEnabled,
                ["smartSwitchMinCount"] = SmartSwitchMinCount,
                ["smartSwitchWindowMinutes"] = SmartSwitchWindowMinutes
            };
            var json = JsonSerializer.Serialize(dict);
            File.WriteAllText(path, json);
        }
        catch
        {
        }
    }

    /// <summary>
    /// The Create option makes GetFolderPath create the application data folder itself if it does
    /// not exist yet.
    /// </summary>
    private static string GetPath() =>
        Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create), "Peltetra", "user_settings.json");
}
