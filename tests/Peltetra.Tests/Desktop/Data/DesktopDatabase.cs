using Microsoft.Data.Sqlite;
using Xunit;

namespace Peltetra.Tests.Desktop.Data;

/// <summary>
/// Tests that open AppDbContext join this collection, so they run one after another on the one
/// temporary database that TestApp points the whole run at.
/// </summary>
[CollectionDefinition(Name)]
public sealed class DesktopDatabaseCollection : ICollectionFixture<DesktopDatabaseFixture>
{
    public const string Name = "Desktop database";
}

public sealed class DesktopDatabaseFixture : IDisposable
{
    public void Dispose() => SqliteConnection.ClearAllPools();
}
