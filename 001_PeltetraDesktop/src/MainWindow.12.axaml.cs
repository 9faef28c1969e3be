/*
 * Builds an Avalonia control tree in code for one card showing a project's bound details and two
 * action buttons. The bindings name no source, so they resolve against whatever DataContext the
 * card inherits where it is placed. Both buttons route their clicks to handlers on the owning
 * MainWindow. Each button also binds a value into its Tag, so the handler can see, through the
 * sender, which item was clicked.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Peltetra.Desktop;

public partial class MainWindow : Window
{
    private partial class XamlViewBuilders
    {
        // Project header card: title, status badge and creation date, with the open/focus buttons on the right.
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            // Finds the owning MainWindow through the XAML root-object service; if the root is
            // some other type, the cast throws an InvalidCastException before any control is
            // built.
            var root = (MainWindow)((IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider))!).RootObject;

            var card = new Border
            {
                Background = new ImmutableSolidColorBrush(0xFF313244),
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(15),
                CornerRadius = new CornerRadius(8)
            };

            // The star column takes all the width the buttons leave over for the text, and the
            // auto column shrinks to fit the buttons.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                }
            };
            card.Child = grid;

            var infoPanel = new StackPanel();
            // No column is set here, so the info panel defaults to column 0, the stretching one.
            grid.Children.Add(infoPanel);

            var titleText = new TextBlock
            {
                Foreground = new ImmutableSolidColorBrush(0xFFCDD6F4),
                FontSize = 16,
                FontWeight = FontWeight.SemiBold
            };
            // A path-only binding reads Title from the inherited DataContext; if that object has
            // no such property, the text just stays empty.
            titleText.Bind(TextBlock.TextProperty, new Binding("Title"));
            infoPanel.Children.Add(titleText);

            var metaPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 5, 0, 0),
                Spacing = 10
            };
            infoPanel.Children.Add(metaPanel);

            // The badge background is a fixed green whatever StatusText says; only its text is
            // bound.
            var statusBadge = new Border
            {
                Background = new ImmutableSolidColorBrush(0xFFA6E3A1),
                Padding = new Thickness(8, 2, 8, 2),
                CornerRadius = new CornerRadius(4)
            };
            metaPanel.Children.Add(statusBadge);

            var statusText = new TextBlock
            {
                Foreground = new ImmutableSolidColorBrush(0xFF1E1E2E),
                FontSize = 11,
                FontWeight = FontWeight.Bold
            };
            statusText.Bind(TextBlock.TextProperty, new Binding("StatusText"));
            statusBadge.Child = statusText;

            var createdText = new TextBlock
            {
                Foreground = new ImmutableSolidColorBrush(0xFF6C7086),
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            };
            createdText.Bind(TextBlock.TextProperty, new Binding("CreatedText"));
            metaPanel.Children.Add(createdText);

            var actionsPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10
            };
            // Column 1 is the auto-sized column, which keeps the buttons at the card's right edge.
            Grid.SetColumn(actionsPanel, 1);
            grid.Children.Add(actionsPanel);

            // An alpha byte of 00 makes the background fully transparent, so only the blue label
            // text shows.
            var openButton = new Button
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                Foreground = new ImmutableSolidColorBrush(0xFF89B4FA),
                BorderThickness = new Thickness(0)
            };
            openButton.Bind(ContentControl.ContentProperty, new Binding("OpenLabel"));
            // Tag carries the item's ExternalUrl, so OpenExternal_Click can read it from the
            // button that raised the event.
            openButton.Bind(Control.TagProperty, new Binding("ExternalUrl"));
            openButton.Click += root.OpenExternal_Click;
            actionsPanel.Children.Add(openButton);

            var focusButton = new Button
            {
                Background = new ImmutableSolidColorBrush(0xFFA6E3A1),
                Foreground = new ImmutableSolidColorBrush(0xFF1E1E2E),
                Padding = new Thickness(15, 5, 15, 5),
                BorderThickness = new Thickness(0)
            };
            focusButton.Bind(ContentControl.ContentProperty, new Binding("FocusLabel"));
            // Tag carries the item's Id, so Focus_Click can tell which card's button was pressed.
            focusButton.Bind(Control.TagProperty, new Binding("Id"));
            focusButton.Click += root.Focus_Click;
            actionsPanel.Children.Add(focusButton);

            // The Border is the single root handed back to the caller; everything above hangs
            // beneath it.
            return card;
        }
    }
}
