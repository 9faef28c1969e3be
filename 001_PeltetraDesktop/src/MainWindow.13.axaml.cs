/*
 * Builds in code the visual tree for one user row of the dashboard: a rounded card holding a
 * three-column grid with an avatar on the left, a stack of text in the middle and a score stack on
 * the right. Every changing value, such as the avatar colour, initial, email, labels, score and
 * focus, comes from a string Binding resolved against the row's DataContext, so one builder serves
 * any item. The fixed colours are opaque ARGB brushes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
namespace Peltetra.Desktop;
// Window del dashboard, collegata a MainWindow.axaml.
public partial class MainWindow : Window
{
    private partial class XamlViewBuilders
    {
        // Riga di un utente: avatar con iniziale e pallino di stato, email con etichetta, riga di stato, punteggio e focus.
        public static object BuildContent2(IServiceProvider serviceProvider)
        {
            // Only the bottom margin is set, so stacked cards get 6 pixels between them without
            // indenting the sides.
            var card = new Border
            {
                Background = new ImmutableSolidColorBrush(0xFF13131Fu),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 0, 0, 6)
            };

            // With "Auto,*,Auto", the avatar and score columns take their natural width and the
            // middle column gets all the remaining space.
            var layout = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
            };
            card.Child = layout;

            // Avatar con iniziale e pallino di stato
            var avatar = new Grid
            {
                Width = 40,
                Height = 40,
                Margin = new Thickness(0, 0, 12, 0)
            };
            layout.Children.Add(avatar);

            // A corner radius of 20 on a 40 by 40 border is half its side, which turns the square
            // into a circle.
            var avatarCircle = new Border
            {
                CornerRadius = new CornerRadius(20),
                Width = 40,
                Height = 40
            };
            // Binding paths are plain strings checked only at runtime; a name the DataContext
            // lacks leaves the property at its default instead of failing the build.
            avatarCircle.Bind(Border.BackgroundProperty, new Binding("AvatarBg"));
            avatar.Children.Add(avatarCircle);

            var initial = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.Bold,
                Foreground = new ImmutableSolidColorBrush(0xFFCDD6F4u),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            initial.Bind(TextBlock.TextProperty, new Binding("Initial"));
            avatarCircle.Child = initial;

            // The circle and the dot share the 40 by 40 grid with no row or column, so they
            // overlap. Bottom-right alignment plus the -1 margins push the dot one pixel past the
            // avatar's corner.
            var statusDot = new Ellipse
            {
                Width = 12,
                Height = 12,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, -1, -1)
            };
            statusDot.Bind(Shape.FillProperty, new Binding("StatusDot"));
            avatar.Children.Add(statusDot);

            // Email, etichetta di attività e riga di stato
            var info = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 3
            };
            // Without this call the panel would default to column 0 and sit on top of the avatar.
            Grid.SetColumn(info, 1);
            layout.Children.Add(info);

            var header = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6
            };
            info.Children.Add(header);

            var email = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(0xFFCDD6F4u)
            };
            email.Bind(TextBlock.TextProperty, new Binding("Email"));
            header.Children.Add(email);

            var activeLabel = new TextBlock
            {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center
            };
            activeLabel.Bind(TextBlock.TextProperty, new Binding("ActiveLabel"));
            activeLabel.Bind(TextBlock.ForegroundProperty, new Binding("ActiveLabelColor"));
            header.Children.Add(activeLabel);

            // A MaxWidth of 320 with CharacterEllipsis cuts long status text short with an
            // ellipsis instead of widening the middle column.
            var statusLine = new TextBlock
            {
                FontSize = 12,
                Foreground = new ImmutableSolidColorBrush(0xFF6C7086u),
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 320
            };
            statusLine.Bind(TextBlock.TextProperty, new Binding("StatusLine"));
            info.Children.Add(statusLine);

            // Punteggio e focus a destra
            var score = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 2
            };
            Grid.SetColumn(score, 2);
            layout.Children.Add(score);

            var scoreText = new TextBlock
            {
                FontSize = 18,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            scoreText.Bind(TextBlock.TextProperty, new Binding("ScoreText"));
            // The foreground is bound as well as the text, so each row can colour its score from
            // ScoreColor.
            scoreText.Bind(TextBlock.ForegroundProperty, new Binding("ScoreColor"));
            score.Children.Add(scoreText);

            var focusText = new TextBlock
            {
                FontSize = 11,
                Foreground = new ImmutableSolidColorBrush(0xFF45475Au),
                HorizontalAlignment = HorizontalAlignment.Right
            };
            focusText.Bind(TextBlock.TextProperty, new Binding("FocusText"));
            score.Children.Add(focusText);

            // Only the card is returned. The rest of the tree is already attached below it through
            // Child and Children.
            return card;
        }
    }
}
