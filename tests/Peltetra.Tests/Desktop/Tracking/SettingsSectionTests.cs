using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Peltetra.Desktop.Services;
using Peltetra.Domain.Enums;
using Peltetra.Infrastructure.Data;
using Peltetra.Infrastructure.Services;
using Peltetra.Tests.Desktop.Data;
using Xunit;
using static Peltetra.Desktop.Services.LocalizationService;
using static Peltetra.Tests.Desktop.Tracking.TrackingWindow;
using static Peltetra.Tests.Desktop.WindowDriver;

namespace Peltetra.Tests.Desktop.Tracking;

[Collection(DesktopDatabaseCollection.Name)]
public class SettingsSectionTests
{
    /// <summary>
    /// Reads the files the app itself writes under the user's ApplicationData/Peltetra folder, so
    /// these tests change real settings.
    /// </summary>
    private static string SettingsFile(string name) => File.ReadAllText(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Peltetra", name));

    [AvaloniaFact]
    public void Choosing_a_language_relabels_the_window_and_is_stored()
    {
        var original = Current;
        // The other language is chosen so that the selection is an actual change.
        var other = original == Language.Tr ? Language.En : Language.Tr;
        var window = Open("nav.settings");
        var combo = window.FindControl<ComboBox>("LanguageCombo")!;
        // Index 0 is Turkish and index 1 is English.
        Assert.Equal(original == Language.Tr ? 0 : 1, combo.SelectedIndex);
        try
        {
            combo.SelectedIndex = other == Language.Tr ? 0 : 1;
            // Queued UI jobs are run so the language change takes effect before the checks.
            Dispatcher.UIThread.RunJobs();

            Assert.Equal(other, Current);
            // T now answers in the new language, so the button must have been relabeled.
            Assert.Equal(T("settings.save"), window.FindControl<Button>("SaveGoalButton")!.Content);
            Assert.Contains(other == Language.Tr ? "\"tr\"" : "\"en\"", SettingsFile("settings.json"));
        }
        finally
        {
            SetLanguage(original);
        }
    }

    [AvaloniaFact]
    public void Goal_and_switch_settings_are_saved_from_the_controls_within_their_limits()
    {
        var goal = UserSettingsService.DailyGoalMinutes;
        var saved = (UserSettingsService.SmartSwitchAlertEnabled, UserSettingsService.SmartSwitchMinCount,
                     UserSettingsService.SmartSwitchWindowMinutes);
        var window = Open("nav.settings");
        var goalInput = window.FindControl<NumericUpDown>("DailyGoalInput")!;
        var minCount = window.FindControl<NumericUpDown>("SmartSwitchMinCountInput")!;
        var minutes = window.FindControl<NumericUpDown>("SmartSwitchWindowInput")!;
        Assert.Equal(goal, (int)goalInput.Value!);
        Assert.Equal(saved.Item2, (int)minCount.Value!);
        try
        {
            goalInput.Value = goal + 15;
            Click(window, "SaveGoalButton");
            Assert.Equal(goal + 15, UserSettingsService.DailyGoalMinutes);

            window.FindControl<CheckBox>("SmartSwitchEnabledCheck")!.IsChecked = !saved.Item1;
            // Both values are outside the limits: saving clamps them to 99 and 2, in the settings
            // and back in the controls.
            minCount.Value = 150;
            minutes.Value = 1;
            Click(window, "SaveSmartSwitchButton");
            Assert.Equal((!saved.Item1, 99, 2), (UserSettingsService.SmartSwitchAlertEnabled,
                UserSettingsService.SmartSwitchMinCount, UserSettingsService.SmartSwitchWindowMinutes));
            Assert.Equal((99m, 2m), (minCount.Value, minutes.Value));
            Assert.Contains("\"smartSwitchMinCount\":99", SettingsFile("user_settings.json"));
        }
        finally
        {
            UserSettingsService.SaveDailyGoal(goal);
            UserSettingsService.SaveSmartSwitchSettings(saved.Item1, saved.Item2, saved.Item3);
        }
    }

    [AvaloniaFact]
    public void Saving_categories_moves_the_app_group_and_relabels_its_records()
    {
        // With no apps, the category list starts empty.
        ClearApps();
        var window = Open("nav.settings");
        var list = window.FindControl<ItemsControl>("AppCategoriesList")!;
        // An empty list holds a single text block that says so.
        Assert.Equal(T("settings.app_categories_empty"), Assert.IsType<TextBlock>(Assert.Single(list.Items)).Text);

        int recordId;
        using (var db = new AppDbContext())
            recordId = FocusTracker.Record(db, "moved-app", false, DateTime.Now).Id;
        // Going to another section and back rebuilds the list so that it includes the new app.
        Show(window, "nav.dashboard");
        Show(window, "nav.settings");

        // Each row is a Grid holding the app name, then its category combo box.
        var row = Assert.IsType<Grid>(Assert.Single(list.Items));
        Assert.Equal("moved-app", Assert.IsType<TextBlock>(row.Children[0]).Text);
        var combo = Assert.IsType<ComboBox>(row.Children[1]);
        var items = combo.Items.Cast<ComboBoxItem>().ToList();
        // A newly recorded app starts out as Neutral.
        Assert.Equal(T("category.neutral"), items[combo.SelectedIndex].Content);
        // The item is picked by its localized label.
        combo.SelectedIndex = items.FindIndex(i => (string?)i.Content == T("category.distraction"));
        Click(window, "SaveCategoriesButton");

        using var read = new AppDbContext();
        // Saving moves the app's group under the Distraction category group and rewrites the
        // category of the records it already has.
        var distraction = read.Groups.Single(g => g.Type == GroupType.Category && g.DisplayName == "Distraction");
        Assert.Equal(distraction.Id, read.Groups.Single(g => g.DisplayName == "moved-app").ParentId);
        Assert.Equal("Distraction", read.AppUsageRecords.Single(r => r.Id == recordId).AppCategory);
    }
}
