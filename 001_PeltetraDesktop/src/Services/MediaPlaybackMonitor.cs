using System;
using System.IO;
using System.Threading;

namespace Peltetra.Infrastructure.Services;

/// <summary>
/// Tells FocusTracker whether sound is playing, so watching or listening without touching the
/// keyboard is not counted as idle. Only Linux is watched (an ALSA playback stream in state
/// RUNNING); elsewhere IsPlaying stays false.
/// </summary>
public static class MediaPlaybackMonitor
{
    private const string AsoundRoot = "/proc/asound";
    private static readonly object TimerLock = new();
    private static Timer? _timer;
    private static volatile bool _isPlaying;

    /// <summary>
    /// The result of the last poll; false before Start and after Stop.
    /// </summary>
    public static bool IsPlaying => _isPlaying;

    /// <summary>
    /// Polls at once and then every three seconds. Calling Start again does nothing.
    /// </summary>
    public static void Start()
    {
        if (!OperatingSystem.IsLinux())
            return;

        lock (TimerLock)
        {
            _timer ??= new Timer(_ => _isPlaying = IsAnyPlaybackRunning(AsoundRoot), null,
                                 TimeSpan.Zero, TimeSpan.FromSeconds(3));
        }
    }

    /// <summary>
    /// Safe to call more than once and before Start.
    /// </summary>
    public static void Stop()
    {
        lock (TimerLock)
        {
            _timer?.Dispose();
            _timer = null;
            _isPlaying = false;
        }
    }

    /// <summary>
    /// True when any card*/pcm*p/sub*/status under the root reads "state: RUNNING". A missing root
    /// (no ALSA) or an unreadable file counts as nothing playing.
    /// </summary>
    internal static bool IsAnyPlaybackRunning(string asoundRoot)
    {
        try
        {
            foreach (var card in Directory.EnumerateDirectories(asoundRoot, "card*"))
            foreach (var pcm in Directory.EnumerateDirectories(card, "pcm*p"))
            foreach (var sub in Directory.EnumerateDirectories(pcm, "sub*"))
            {
                var status = Path.Combine(sub, "status");
                if (File.Exists(status) && File.ReadAllText(status).Contains("state: RUNNING"))
                    return true;
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }

        return false;
    }
}
