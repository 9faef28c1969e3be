/*
 * Builds control trees in code: two control templates (`BuildBorderTemplate`,
 * `BuildButtonTemplate`) and two card rows filled by data bindings (`BuildHeaderRow`,
 * `BuildItemRow`). The template builders get an `INameScope` from the service provider and
 * register their named parts in it. Those parts take their values from the templated control
 * through template bindings. The row builders use no services. Instead, they bind text and a brush
 * by property name to whatever `DataContext` the card inherits. Each call returns a new,
 * independent tree as an `object`.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System;

namespace Peltetra.Desktop {
    public partial class MainWindow : Window {
        private partial class XamlViewBuilders {
            /// <summary>
            /// Builds a rounded border that takes its background and padding from the templated
            /// control and centers a content presenter inside it.
            /// </summary>
            public static object BuildBorderTemplate(IServiceProvider serviceProvider) {
                // The scope is null when the provider is null or offers no `INameScope`. The parts
                // are still built then, but they are not registered under their names.
                INameScope nameScope = serviceProvider?.GetService(typeof(INameScope)) as INameScope;
                Border border = new Border();
                border.Name = "border";
                nameScope?.Register("border", border);
                // Template priority means local values and style triggers set on the part win over
                // these bindings, but ordinary style setters do not.
                border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty), BindingPriority.Template);
                // The corner radius is fixed at 6 and not bound. A `CornerRadius` set on the
                // templated control therefore does not reach this border.
                border.SetValue(Border.CornerRadiusProperty, new CornerRadius(6), BindingPriority.Template);
                border.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty), BindingPriority.Template);

                ContentPresenter contentPresenter = new ContentPresenter();
                border.Child = contentPresenter;
                contentPresenter.Name = "contentPresenter";
                nameScope?.Register("contentPresenter", contentPresenter);
                contentPresenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty), BindingPriority.Template);
                // Alignment is fixed to center here. The button template differs: it takes
                // alignment from the control's content-alignment properties.
                contentPresenter.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                contentPresenter.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                return border;
            }

            /// <summary>
            /// Builds a button look in which every border property comes from the templated
            /// control. This lets styles on the button alone decide its background, border, corners
            /// and padding.
            /// </summary>
            public static object BuildButtonTemplate(IServiceProvider serviceProvider) {
                INameScope nameScope = serviceProvider?.GetService(typeof(INameScope)) as INameScope;
                Border buttonBorder = new Border();
                buttonBorder.Name = "ButtonBorder";
                nameScope?.Register("ButtonBorder", buttonBorder);
                buttonBorder.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty), BindingPriority.Template);
                buttonBorder.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty), BindingPriority.Template);
                buttonBorder.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty), BindingPriority.Template);
                buttonBorder.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty), BindingPriority.Template);
                buttonBorder.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty), BindingPriority.Template);

                ContentPresenter buttonContent = new ContentPresenter();
                buttonBorder.Child = buttonContent;
                buttonContent.Name = "ButtonContent";
                nameScope?.Register("ButtonContent", buttonContent);
                buttonContent.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty), BindingPriority.Template);
                // The control's `HorizontalContentAlignment` and `VerticalContentAlignment` become
                // the presenter's own alignment inside the border. This is how content placement
                // is passed from the button to its content.
                buttonContent.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty), BindingPriority.Template);
                buttonContent.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty), BindingPriority.Template);
                // `Foreground` is bound through the `TextElement` attached property on the
                // presenter, so text content shown inside takes the button's foreground.
                buttonContent.Bind(TextElement.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty), BindingPriority.Template);
                return buttonBorder;
            }

            /// <summary>
            /// Builds a header card with the `AppName` text on the left and the `TotalDuration`
            /// text right-aligned. The header padding (12) and bottom margin (6) are slightly
            /// larger than those of an item row.
            /// </summary>
            public static object BuildHeaderRow(IServiceProvider serviceProvider) {
                Border card = new Border();
                card.Background = new ImmutableSolidColorBrush(0xFF313244u);
                card.CornerRadius = new CornerRadius(8);
                card.Padding = new Thickness(15, 12, 15, 12);
                card.Margin = new Thickness(0, 0, 0, 6);

                Grid grid = new Grid();
                card.Child = grid;
                // The `Auto` column is sized to the duration text, and the star column takes the
                // remaining width, which pushes the duration to the right edge.
                grid.ColumnDefinitions = new ColumnDefinitions("*,Auto");

                TextBlock appName = new TextBlock();
                grid.Children.Add(appName);
                // A path-only binding resolves against the card's inherited `DataContext`, so the
                // row shows whatever object it is given that has an `AppName` property.
                appName.Bind(TextBlock.TextProperty, new Binding("AppName"));
                appName.FontSize = 15;
                appName.FontWeight = FontWeight.SemiBold;
                appName.Foreground = new ImmutableSolidColorBrush(0xFFCDD6F4u);

                TextBlock totalDuration = new TextBlock();
                grid.Children.Add(totalDuration);
                // Places the duration in the `Auto` column. Without this call it would share
                // column 0 with the name and overlap it.
                Grid.SetColumn(totalDuration, 1);
                totalDuration.Bind(TextBlock.TextProperty, new Binding("TotalDuration"));
                totalDuration.FontSize = 14;
                totalDuration.Foreground = new ImmutableSolidColorBrush(0xFFA6ADC8u);
                totalDuration.VerticalAlignment = VerticalAlignment.Center;
                return card;
            }

            /// <summary>
            /// Builds an item card with three columns: a colored dot, a stack holding the type and
            /// time range, and the duration on the right.
            /// </summary>
            public static object BuildItemRow(IServiceProvider serviceProvider) {
                Border card = new Border();
                card.Background = new ImmutableSolidColorBrush(0xFF313244u);
                card.CornerRadius = new CornerRadius(8);
                card.Padding = new Thickness(15, 10, 15, 10);
                card.Margin = new Thickness(0, 0, 0, 5);

                Grid grid = new Grid();
                card.Child = grid;
                // Example: with the dot (8 wide plus a 12 right margin = 20) and the duration text
                // in the two `Auto` columns, the details column gets the card's inner width minus
                // those two.
                grid.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto");

                Border dot = new Border();
                grid.Children.Add(dot);
                dot.Width = 8;
                dot.Height = 8;
                // A corner radius of 4 on an 8 by 8 border makes the dot a circle.
                dot.CornerRadius = new CornerRadius(4);
                dot.Margin = new Thickness(0, 0, 12, 0);
                dot.VerticalAlignment = VerticalAlignment.Center;
                // The dot's color comes from the bound `DotBrush` on the data item, so the data
                // item, not this builder, picks the color.
                dot.Bind(Border.BackgroundProperty, new Binding("DotBrush"));

                StackPanel details = new StackPanel();
                grid.Children.Add(details);
                // The details stack goes in the star column, so the type and time range texts
                // share the width left over by the dot and the duration.
                Grid.SetColumn(details, 1);

                TextBlock typeText = new TextBlock();
                details.Children.Add(typeText);
                typeText.Bind(TextBlock.TextProperty, new Binding("TypeText"));
                typeText.FontSize = 14;
                typeText.FontWeight = FontWeight.SemiBold;
                typeText.Foreground = new ImmutableSolidColorBrush(0xFFCDD6F4u);

                TextBlock timeRange = new TextBlock();
                details.Children.Add(timeRange);
                timeRange.Bind(TextBlock.TextProperty, new Binding("TimeRange"));
                timeRange.FontSize = 12;
                timeRange.Foreground = new ImmutableSolidColorBrush(0xFF6C7086u);

                TextBlock durationText = new TextBlock();
                grid.Children.Add(durationText);
                // Column 2 is the last `Auto` column, which keeps the duration flush right and
                // vertically centered against the two-line details.
                Grid.SetColumn(durationText, 2);
                durationText.Bind(TextBlock.TextProperty, new Binding("DurationText"));
                durationText.FontSize = 14;
                durationText.Foreground = new ImmutableSolidColorBrush(0xFFA6ADC8u);
                durationText.VerticalAlignment = VerticalAlignment.Center;
                return card;
            }
        }
    }
}
