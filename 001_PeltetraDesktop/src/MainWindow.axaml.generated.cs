/*
 * Builds two item-template visuals in code, each a rounded Border card wrapping a Grid whose
 * children get their content from string-path bindings against the row's data context. Build_10
 * lays out a status row: a coloured dot, a main line and a secondary line stacked in the middle,
 * and a right-aligned duration. Build_11 lays out a project row: name, description and task count
 * on the left, then a detail button and a delete button. Only Build_11 reads the service provider,
 * which it needs to reach the root object that supplies the button click handlers.
 */
#pragma warning disable
#nullable disable

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Peltetra.Desktop;

/// <summary>
/// Defines the <see cref="MainWindow" />
/// </summary>
public partial class MainWindow : Avalonia.Controls.Window
{
    private partial class XamlClosure_1
    {
        /// <summary>
        /// The serviceProvider argument is not used here, because this card has no event handlers
        /// and needs nothing beyond its own bindings.
        /// </summary>
        public static object Build_10(System.IServiceProvider serviceProvider)
        {
            var card = new Border
            {
                Background = new ImmutableSolidColorBrush(4281414212u),
                CornerRadius = new CornerRadius(10, 10, 10, 10),
                Padding = new Thickness(16, 14, 16, 14),
                Margin = new Thickness(0, 0, 0, 10),
                MinHeight = 56
            };

            // Auto, star, Auto sizing lets the middle column take whatever width is left. On a
            // 400-wide card, padding leaves 368; the dot takes 24 (10 wide plus a 14 right
            // margin). A duration needing 50 plus its 12 margin takes 62, so the wrapping text
            // gets 282.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
            };
            card.Child = grid;

            var dot = new Border
            {
                Width = 10,
                Height = 10,
                CornerRadius = new CornerRadius(5, 5, 5, 5),
                Margin = new Thickness(0, 0, 14, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // The dot has no fixed background, so it shows only the brush that DotBrush supplies.
            // If that property is missing or null, the dot draws nothing.
            dot.Bind(Border.BackgroundProperty, new Binding("DotBrush"));
            grid.Children.Add(dot);

            var textPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 4
            };
            // A child with no column set stays in column 0. That is why the dot needs no SetColumn
            // call while the text panel and the duration do.
            Grid.SetColumn(textPanel, 1);
            grid.Children.Add(textPanel);

            var mainText = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(4291679988u),
                TextWrapping = TextWrapping.Wrap
            };
            mainText.Bind(TextBlock.TextProperty, new Binding("MainText"));
            textPanel.Children.Add(mainText);

            var subText = new TextBlock
            {
                FontSize = 12,
                Foreground = new ImmutableSolidColorBrush(4285296774u),
                TextWrapping = TextWrapping.Wrap
            };
            subText.Bind(TextBlock.TextProperty, new Binding("SubText"));
            textPanel.Children.Add(subText);

            var durationText = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(4294620039u),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 0, 0),
                TextAlignment = TextAlignment.Right
            };
            // Column 2 is Auto, so this column grows with the duration text. Long durations
            // therefore take width from the wrapping text in the star column.
            Grid.SetColumn(durationText, 2);
            durationText.Bind(TextBlock.TextProperty, new Binding("DurationText"));
            grid.Children.Add(durationText);

            return card;
        }

        public static object Build_11(System.IServiceProvider serviceProvider)
        {
            // The context is created first because the buttons below need its RootObject to bind
            // their click handlers.
            var context = CreateContext(serviceProvider);
            var rootObject = context.RootObject;

            var card = new Border
            {
                Background = new ImmutableSolidColorBrush(4281414212u),
                CornerRadius = new CornerRadius(10, 10, 10, 10),
                Padding = new Thickness(18, 14, 18, 14),
                Margin = new Thickness(0, 0, 0, 8)
            };

            // The two fixed buttons, 70 and 60 wide, plus two 10-wide gaps, claim 150. On a
            // 400-wide card with 18 padding each side, the text column keeps 214.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                ColumnSpacing = 10
            };
            card.Child = grid;

            // The text panel stays in the default column 0, the star column. It has no wrapping,
            // so long names are clipped rather than pushing the buttons aside.
            var textPanel = new StackPanel();
            grid.Children.Add(textPanel);

            var nameText = new TextBlock
            {
                FontSize = 16,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(4291679988u)
            };
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            textPanel.Children.Add(nameText);

            var descriptionText = new TextBlock
            {
                FontSize = 12,
                Foreground = new ImmutableSolidColorBrush(4285296774u),
                Margin = new Thickness(0, 3, 0, 0)
            };
            descriptionText.Bind(TextBlock.TextProperty, new Binding("Description"));
            textPanel.Children.Add(descriptionText);

            var taskCountText = new TextBlock
            {
                FontSize = 11,
                Foreground = new ImmutableSolidColorBrush(4289113544u),
                Margin = new Thickness(0, 5, 0, 0)
            };
            taskCountText.Bind(TextBlock.TextProperty, new Binding("TaskCount"));
            textPanel.Children.Add(taskCountText);

            var detailButton = new Button
            {
                Width = 70,
                Height = 30,
                FontSize = 12,
                Background = new ImmutableSolidColorBrush(4287214842u),
                Foreground = new ImmutableSolidColorBrush(4280163886u),
                BorderThickness = new Thickness(0, 0, 0, 0)
            };
            Grid.SetColumn(detailButton, 1);
            detailButton.Bind(ContentControl.ContentProperty, new Binding("DetailLabel"));
            // The button's Tag is bound to the row's Id, so the row's identity travels with the
            // button that raises the click.
            detailButton.Bind(Control.TagProperty, new Binding("Id"));
            // The handler is a method on the shared root object, so the detail button in every row
            // calls into that same instance.
            detailButton.AddHandler(Button.ClickEvent, new System.EventHandler<RoutedEventArgs>(rootObject.ViewProject_Click), RoutingStrategies.Direct | RoutingStrategies.Bubble);
            grid.Children.Add(detailButton);

            var deleteButton = new Button
            {
                Width = 60,
                Height = 30,
                FontSize = 12,
                Background = new ImmutableSolidColorBrush(4294151080u),
                Foreground = new ImmutableSolidColorBrush(4280163886u),
                BorderThickness = new Thickness(0, 0, 0, 0)
            };
            Grid.SetColumn(deleteButton, 2);
            deleteButton.Bind(ContentControl.ContentProperty, new Binding("DeleteLabel"));
            deleteButton.Bind(Control.TagProperty, new Binding("Id"));
            // Delete uses the same pattern as the detail button: Tag carries the Id and the
            // handler is on the root object, differing only in the method it calls.
            deleteButton.AddHandler(Button.ClickEvent, new System.EventHandler<RoutedEventArgs>(rootObject.DeleteProject_Click), RoutingStrategies.Direct | RoutingStrategies.Bubble);
            grid.Children.Add(deleteButton);

            return card;
        }
    }
}
