using Peltetra.Auth;
using Xunit;

namespace Peltetra.Tests.Auth;

public sealed class TokenSecureStoreTests : IDisposable
{
    private readonly string _folder = "PeltetraTest-" + Guid.NewGuid().ToString("N");
    private string Root => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _folder);

    public void Dispose() => Directory.Delete(Root, recursive: true);

    [Fact]
    public async Task SaveLoadClear_RoundTrip()
    {
        var store = new TokenSecureStore(_folder);
        var expires = new DateTimeOffset(2030, 1, 2, 3, 4, 5, TimeSpan.Zero);
        await store.SaveAsync(new PersistedSession { AccessToken = "at", RefreshToken = "rt", AccessTokenExpiresAtUtc = expires });

        var loaded = await new TokenSecureStore(_folder).LoadAsync();
        Assert.Equal(("at", "rt", expires), (loaded!.AccessToken, loaded.RefreshToken, loaded.AccessTokenExpiresAtUtc));

        await store.ClearAsync();
        Assert.Null(await store.LoadAsync());
    }

    [Fact]
    public async Task SavedFile_IsOwnerOnly_AndCorruptFileLoadsAsNoSession()
    {
        var store = new TokenSecureStore(_folder);
        await store.SaveAsync(new PersistedSession { AccessToken = "at" });
        var file = Path.Combine(Root, "session_store.dat");

        if (!OperatingSystem.IsWindows())
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(file));

        File.WriteAllText(file, "{not json");
        Assert.Null(await store.LoadAsync());
    }
}

/// <summary>Points the process's data folder at a new profile's, so it runs in the non-parallel collection.</summary>
[Collection("PeltetraAuth")]
public sealed class TokenSecureStoreNewProfileTests
{
    [Fact]
    public async Task NewProfile_SessionLiesUnderTheCreatedDataFolder_AndIsLoadedAgain()
    {
        var data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        var profile = Path.Combine(Path.GetTempPath(), "peltetra-new-profile-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(profile, "share"));
        try
        {
            await new TokenSecureStore().SaveAsync(new PersistedSession { AccessToken = "at" });

            Assert.Equal("at", (await new TokenSecureStore().LoadAsync())?.AccessToken);
            Assert.True(File.Exists(Path.Combine(profile, "share", "Peltetra", "session_store.dat")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            if (Directory.Exists(profile))
                Directory.Delete(profile, true);
        }
    }
}
