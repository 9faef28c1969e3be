using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Peltetra.Domain.Entities;
using Peltetra.Domain.Enums;

namespace Peltetra.Infrastructure.Data;

/// <summary>
/// The local SQLite database at LocalApplicationData/Peltetra/peltetra.db. Each caller opens and
/// disposes its own context; the first one in a process creates the schema and seeds the
/// categories, later ones skip that.
/// </summary>
public class AppDbContext : DbContext
{
    /// <summary>
    /// The seeded categories, by the name an app record stores in AppCategory.
    /// </summary>
    private static readonly (string Name, string Color)[] Categories =
    {
        ("Focus", "#A6E3A1"),
        ("Distraction", "#F38BA8"),
        ("Neutral", "#89B4FA"),
        ("Idle", "#6C7086")
    };

    private static readonly object SchemaLock = new();
    private static bool _schemaReady;

    public DbSet<Integration> Integrations { get; set; } = null!;
    public DbSet<Project> Projects { get; set; } = null!;
    public DbSet<TaskItem> TaskItems { get; set; } = null!;
    public DbSet<Note> Notes { get; set; } = null!;
    public DbSet<ReminderItem> ReminderItems { get; set; } = null!;
    public DbSet<Session> Sessions { get; set; } = null!;
    public DbSet<AppUsageRecord> AppUsageRecords { get; set; } = null!;
    public DbSet<Group> Groups { get; set; } = null!;

    /// <summary>
    /// The same set as AppUsageRecords under the name the usage summary reads.
    /// </summary>
    public DbSet<AppUsageRecord> Usages => AppUsageRecords;

    public FilterUtility FilterUtility { get; } = new();

    public AppDbContext()
    {
        // Concurrent first uses (the tracker's timer and the window) wait here, so the schema is
        // created and seeded by one of them only.
        lock (SchemaLock)
        {
            if (_schemaReady)
                return;

            Database.EnsureCreated();
            SeedCategories();
            _schemaReady = true;
        }
    }

    /// <summary>
    /// The file under LocalApplicationData (on Linux $XDG_DATA_HOME, else ~/.local/share), read on
    /// every new context.
    /// </summary>
    public static string DatabasePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        "Peltetra",
        "peltetra.db");

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        var path = DatabasePath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        optionsBuilder.UseSqlite(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Group>()
            .HasMany(g => g.Children)
            .WithOne()
            .HasForeignKey(g => g.ParentId);

        modelBuilder.Entity<AppUsageRecord>()
            .HasOne<Group>()
            .WithMany()
            .HasForeignKey(u => u.GroupId);
    }

    /// <summary>
    /// Returns the app's group, creating it under the named category when the app is new. An app
    /// already known keeps the category it has, whatever is passed.
    /// </summary>
    public Group GetOrCreateAppGroup(string appName, string category = "Neutral")
    {
        var app = Groups.FirstOrDefault(g => g.Type == GroupType.App && g.DisplayName == appName);
        if (app != null)
            return app;

        var parent = Groups.First(g => g.Type == GroupType.Category && g.DisplayName == category);
        app = new Group { DisplayName = appName, Type = GroupType.App, ColorHex = parent.ColorHex, ParentId = parent.Id };
        Groups.Add(app);
        SaveChanges();
        return app;
    }

    /// <summary>
    /// Adds each of the four categories that is missing, so a database from an earlier run is left
    /// as it is.
    /// </summary>
    private void SeedCategories()
    {
        foreach (var (name, color) in Categories)
        {
            if (!Groups.Any(g => g.Type == GroupType.Category && g.DisplayName == name))
                Groups.Add(new Group { DisplayName = name, Type = GroupType.Category, ColorHex = color });
        }

        SaveChanges();
    }
}
