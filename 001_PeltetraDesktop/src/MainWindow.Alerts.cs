using Avalonia.Controls;
using Avalonia.Interactivity;
namespace Peltetra.Desktop;
// TEMPORARY placeholders (issue E): the tracking helper replaces this whole file.
public partial class MainWindow : Window
{
    private void LoadSettings() { }
    private void OnLanguageChanged(object? s, SelectionChangedEventArgs e) { }
    private void SaveGoal_Click(object? s, RoutedEventArgs e) { }
    private void SaveSmartSwitch_Click(object? s, RoutedEventArgs e) { }
    private void SaveCategories_Click(object? s, RoutedEventArgs e) { }
    public void SnoozeAlert(int minutes) { }
    public void AcknowledgeSmartDistractionAlert() { }
    public void DismissAlert() { }
}
