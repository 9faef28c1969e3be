/*
 * Builds the controls for one reminder or note row in code rather than markup. Each row is a
 * three-column grid holding an emoji icon, two lines of bound text, and a pair of edit and remove
 * buttons, all inside a rounded dark card. The text and the button tags are bindings, so a row
 * shows its data only once it has a data context with the named properties. The click handlers
 * passed in are attached to every row built from the same method.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using VAlignment = Avalonia.Layout.VerticalAlignment;

namespace Peltetra.Desktop;

public partial class MainWindow : Window
{
    private Control BuildReminderItem()
    {
        // Auto,*,Auto sizes the icon and buttons to their content and gives the rest of the width
        // to the text. The icon gets no Grid.SetColumn, so it lands in column 0.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        grid.Children.Add(new TextBlock
        {
            Text = "🔔",
            FontSize = 15,
            VerticalAlignment = VAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0)
        });
        grid.Children.Add(BuildItemText("Message", "FireAtText"));
        grid.Children.Add(BuildItemActions(OnEditReminder, OnCancelReminder));
        return BuildItemCard(grid);
    }

    private Control BuildNoteItem()
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        // The reminder icon is centered, but this one is top-aligned with a 2-pixel nudge. That
        // keeps it beside the first line when wrapped note content runs over several lines.
        grid.Children.Add(new TextBlock
        {
            Text = "📝",
            FontSize = 15,
            VerticalAlignment = VAlignment.Top,
            Margin = new Thickness(0, 2, 12, 0)
        });
        grid.Children.Add(BuildItemText("Content", "UpdatedText"));
        grid.Children.Add(BuildItemActions(OnEditNote, OnDeleteNote));
        return BuildItemCard(grid);
    }

    private static Border BuildItemCard(Control content)
    {
        return new Border
        {
            Background = new ImmutableSolidColorBrush(0xFF181825),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(14, 10, 14, 10),
            Margin = new Thickness(0, 0, 0, 6),
            Child = content
        };
    }

    private static StackPanel BuildItemText(string primaryPath, string secondaryPath)
    {
        var panel = new StackPanel { VerticalAlignment = VAlignment.Center };
        // Column 1 is the star column, so the primary text wraps within the width left over by the
        // icon and buttons.
        Grid.SetColumn(panel, 1);

        var primary = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            Foreground = new ImmutableSolidColorBrush(0xFFCDD6F4),
            TextWrapping = TextWrapping.Wrap
        };
        primary.Bind(TextBlock.TextProperty, new Binding(primaryPath));
        panel.Children.Add(primary);

        var secondary = new TextBlock
        {
            FontSize = 12,
            Foreground = new ImmutableSolidColorBrush(0xFF89DCEB),
            Margin = new Thickness(0, 3, 0, 0)
        };
        secondary.Bind(TextBlock.TextProperty, new Binding(secondaryPath));
        panel.Children.Add(secondary);

        return panel;
    }

    private static StackPanel BuildItemActions(EventHandler<RoutedEventArgs> onEdit, EventHandler<RoutedEventArgs> onRemove)
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VAlignment.Center
        };
        // Column 2 is the trailing Auto column, so the buttons keep their fixed size however long
        // the text is.
        Grid.SetColumn(panel, 2);
        panel.Children.Add(BuildItemButton("✎", 0xFF89DCEB, onEdit));
        panel.Children.Add(BuildItemButton("✕", 0xFF6C7086, onRemove));
        return panel;
    }

    private static Button BuildItemButton(string glyph, uint foreground, EventHandler<RoutedEventArgs> onClick)
    {
        // The background's alpha byte is 00, which makes it transparent so that only the glyph
        // shows.
        var button = new Button
        {
            Content = glyph,
            Width = 28,
            Height = 28,
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            Foreground = new ImmutableSolidColorBrush(foreground),
            BorderThickness = new Thickness(0),
            FontSize = 13
        };
        // Tag carries the row's IdString, so a handler shared by all rows can tell which item was
        // clicked by reading it from the sender button.
        button.Bind(Control.TagProperty, new Binding("IdString"));
        button.Click += onClick;
        return button;
    }
}
