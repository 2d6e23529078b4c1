/*
 * Shows the executing assembly's version and the configured server list, and lets the user switch
 * advanced mode, which is written straight back to the XML config under the local application data
 * folder. The static LoadSettings and SaveSettings hold the XML serialization of Settings, and
 * OpenUrl launches links through the shell. The constructor loads settings before it sets the
 * checkbox. The _isInitializing flag keeps that first assignment from running the change handler.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using QuareTia.Core;
using QuareTia.Models;

namespace QuareTia;

public partial class AboutWindow : Window
{
    /// <summary>
    /// Loaded once in the constructor. The checkbox handler changes this same instance and saves it
    /// whole.
    /// </summary>
    private readonly Settings _settings;
    private readonly string _configPath;
    /// <summary>
    /// Stays true until the checkbox has its initial value, so any Changed event raised by that
    /// assignment returns early instead of showing the message and saving.
    /// </summary>
    private bool _isInitializing = true;

    public AboutWindow()
    {
        InitializeComponent();

        _configPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "MultiverseLauncher",
            "config.xml"
        );

        // A missing or unreadable file gives a default Settings, so the checkbox and grid still
        // get a value.
        _settings = LoadSettings(_configPath);
        AdvancedModeCheckBox.IsChecked = _settings.EnableAdvancedMode;
        _isInitializing = false;

        // Set version
        var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        VersionText.Text = $"Version {version}";

        // Display servers
        ServersDataGrid.ItemsSource = _settings.ServerList;
    }

    /// <summary>
    /// Also used by MainWindow, which reads the same config file.
    /// </summary>
    internal static Settings LoadSettings(string configPath)
    {
        // Any exception, such as malformed XML or a locked file, is logged and falls through to a
        // fresh default Settings.
        try
        {
            if (File.Exists(configPath))
            {
                var serializer = new XmlSerializer(typeof(Settings));
                using var stream = new FileStream(configPath, FileMode.Open);
                return (Settings)serializer.Deserialize(stream)!;
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }

        return new Settings();
    }

    internal static void SaveSettings(string configPath, Settings settings)
    {
        try
        {
            var serializer = new XmlSerializer(typeof(Settings));
            // FileMode.Create truncates an existing file. If the folder doesn't exist or the write
            // fails, the error is only logged and the user sees nothing.
            using var stream = new FileStream(configPath, FileMode.Create);
            serializer.Serialize(stream, settings);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        // The navigation counts as handled only when the browser launch succeeded.
        e.Handled = OpenUrl(e.Uri.AbsoluteUri);
    }

    /// <summary>
    /// Opens the URL in the user's browser; also used by MainWindow's link buttons.
    /// </summary>
    internal static bool OpenUrl(string url)
    {
        try
        {
            // UseShellExecute lets the operating system open the URL with its default handler
            // instead of treating it as an executable path.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
            MessageBox.Show($"Failed to open URL: {url}", "Error", 
                      MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }

    private void AdvancedModeCheckBox_Changed(object sender, RoutedEventArgs e)
    {
        if (_isInitializing) return;
        
        // The previous value is captured so the explanation appears only on an off-to-on change,
        // not when unchecking or re-checking an already enabled value.
        bool wasEnabled = _settings.EnableAdvancedMode;
        _settings.EnableAdvancedMode = AdvancedModeCheckBox.IsChecked == true;
        
        // Show information message when advanced mode gets enabled
        if (_settings.EnableAdvancedMode && !wasEnabled)
        {
            MessageBox.Show(
                "Advanced Mode allows you to launch multiple game clients simultaneously.\n\n" +
                "When you launch a game client, a '+' button will appear next to the Play button. " +
                $"Click the '+' button to launch additional clients (maximum {MainWindow.MaxClients} total).\n\n" +
                "All additional clients will use the same server configuration as the first client.",
                "Advanced Mode Enabled",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        // Saved on every change in either direction, so a restart sees the new mode.
        SaveSettings(_configPath, _settings);
        Logger.LogMessage($"Advanced Mode: {_settings.EnableAdvancedMode}");
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
