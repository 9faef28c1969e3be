/*
 * Builds in code the visual tree for one member row: a rounded card holding a four-column grid of
 * badge, text stack, score circle and side labels. Each control is created and styled, given a
 * column with Grid.SetColumn where needed, then added to its parent. Nothing here reads row data
 * directly. Texts and two backgrounds bind by property name, so values come from whatever
 * DataContext the card inherits once it is placed. Each call returns a new tree with its own
 * brushes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Peltetra.Desktop {
    public partial class MainWindow {
        // Card for one member row. The grid has four columns:
        //   0 = initial badge        (Auto)
        //   1 = email, role, status  (Star, takes the slack)
        //   2 = score circle         (Auto)
        //   3 = focus + today labels (Auto)
        // Every text and the two fills bind to the row's data context.
        private static Border BuildMemberCard() {
            // One brush object is shared by every light-coloured text in this card; being
            // immutable, it can sit on several controls without one changing the others.
            var lightText = new ImmutableSolidColorBrush(0xFFCDD6F4u);

            var card = new Border {
                Background = new ImmutableSolidColorBrush(0xFF13131Fu),
                CornerRadius = new CornerRadius(10, 10, 10, 10),
                Padding = new Thickness(16, 12, 16, 12),
                Margin = new Thickness(0, 0, 0, 8),
            };

            // The star column takes whatever width the three Auto columns leave, which pushes the
            // score circle and side labels against the right edge.
            var grid = new Grid {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            };
            card.Child = grid;

            // Initial badge.
            var identityBadge = new Border {
                Width = 36,
                Height = 36,
                CornerRadius = new CornerRadius(18, 18, 18, 18),
                Background = new ImmutableSolidColorBrush(0xFF313244u),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 14, 0),
            };
            // No Grid.SetColumn call is made for the badge, so it stays in the default column 0.
            // Its radius of 18 is half its 36 size, which draws it as a circle.
            grid.Children.Add(identityBadge);

            var brandLetter = new TextBlock {
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                Foreground = lightText,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Binding paths are plain strings looked up at run time, so renaming the property on
            // the row type breaks this text without any compile error.
            brandLetter.Bind(TextBlock.TextProperty, new Binding("Initial"));
            identityBadge.Child = brandLetter;

            // Email + role pill over the status line.
            var titleSection = new StackPanel {
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 3,
            };
            // Only the Star column can shrink, so long emails get squeezed here rather than
            // pushing the right-hand columns off the card.
            Grid.SetColumn(titleSection, 1);
            grid.Children.Add(titleSection);

            var titleRow = new StackPanel {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            };
            titleSection.Children.Add(titleRow);

            var titleText = new TextBlock {
                FontSize = 14,
                FontWeight = FontWeight.SemiBold,
                Foreground = lightText,
            };
            titleText.Bind(TextBlock.TextProperty, new Binding("Email"));
            titleRow.Children.Add(titleText);

            var badge = new Border {
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                Padding = new Thickness(6, 2, 6, 2),
            };
            // The pill has no fixed fill; its colour comes entirely from the bound RoleBg value.
            badge.Bind(Border.BackgroundProperty, new Binding("RoleBg"));
            titleRow.Children.Add(badge);

            var authRole = new TextBlock {
                FontSize = 10,
                FontWeight = FontWeight.Bold,
                Foreground = lightText,
                LetterSpacing = 0.5,
            };
            authRole.Bind(TextBlock.TextProperty, new Binding("RoleLabel"));
            badge.Child = authRole;

            var statusLine = new TextBlock {
                FontSize = 12,
                Foreground = new ImmutableSolidColorBrush(0xFF6C7086u),
            };
            statusLine.Bind(TextBlock.TextProperty, new Binding("StatusText"));
            titleSection.Children.Add(statusLine);

            // Score circle.
            var authCell = new Border {
                Width = 52,
                Height = 52,
                CornerRadius = new CornerRadius(26, 26, 26, 26),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0),
            };
            // The 26 radius is half the 52 size, so this cell renders as a circle like the initial
            // badge.
            Grid.SetColumn(authCell, 2);
            // As with the role pill, the circle's fill is bound, so the row supplies a brush per
            // score.
            authCell.Bind(Border.BackgroundProperty, new Binding("ScoreBg"));
            grid.Children.Add(authCell);

            var authScore = new TextBlock {
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                Foreground = lightText,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The score arrives already formatted as text; no number formatting happens in this
            // view.
            authScore.Bind(TextBlock.TextProperty, new Binding("ScoreText"));
            authCell.Child = authScore;

            // Focus + today labels.
            var auxiliaryPanel = new StackPanel {
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 2,
            };
            // Column 3 is Auto-sized, so the wider of the focus and today labels sets its width.
            Grid.SetColumn(auxiliaryPanel, 3);
            grid.Children.Add(auxiliaryPanel);

            var focusText = new TextBlock {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(0xFF89DCEBu),
            };
            focusText.Bind(TextBlock.TextProperty, new Binding("FocusText"));
            auxiliaryPanel.Children.Add(focusText);

            var todayText = new TextBlock {
                FontSize = 11,
                Foreground = new ImmutableSolidColorBrush(0xFF45475Au),
            };
            todayText.Bind(TextBlock.TextProperty, new Binding("TodayLabel"));
            auxiliaryPanel.Children.Add(todayText);

            // Bindings only resolve once the returned card has a DataContext, either set directly
            // or inherited from the list it is placed in.
            return card;
        }
    }
}
