using Avalonia.Controls;
using Avalonia.Interactivity;
namespace Peltetra.Desktop;
// TEMPORARY placeholders (issue D): the views helper replaces this whole file.
public partial class MainWindow : Window
{
    private void LoadDashboard() { }
    private void LoadActivity() { }
    private void LoadCalendar() { }
    private void LoadReports() { }
    private void ActivityDetail_Click(object? s, RoutedEventArgs e) { }
    private void ActivitySummary_Click(object? s, RoutedEventArgs e) { }
    private void OnCalendarDayChanged(object? s, SelectionChangedEventArgs e) { }
}
