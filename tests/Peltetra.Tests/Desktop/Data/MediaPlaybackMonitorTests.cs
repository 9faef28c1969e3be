using Peltetra.Infrastructure.Services;
using Xunit;

namespace Peltetra.Tests.Desktop.Data;

public class MediaPlaybackMonitorTests
{
    [Fact]
    public void Only_a_running_playback_stream_counts_as_playing()
    {
        var root = Directory.CreateTempSubdirectory("asound-").FullName;
        try
        {
            var playback = Path.Combine(root, "card0", "pcm0p", "sub0");
            var capture = Path.Combine(root, "card0", "pcm0c", "sub0");
            Directory.CreateDirectory(playback);
            Directory.CreateDirectory(capture);
            File.WriteAllText(Path.Combine(playback, "status"), "state: PREPARED\n");
            File.WriteAllText(Path.Combine(capture, "status"), "state: RUNNING\n");
            Assert.False(MediaPlaybackMonitor.IsAnyPlaybackRunning(root));

            File.WriteAllText(Path.Combine(playback, "status"), "state: RUNNING\nowner_pid   : 42\n");
            Assert.True(MediaPlaybackMonitor.IsAnyPlaybackRunning(root));
        }
        finally
        {
            Directory.Delete(root, recursive: true);
        }
    }

    [Fact]
    public void Without_asound_nothing_is_playing()
    {
        Assert.False(MediaPlaybackMonitor.IsAnyPlaybackRunning(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))));
    }
}
