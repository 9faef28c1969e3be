using System.Diagnostics;
using Peltetra.Desktop.Services;
using Xunit;

namespace Peltetra.Tests.Desktop.Data;

public class DistractionBlockerServiceTests
{
    [Fact]
    public void Hard_block_closes_a_running_distraction_app_only()
    {
        // A copy of sleep under a name no other process has stands in for the distracting app.
        var dir = Directory.CreateTempSubdirectory("blocker-").FullName;
        var name = "pltblk" + Guid.NewGuid().ToString("N")[..6];
        var exe = Path.Combine(dir, name);
        File.Copy("/bin/sleep", exe);
        using var app = Process.Start(exe, "60");
        try
        {
            var blocker = new DistractionBlockerService();
            Assert.False(blocker.TryBlock(name, "Distraction"));

            blocker.IsHardBlockEnabled = true;
            Assert.False(blocker.TryBlock(name, "Focus"));
            Assert.False(app.HasExited);

            Assert.True(blocker.TryBlock(name, "Distraction"));
            Assert.True(app.WaitForExit(5000));
        }
        finally
        {
            if (!app.HasExited)
                app.Kill();
            Directory.Delete(dir, recursive: true);
        }
    }
}
