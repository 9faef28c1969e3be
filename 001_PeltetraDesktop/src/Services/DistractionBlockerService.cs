using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Peltetra.Desktop.Services;

/// <summary>
/// Hard Block: during a focus session the window passes each tracker sample here, and an app of
/// the Distraction category is closed instead of warned about.
/// </summary>
public sealed class DistractionBlockerService
{
    /// <summary>
    /// The "setup.hard_block" check box by the timer.
    /// </summary>
    public bool IsHardBlockEnabled { get; set; }

    /// <summary>
    /// Kills every process named appName (the tracker's app name is the process name; the match
    /// ignores case) when Hard Block is on and the category is "Distraction". Returns true when at
    /// least one was closed, so the window shows HardBlockToastWindow; false when blocking is off,
    /// the category is another, or no such process could be closed.
    /// </summary>
    public bool TryBlock(string appName, string category)
    {
        if (!IsHardBlockEnabled || category != "Distraction")
            return false;

        var closed = false;
        foreach (var process in Process.GetProcessesByName(appName))
        {
            using (process)
            {
                // Peltetra itself is never closed, even if its own entry was put under Distraction.
                if (process.Id == Environment.ProcessId)
                    continue;

                try
                {
                    process.Kill();
                    closed = true;
                }
                catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
                {
                    // Already gone, or owned by another user.
                }
            }
        }

        return closed;
    }
}
