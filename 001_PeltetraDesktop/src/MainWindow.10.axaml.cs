/*
 * Builds the main window's daily usage view: it sets up session and blocker services and a
 * one-second timer, then loads today's data once the window opens. LoadUsageAsync reads today's
 * over-limit summary and turns its score into a label, colors and a bar height. It then totals
 * today's usage for each visible category group, first as expandable cards and then as ranked
 * horizontal bars. FormatTime renders every duration shown, and the builder methods create the
 * controls whose bindings read these values by property name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Microsoft.EntityFrameworkCore;
using Peltetra.Domain.Entities;
using Peltetra.Domain.Enums;
using Peltetra.Infrastructure.Data;
using Peltetra.Infrastructure.Services;

namespace Peltetra.Desktop;

public partial class MainWindow : Window
{
    // Track which apps are expanded in the current panel
    private readonly HashSet<string> _expanded = new();

    /// <summary>
    /// Wires services and the timer before anything is shown. Data loading waits for the Opened
    /// event, so the window exists before its labels and panels are filled.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        _session = new Peltetra.Auth.SessionService(LoadAuthOptions());
        _blockerService = new Services.DistractionBlockerService();
        _sessionTimer = new Avalonia.Threading.DispatcherTimer { Interval = System.TimeSpan.FromSeconds(1) };
        // The handler is attached here, but this constructor never starts the timer.
        _sessionTimer.Tick += OnSessionTimerTick;
        _sections = BuildSections();
        Opened += OnOpened;
    }

    private async void OnOpened(object? sender, System.EventArgs e)
    {
        // Puts the window at a fixed screen pixel position each time it opens, before the
        // asynchronous load begins.
        Position = new Avalonia.PixelPoint(1500, 40);
        await LoadUsageAsync();
    }

    /// <summary>
    /// Fills the score bar, the day label and both panels from the database in one pass. The "No
    /// data" branch returns early and hides both panels, so they stay empty on a day with no
    /// summary.
    /// </summary>
    private async Task LoadUsageAsync()
    {
        // One context serves every query below and is disposed when the method returns. The awaits
        // run one after another, which keeps this single context from running two operations at
        // once.
        using var db = new AppDbContext();
        var stats = new UsageCalculationService(db);
        var today = System.DateTime.Today;
        var summary = await stats.GetDailyOverLimitSummaryAsync(today);

        if (summary == null)
        {
            ScoreLabel.Text = "No data";
            ScoreColor = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Avalonia.Media.Color.Parse("#4A4A4A"));
            BarColor = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Avalonia.Media.Color.Parse("#4A4A4A"));
            BarHeight = 120;
            DayLabel.Text = $"{today:MMM d}";
            IndividualPanel.IsVisible = false;
            CategoryPanel.IsVisible = false;
            return;
        }

        // Gem icon
        if (summary.Score <= 26)
        {
            ScoreLabel.Text = "💎";
            var txColor = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Avalonia.Media.Color.Parse("#FFB74D"));
            ScoreColor = txColor;
            BarColor = txColor;
            BarHeight = 120;
        }
        else if (summary.Score >= 100)
        {
            ScoreLabel.Text = "😞";
            var barFullColor = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Avalonia.Media.Color.Parse("#F44336"));
            ScoreColor = barFullColor;
            BarColor = barFullColor;
            BarHeight = 120;
        }
        else
        {
            // Maps scores 27–99 onto a bar height from 0 to 120. For example, score 63 gives
            // excess 37, and 120 × 37 / 74 = 60, which reaches the red threshold. Score 50 gives
            // excess 24 and about 38.9, which stays orange.
            var excess = summary.Score - 26;
            var barH = System.Math.Min(120.0, 120.0 * excess / 74);
            var barColor = barH >= 60
                ? new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Avalonia.Media.Color.Parse("#F44336"))
                : new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Avalonia.Media.Color.Parse("#FF9800"));
            ScoreLabel.Text = $"{summary.Score}";
            ScoreColor = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Avalonia.Media.Colors.White);
            BarColor = barColor;
            BarHeight = barH;
        }

        DayLabel.Text = $"{today:MMM d}";

        // The window runs from midnight up to the next midnight, excluding it. A usage is counted
        // by its start time, even if it runs past midnight.
        var startOfDay = today.Date;
        var endOfDay = startOfDay.AddDays(1);

        // Per-category totals (visible groups only)
        var groupFilter = db.FilterUtility.ShowGroups(Peltetra.Domain.Enums.GroupType.Category);
        // Loads each visible category group together with its children, so the loops below can sum
        // per child without further queries.
        var visibleGroups = await db.Groups
            .Where(g => g.Type == Peltetra.Domain.Enums.GroupType.Category)
            .Where(groupFilter)
            .Include(g => g.Children)
            .ToListAsync();

        var allChildIds = visibleGroups.SelectMany(g => g.Children).Select(u => u.Id).ToHashSet();
        var catFilter = db.FilterUtility.ShowUsageByGroup(allChildIds);

        var allUsage = await db.Usages
            .Where(catFilter)
            .Where(u => u.StartTime >= startOfDay && u.StartTime < endOfDay)
            .ToListAsync();
        // Usages are keyed by their GroupId, which is looked up below by each child's Id. A child
        // with no usage today has no key and counts as 0.
        var usageById = allUsage.GroupBy(u => u.GroupId).ToDictionary(g => g.Key, g => g.ToList());

        // Each card sums all of its children's usage. Its Children sequence is a deferred Select,
        // computed again each time the view enumerates it.
        var indItems = new List<object>();
        foreach (var g in visibleGroups)
        {
            var secs = 0;
            foreach (var c in g.Children)
            {
                if (usageById.TryGetValue(c.Id, out var list))
                    secs += (int)list.Sum(u => u.Duration.TotalSeconds);
            }
            indItems.Add(new
            {
                ColorBrush = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Avalonia.Media.Color.Parse(g.ColorHex ?? "#c45c3a")),
                Name = g.DisplayName,
                TimeText = FormatTime(secs),
                Children = g.Children.Select(c =>
                {
                    var cSecs = usageById.TryGetValue(c.Id, out var cl) ? (int)cl.Sum(u => u.Duration.TotalSeconds) : 0;
                    return new { Name = c.DisplayName, TimeText = FormatTime(cSecs) };
                }),
                ChildrenCountText = $"{g.Children.Count} apps",
                TotalDuration = FormatTime(secs)
            });
        }
        // The panel is hidden when no visible category groups exist.
        IndividualPanel.IsVisible = indItems.Count > 0;
        IndividualCards.ItemsSource = indItems;

        // Ranked category bars
        var catTotals = new Dictionary<string, int>();
        // visibleGroups was already filtered to Category, so this list holds the same groups.
        var categoryGroups = visibleGroups.Where(g => g.Type == GroupType.Category).ToList();
        foreach (var cat in categoryGroups)
        {
            int catSecs = 0;
            foreach (var child in cat.Children)
            {
                usageById.TryGetValue(child.Id, out var childUsage);
                catSecs += childUsage?.Sum(x => (int)x.Duration.TotalSeconds) ?? 0;
            }
            // Totals are keyed by display name. Two groups sharing a name end up with one entry
            // holding the later group's total, and the First lookup below then picks the earlier
            // group's color.
            catTotals[cat.DisplayName] = catSecs;
        }

        var sortedCategories = catTotals
            .OrderByDescending(kvp => kvp.Value)
            .ToList();
        var catItems = new List<object>();
        // The minimum of 1 prevents division by zero on a day with no usage. In that case every
        // bar width comes out as 0.
        var dayTotal = System.Math.Max(1, catTotals.Values.Sum());
        // The list is already sorted by descending seconds, so the loop index gives the rank: the
        // largest category becomes "#1".
        for (int i = 0; i < sortedCategories.Count; i++)
        {
            var kvp = sortedCategories[i];
            var category = categoryGroups.First(g => g.DisplayName == kvp.Key);
            catItems.Add(new
            {
                Rank = $"#{i + 1}",
                CategoryName = kvp.Key,
                DurationLabel = FormatTime(kvp.Value),
                // The bar is the category's share of the day, in its color, as in the reports.
                BarColor = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Avalonia.Media.Color.Parse(category.ColorHex ?? "#c45c3a")),
                BarWidth = CategoryBarWidth * kvp.Value / dayTotal
            });
        }
        CategoryPanel.IsVisible = catItems.Count > 0;
        CategoryCards.ItemsSource = catItems;

        QuitButton.IsVisible = true;
    }

    /// <summary>
    /// Whole hours are shown with the leftover minutes, and remaining seconds are dropped. For
    /// example, 3725 s gives "1h 2m", 125 s gives "2m", and anything under 60 s, including 0, gives
    /// "0m".
    /// </summary>
    private static string FormatTime(int totalSeconds)
    {
        var ts = System.TimeSpan.FromSeconds(totalSeconds);
        if (ts.TotalHours >= 1)
            return $"{(int)ts.TotalHours}h {ts.Minutes}m";
        if (ts.TotalMinutes >= 1)
            return $"{(int)ts.TotalMinutes}m";
        return "0m";
    }

    /// <summary>
    /// Stops the two monitors and then ends the process with exit code 0, so no later window or
    /// shutdown handlers run.
    /// </summary>
    private void Quit_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Clean up before exiting
        FocusTracker.Stop();
        MediaPlaybackMonitor.Stop();
        System.Environment.Exit(0);
    }

    private partial class XamlViewBuilders
    {
        // Daily score with a vertical bar and the day label
        public static object BuildScoreBarView(IServiceProvider serviceProvider)
        {
            // The 72-wide column stacks the score, the bar track and the day label. All three read
            // ScoreLabel, ScoreColor, BarColor, BarHeight and DayLabel from the DataContext they
            // receive.
            var root = new StackPanel
            {
                Width = 72,
                HorizontalAlignment = HorizontalAlignment.Center,
                Spacing = 6
            };

            var scoreText = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            scoreText.Bind(TextBlock.TextProperty, new Binding("ScoreLabel"));
            scoreText.Bind(TextBlock.ForegroundProperty, new Binding("ScoreColor"));
            root.Children.Add(scoreText);

            // The track is 120 high, matching the cap used in LoadUsageAsync. A BarHeight from 0
            // to 120 therefore fills it upward from the bottom.
            var barTrack = new Border
            {
                Height = 120,
                Background = new ImmutableSolidColorBrush(Color.Parse("#252535")),
                CornerRadius = new CornerRadius(6),
                VerticalAlignment = VerticalAlignment.Bottom
            };
            // The fill gets its height and color only from bindings. Without a BarHeight value it
            // has no explicit height.
            var barFill = new Border
            {
                Name = "BarFill",
                CornerRadius = new CornerRadius(4),
                VerticalAlignment = VerticalAlignment.Bottom
            };
            barFill.Bind(Border.BackgroundProperty, new Binding("BarColor"));
            barFill.Bind(Layoutable.HeightProperty, new Binding("BarHeight"));
            barTrack.Child = barFill;
            root.Children.Add(barTrack);

            var dayText = new TextBlock
            {
                FontSize = 11,
                Foreground = new ImmutableSolidColorBrush(Color.Parse("#6C7086")),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            dayText.Bind(TextBlock.TextProperty, new Binding("DayLabel"));
            root.Children.Add(dayText);

            return root;
        }

        // Category name, duration and a horizontal bar
        public static object BuildCategoryRowView(IServiceProvider serviceProvider)
        {
            // Each row binds to CategoryName, DurationLabel, BarColor and BarWidth. These match
            // the item fields built for CategoryCards.
            var root = new StackPanel
            {
                Spacing = 5,
                Margin = new Thickness(0, 0, 0, 10)
            };

            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };

            var nameText = new TextBlock
            {
                FontSize = 13,
                Foreground = new ImmutableSolidColorBrush(Color.Parse("#CDD6F4"))
            };
            nameText.Bind(TextBlock.TextProperty, new Binding("CategoryName"));
            header.Children.Add(nameText);

            var durationText = new TextBlock
            {
                FontSize = 12,
                Foreground = new ImmutableSolidColorBrush(Color.Parse("#6C7086"))
            };
            Grid.SetColumn(durationText, 1);
            durationText.Bind(TextBlock.TextProperty, new Binding("DurationLabel"));
            header.Children.Add(durationText);

            root.Children.Add(header);

            var barTrack = new Border
            {
                Height = 8,
                Background = new ImmutableSolidColorBrush(Color.Parse("#252535")),
                CornerRadius = new CornerRadius(4)
            };
            // The fill is left-aligned inside a track of the same height, so BarWidth shows as a
            // share of the track growing from the left.
            var barFill = new Border
            {
                Height = 8,
                CornerRadius = new CornerRadius(4),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            barFill.Bind(Border.BackgroundProperty, new Binding("BarColor"));
            barFill.Bind(Layoutable.WidthProperty, new Binding("BarWidth"));
            barTrack.Child = barFill;
            root.Children.Add(barTrack);

            return root;
        }

        // Rank, app name and total duration on a card
        public static object BuildRankedAppView(IServiceProvider serviceProvider)
        {
            // The card binds Rank, AppName and TotalDuration from its item. The rank sits in a
            // fixed 24-wide column, and long app names are cut off with an ellipsis.
            var root = new Border
            {
                Background = new ImmutableSolidColorBrush(Color.Parse("#313244")),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 8, 12, 8),
                Margin = new Thickness(0, 0, 0, 4)
            };

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("24,*,Auto")
            };

            var rankText = new TextBlock
            {
                FontSize = 12,
                FontWeight = FontWeight.Bold,
                Foreground = new ImmutableSolidColorBrush(Color.Parse("#6C7086")),
                VerticalAlignment = VerticalAlignment.Center
            };
            rankText.Bind(TextBlock.TextProperty, new Binding("Rank"));
            grid.Children.Add(rankText);

            var appText = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(Color.Parse("#CDD6F4")),
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(appText, 1);
            appText.Bind(TextBlock.TextProperty, new Binding("AppName"));
            grid.Children.Add(appText);

            var durationText = new TextBlock
            {
                FontSize = 12,
                Foreground = new ImmutableSolidColorBrush(Color.Parse("#FAB387")),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(durationText, 2);
            durationText.Bind(TextBlock.TextProperty, new Binding("TotalDuration"));
            grid.Children.Add(durationText);

            root.Child = grid;

            return root;
        }
    }
}
