using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Peltetra.Tests.Desktop.Data;
using Xunit;

namespace Peltetra.Tests.Desktop.Views;

[Collection(DesktopDatabaseCollection.Name)]
public class ButtonTemplateTests
{
    [AvaloniaFact]
    public async Task Action_small_and_link_buttons_draw_through_their_templates()
    {
        // This class has no constructor that clears the database, so the test does it itself.
        WindowDriver.ClearDatabase();
        var window = WindowDriver.Open();
        // This waits for the dashboard to finish loading before the buttons are inspected.
        await WindowDriver.Until(() => WindowDriver.Get<ItemsControl>(window, "TopAppsList").ItemsSource != null);

        string Root(string button)
        {
            var control = WindowDriver.Get<Button>(window, button);
            // ApplyTemplate builds the template now, so the root child exists without a layout
            // pass.
            control.ApplyTemplate();
            return control.GetVisualChildren().Single().Name!;
        }

        // The name of the root shows which template each button style drew through.
        Assert.Equal(("ButtonBorder", "ButtonBorder"), (Root("AddReminderButton"), Root("AddNoteButton")));
        Assert.Equal("border", Root("QuitButton"));
        Assert.Equal(("Bd", "Bd"), (Root("ActivityDetailButton"), Root("ActivitySummaryButton")));
    }
}
