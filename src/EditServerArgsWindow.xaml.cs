/*
 * Edits the extra launch arguments of one server. The manifest's StartParams are shown for
 * reference, and the additional arguments are editable. Saving writes the trimmed text into the
 * server object it was given and serializes the whole settings object to configPath. The change
 * reaches the file only when that server belongs to the settings passed in.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using QuareTia.Core;
using QuareTia.Models;

namespace QuareTia;

public partial class EditServerArgsWindow : Window
{
    private readonly Server _server;
    private readonly Settings _settings;
    private readonly string _configPath;

    public EditServerArgsWindow(Server server, Settings settings, string configPath)
    {
        InitializeComponent();
        
        _server = server;
        _settings = settings;
        _configPath = configPath;

        ServerNameText.Text = $"Edit Arguments: {server.ServerName}";
        // Placeholder text stands in for blank or whitespace-only StartParams. It is only
        // displayed and never written back.
        ManifestArgsTextBox.Text = string.IsNullOrWhiteSpace(server.StartParams)
            ? "(No default arguments)"
            : server.StartParams;
        AdditionalArgsTextBox.Text = server.AdditionalArgs ?? string.Empty;
        
        // Focus the additional args text box
        AdditionalArgsTextBox.Focus();
        AdditionalArgsTextBox.SelectAll();
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // The server is changed before saving, so a failed write still leaves the new value in
        // memory and the dialog still returns true.
        _server.AdditionalArgs = AdditionalArgsTextBox.Text.Trim();
        SaveSettings();
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void ClearButton_Click(object sender, RoutedEventArgs e)
    {
        AdditionalArgsTextBox.Text = string.Empty;
        AdditionalArgsTextBox.Focus();
    }

    private void SaveSettings()
    {
        try
        {
            var serializer = new XmlSerializer(typeof(Settings));
            // A failed write is logged and shown to the user in a message box.
            using var stream = new FileStream(_configPath, FileMode.Create);
            serializer.Serialize(stream, _settings);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
            MessageBox.Show($"Failed to save settings: {ex.Message}", "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
