/*
 * Builds, in code, a card view for one bound item: a rounded Border holding a two-column Grid,
 * with name and time-range text stacked on the left and a category badge beside duration text on
 * the right. The builders set no data themselves; every text is bound by path to whatever
 * DataContext the returned control receives. BuildPrimaryView and BuildSecondaryView construct the
 * same tree with the same values, so a layout or brush change made in one must be repeated in the
 * other to keep them alike.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Peltetra.Desktop
{
    public partial class MainWindow : Window
    {
        private partial class XamlViewBuilders
        {
            /// <summary>
            /// Creates a new control tree on each call and returns its root Border typed as object,
            /// so no control instance is shared between two items.
            /// </summary>
            public static object BuildPrimaryView(IServiceProvider serviceProvider)
            {
                // The 5-unit bottom margin is the card's only margin, leaving a gap below each
                // card when cards are stacked and none above or at the sides.
                var root = new Border
                {
                    Background = new ImmutableSolidColorBrush(4281414212u),
                    CornerRadius = new CornerRadius(8, 8, 8, 8),
                    Padding = new Thickness(15, 10, 15, 10),
                    Margin = new Thickness(0, 0, 0, 5)
                };

                // Column 1 is sized to its content first, and column 0 takes the rest; a 400-wide
                // grid with a 120-wide detail panel gives the info panel 280.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                    }
                };
                root.Child = grid;

                var infoPanel = new StackPanel();
                // No Grid.SetColumn call is made here, so the panel stays in the default column 0.
                grid.Children.Add(infoPanel);

                var appName = new TextBlock
                {
                    FontSize = 15,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = new ImmutableSolidColorBrush(4291679988u)
                };
                // The Binding names no Source, so the AppName path resolves against the
                // DataContext this TextBlock inherits from the card.
                appName.Bind(TextBlock.TextProperty, new Binding("AppName"));
                infoPanel.Children.Add(appName);

                var timeRange = new TextBlock
                {
                    FontSize = 12,
                    Foreground = new ImmutableSolidColorBrush(4285296774u)
                };
                timeRange.Bind(TextBlock.TextProperty, new Binding("TimeRange"));
                infoPanel.Children.Add(timeRange);

                var detailPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    VerticalAlignment = VerticalAlignment.Center,
                    Spacing = 10
                };
                // The Auto column keeps the detail panel at its natural width against the right
                // edge, while long text on the left only narrows column 0.
                Grid.SetColumn(detailPanel, 1);
                grid.Children.Add(detailPanel);

                var categoryBadge = new Border
                {
                    Background = new ImmutableSolidColorBrush(4282730330u),
                    CornerRadius = new CornerRadius(4, 4, 4, 4),
                    Padding = new Thickness(6, 2, 6, 2)
                };
                // Children of a horizontal StackPanel appear in the order they are added, so the
                // badge sits left of the duration, 10 units apart.
                detailPanel.Children.Add(categoryBadge);

                var category = new TextBlock
                {
                    FontSize = 10,
                    Foreground = new ImmutableSolidColorBrush(4289113544u)
                };
                category.Bind(TextBlock.TextProperty, new Binding("Category"));
                // A Border takes a single Child, so the category text is assigned rather than
                // added to a collection.
                categoryBadge.Child = category;

                var duration = new TextBlock
                {
                    FontSize = 14,
                    Foreground = new ImmutableSolidColorBrush(4289113544u),
                    VerticalAlignment = VerticalAlignment.Center
                };
                // The duration string is read as given from DurationText; nothing here derives it
                // from TimeRange.
                duration.Bind(TextBlock.TextProperty, new Binding("DurationText"));
                detailPanel.Children.Add(duration);

                return root;
            }

            /// <summary>
            /// Matches BuildPrimaryView step for step, with identical sizes, brushes and binding
            /// paths, so both builders produce the same card.
            /// </summary>
            public static object BuildSecondaryView(IServiceProvider serviceProvider)
            {
                var root = new Border
                {
                    Background = new ImmutableSolidColorBrush(4281414212u),
                    CornerRadius = new CornerRadius(8, 8, 8, 8),
                    Padding = new Thickness(15, 10, 15, 10),
                    Margin = new Thickness(0, 0, 0, 5)
                };

                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                    }
                };
                root.Child = grid;

                var infoPanel = new StackPanel();
                grid.Children.Add(infoPanel);

                var appName = new TextBlock
                {
                    FontSize = 15,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = new ImmutableSolidColorBrush(4291679988u)
                };
                appName.Bind(TextBlock.TextProperty, new Binding("AppName"));
                infoPanel.Children.Add(appName);

                var timeRange = new TextBlock
                {
                    FontSize = 12,
                    Foreground = new ImmutableSolidColorBrush(4285296774u)
                };
                timeRange.Bind(TextBlock.TextProperty, new Binding("TimeRange"));
                infoPanel.Children.Add(timeRange);

                var detailPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    VerticalAlignment = VerticalAlignment.Center,
                    Spacing = 10
                };
                // As in the primary view, this puts the badge and duration in the Auto column on
                // the right.
                Grid.SetColumn(detailPanel, 1);
                grid.Children.Add(detailPanel);

                var categoryBadge = new Border
                {
                    Background = new ImmutableSolidColorBrush(4282730330u),
                    CornerRadius = new CornerRadius(4, 4, 4, 4),
                    Padding = new Thickness(6, 2, 6, 2)
                };
                detailPanel.Children.Add(categoryBadge);

                var category = new TextBlock
                {
                    FontSize = 10,
                    Foreground = new ImmutableSolidColorBrush(4289113544u)
                };
                category.Bind(TextBlock.TextProperty, new Binding("Category"));
                categoryBadge.Child = category;

                var duration = new TextBlock
                {
                    FontSize = 14,
                    Foreground = new ImmutableSolidColorBrush(4289113544u),
                    VerticalAlignment = VerticalAlignment.Center
                };
                // Binds to the same DurationText path as the primary view, so both cards show the
                // same duration for the same data.
                duration.Bind(TextBlock.TextProperty, new Binding("DurationText"));
                detailPanel.Children.Add(duration);

                return root;
            }
        }
    }
}
