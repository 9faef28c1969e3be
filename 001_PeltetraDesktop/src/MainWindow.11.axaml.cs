using Avalonia.Controls;

namespace Peltetra.Desktop;

public partial class MainWindow : Window
{
}
