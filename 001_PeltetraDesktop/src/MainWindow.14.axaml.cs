/*
 * Builds two list-item views in code rather than markup: a profile card and a contact focus row.
 * Each method creates Avalonia controls with fixed colors and sizes and binds their text by
 * property name to whatever data context the returned control receives, so it sets no data itself.
 * Neither method uses its serviceProvider argument. The result is returned as object and is the
 * root control of the view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Interactivity;
using Peltetra.Auth;
using Peltetra.Infrastructure;
using System;
using System.Text.Json;

namespace Peltetra.Desktop;

public partial class MainWindow : Window
{
    private partial class XamlViewBuilders
    {
        /// <summary>
        /// Lays a medal, a round avatar showing an initial, email and active-days text, an
        /// average-score pill and total hours across one five-column grid inside a rounded border.
        /// </summary>
        public static object BuildProfileCard(IServiceProvider serviceProvider)
        {
            var card = new Border
            {
                Background = Brush.Parse("#FF13131F"),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 12),
                Margin = new Thickness(0, 0, 0, 4)
            };

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto,Auto")
            };
            card.Child = grid;

            var medal = new TextBlock
            {
                FontSize = 20,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0),
                Width = 28
            };
            // Bindings are string paths resolved at runtime against the data context, so a renamed
            // or missing property leaves the text empty instead of failing at compile time.
            medal.Bind(TextBlock.TextProperty, new Binding("Medal"));
            // With no Grid.SetColumn call the medal stays in column 0, and its fixed width of 28
            // keeps the avatar at the same offset on every card, since each card has its own grid.
            grid.Children.Add(medal);

            // A corner radius of 17, half of the 34 width and height, turns the border into a
            // circle.
            var avatar = new Border
            {
                Width = 34,
                Height = 34,
                CornerRadius = new CornerRadius(17),
                Background = Brush.Parse("#FF313244"),
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(avatar, 1);
            var initial = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.Bold,
                Foreground = Brush.Parse("#FFCDD6F4"),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            initial.Bind(TextBlock.TextProperty, new Binding("Initial"));
            avatar.Child = initial;
            grid.Children.Add(avatar);

            var details = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 2
            };
            // Email and active-days text stack vertically in the one flexible column, two pixels
            // apart.
            Grid.SetColumn(details, 2);
            var email = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                Foreground = Brush.Parse("#FFCDD6F4"),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            email.Bind(TextBlock.TextProperty, new Binding("Email"));
            details.Children.Add(email);
            var activeDays = new TextBlock
            {
                FontSize = 11,
                Foreground = Brush.Parse("#FF6C7086")
            };
            activeDays.Bind(TextBlock.TextProperty, new Binding("ActiveDaysText"));
            details.Children.Add(activeDays);
            grid.Children.Add(details);

            var scorePill = new Border
            {
                Background = Brush.Parse("#FF1A2A1A"),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 3),
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // Column 3 holds the score pill; its right margin of 10 separates it from the hours in
            // column 4.
            Grid.SetColumn(scorePill, 3);
            var avgScore = new TextBlock
            {
                FontSize = 12,
                FontWeight = FontWeight.Bold,
                Foreground = Brush.Parse("#FFA6E3A1")
            };
            avgScore.Bind(TextBlock.TextProperty, new Binding("AvgScoreText"));
            scorePill.Child = avgScore;
            grid.Children.Add(scorePill);

            var totalHours = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                Foreground = Brush.Parse("#FF89DCEB"),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(totalHours, 4);
            totalHours.Bind(TextBlock.TextProperty, new Binding("TotalHoursText"));
            grid.Children.Add(totalHours);

            return card;
        }

        /// <summary>
        /// Builds a two-column row: the email fills the star column and trims when long, and the
        /// focus text sits at its natural width on the right.
        /// </summary>
        public static object BuildContactFocusRow(IServiceProvider serviceProvider)
        {
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(0, 0, 0, 2)
            };

            var email = new TextBlock
            {
                FontSize = 12,
                Foreground = Brush.Parse("#FFA6ADC8"),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            email.Bind(TextBlock.TextProperty, new Binding("Email"));
            // The email stays in column 0 by default.
            row.Children.Add(email);

            var focus = new TextBlock
            {
                FontSize = 12,
                Foreground = Brush.Parse("#FF89DCEB"),
                FontWeight = FontWeight.SemiBold
            };
            Grid.SetColumn(focus, 1);
            focus.Bind(TextBlock.TextProperty, new Binding("FocusText"));
            row.Children.Add(focus);

            return row;
        }
    }
}
