using Avalonia.Controls;
using Avalonia.Interactivity;
namespace Peltetra.Desktop;
// TEMPORARY placeholders (issue F): the workspace helper replaces this whole file.
public partial class MainWindow : Window
{
    private System.Threading.Tasks.Task LoadWorkspaceAsync() => System.Threading.Tasks.Task.CompletedTask;
    private void LeaderboardWeek_Click(object? s, RoutedEventArgs e) { }
    private void LeaderboardMonth_Click(object? s, RoutedEventArgs e) { }
    private void NewSprint_Click(object? s, RoutedEventArgs e) { }
    private void SignIn_Click(object? s, RoutedEventArgs e) { }
    private void SignOut_Click(object? s, RoutedEventArgs e) { }
}
