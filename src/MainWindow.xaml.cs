using System.ComponentModel;
using System.IO;
using System.Windows;
using QuareTia.Core;
using QuareTia.Models;

namespace QuareTia;

public partial class MainWindow : Window
{
    private readonly string _configPath = Path.Combine(StartupManager.DataFolder, "config.xml");
    private readonly Settings _settings;

    public MainWindow()
    {
        InitializeComponent();

        // A missing or malformed config file gives default settings, as in AboutWindow.
        _settings = AboutWindow.LoadSettings(_configPath);
        Width = _settings.WindowWidth;
        Height = _settings.WindowHeight;
        Left = _settings.WindowLeft;
        Top = _settings.WindowTop;
        WindowState = _settings.WindowState;

        ServerListBox.ItemsSource = _settings.ServerList;
        ServerListBox.SelectedIndex = _settings.LastSelectedServerIndex;
    }

    private void EditArgsButton_Click(object sender, RoutedEventArgs e)
    {
        if (ServerListBox.SelectedItem is not Server server)
        {
            MessageBox.Show("Please select a server first.", "Edit Arguments",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        new EditServerArgsWindow(server, _settings, _configPath) { Owner = this }.ShowDialog();
    }

    private void AboutButton_Click(object sender, RoutedEventArgs e)
    {
        new AboutWindow { Owner = this }.ShowDialog();
    }

    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        // RestoreBounds keeps the normal size and position while the window is maximized.
        _settings.WindowWidth = RestoreBounds.Width;
        _settings.WindowHeight = RestoreBounds.Height;
        _settings.WindowLeft = RestoreBounds.Left;
        _settings.WindowTop = RestoreBounds.Top;
        _settings.WindowState = WindowState == WindowState.Minimized ? WindowState.Normal : WindowState;
        _settings.LastSelectedServerIndex = ServerListBox.SelectedIndex;
        AboutWindow.SaveSettings(_configPath, _settings);
    }
}
