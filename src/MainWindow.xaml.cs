/*
 * Runs the launcher's main window: it loads saved settings into the window and server list, adds
 * servers from a manifest URL, and on Play updates the selected server's game files and then
 * starts its client. A LauncherStatusManager holds the state (Ready, UpdatingGame, UpdateFailed,
 * Playing), and each real change raises StatusChanged, which re-applies the controls' enabled
 * state through ApplyUIState. Play runs UpdateGameAsync, which takes in a changed manifest and
 * installs files on a worker thread; on success StartClient launches processes kept in _clients
 * until the last one exits. Settings go to config.xml after each change that matters and again on
 * closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QuareTia.Core;
using QuareTia.Models;

namespace QuareTia;

public partial class MainWindow : Window
{
    /// <summary>
    /// The most game clients that run at once in advanced mode; AboutWindow's message names it.
    /// </summary>
    internal const int MaxClients = 4;

    private readonly string _configPath = Path.Combine(StartupManager.DataFolder, "config.xml");
    private readonly Settings _settings;
    /// <summary>
    /// The one source of the launcher state; every button handler checks or moves it instead of
    /// keeping its own flags.
    /// </summary>
    private readonly LauncherStatusManager _statusManager = new();
    private readonly GameInstaller _installer = new(App.HttpClient);
    /// <summary>
    /// The running game processes; their count decides both the return to Ready and whether the '+'
    /// button shows.
    /// </summary>
    private readonly List<Process> _clients = new();
    /// <summary>
    /// Non-null only while UpdateGameAsync runs, so that the "Cancel Update" click can reach its
    /// token.
    /// </summary>
    private CancellationTokenSource? _updateCancellation;
    /// <summary>
    /// Set when Play succeeds; extra clients started later reuse this server.
    /// </summary>
    private Server? _runningServer;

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
        // The selection is restored before the state handler is attached and before the first
        // ApplyUIState.
        ServerListBox.SelectedIndex = _settings.LastSelectedServerIndex;

        _statusManager.StatusChanged += (sender, e) => ApplyUIState();
        // StatusChanged fires only when the state really changes, so the starting state needs this
        // first call.
        ApplyUIState();
    }

    /// <summary>
    /// An empty InstallPath means the launcher's own folder.
    /// </summary>
    private string InstallFolder =>
        string.IsNullOrEmpty(_settings.InstallPath) ? AppContext.BaseDirectory : _settings.InstallPath;

    private void SaveSettings() => AboutWindow.SaveSettings(_configPath, _settings);

    private void ApplyUIState()
    {
        var ui = _statusManager.GetUIState();
        PlayButton.Content = ui.PlayButtonText;
        PlayButton.IsEnabled = ui.IsPlayButtonEnabled;
        ServerListBox.IsEnabled = ui.IsServerListEnabled;
        UpdateProgressBar.Visibility = ui.IsProgressVisible ? Visibility.Visible : Visibility.Collapsed;
        AddServerButton.IsEnabled = ui.AreServerControlsEnabled;
        EditArgsButton.IsEnabled = ui.AreServerControlsEnabled;
        AboutButton.IsEnabled = ui.AreServerControlsEnabled;
        // For example, with advanced mode on and 4 clients running, 4 < MaxClients fails and the
        // '+' button collapses.
        ExtraClientButton.Visibility = _statusManager.CurrentState == LauncherState.Playing
            && _settings.EnableAdvancedMode && _clients.Count < MaxClients
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private async void AddServerButton_Click(object sender, RoutedEventArgs e)
    {
        var url = ManifestUrlTextBox.Text.Trim();
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            MessageBox.Show("Please enter the manifest's http or https URL.", "Add Server",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // ManifestConverter matches a manifest's servers by name, so one manifest is added once.
        if (_settings.ServerList.Exists(s => s.ManifestUrl == url))
        {
            MessageBox.Show("The servers of this manifest are already in the list.", "Add Server",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Disabled while the manifest downloads, so that a second click cannot add the same
        // manifest twice; the finally block restores it from the state.
        AddServerButton.IsEnabled = false;
        try
        {
            // A download error or XML that cannot be read throws here and ends in the catch below.
            var (manifest, hash) = await _installer.DownloadManifestAsync(url);
            if (!ManifestConverter.IsValidManifest(manifest))
            {
                MessageBox.Show("The manifest names no server or no game files.", "Add Server",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The URL and hash go with the new servers; UpdateGameAsync later compares a fresh
            // hash against server.ManifestHash to see whether the manifest has changed.
            var newServers = ManifestConverter.CreateServersFromManifest(manifest, url, hash);
            _settings.ServerList.AddRange(newServers);
            // ServerList is a plain List, so the ListBox does not see AddRange until it is
            // refreshed.
            ServerListBox.Items.Refresh();
            ServerListBox.SelectedItem = ManifestConverter.GetPrimaryServer(newServers, manifest);
            // The stored index follows the new selection, so a restart reopens on the added
            // server.
            _settings.LastSelectedServerIndex = ServerListBox.SelectedIndex;
            SaveSettings();
            ManifestUrlTextBox.Clear();
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
            MessageBox.Show($"Could not read the manifest: {ex.Message}", "Add Server",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            ApplyUIState();
        }
    }

    private async void PlayButton_Click(object sender, RoutedEventArgs e)
    {
        // While updating, this is the "Cancel Update" button.
        if (_statusManager.CurrentState == LauncherState.UpdatingGame)
        {
            // The token reaches both the manifest download and InstallAsync; the awaiting call
            // below then sees a Cancelled result.
            _updateCancellation?.Cancel();
            return;
        }

        // This returns quietly in any state that may not move to UpdatingGame, such as Playing.
        if (!_statusManager.CanTransitionTo(LauncherState.UpdatingGame)) return;
        if (ServerListBox.SelectedItem is not Server server)
        {
            MessageBox.Show("Please select a server first.", "Play",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // The warning shows only until the user accepts it once; declining starts nothing and
        // leaves Lockout false.
        if (!_settings.Lockout)
        {
            if (new LockoutWarningWindow { Owner = this }.ShowDialog() != true) return;
            _settings.Lockout = true;
            SaveSettings();
        }

        _statusManager.TransitionTo(LauncherState.UpdatingGame);
        var result = await UpdateGameAsync(server);
        // A cancel goes back to Ready rather than UpdateFailed, so Play reads "Play" again.
        if (result.ResultType == InstallResultType.Cancelled)
        {
            _statusManager.TransitionTo(LauncherState.Ready);
            return;
        }
        if (!result.IsSuccess)
        {
            _statusManager.TransitionTo(LauncherState.UpdateFailed);
            MessageBox.Show(result.ErrorMessage ?? "The update failed.", "Update Failed",
                MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // This is saved so that config.xml records a completed install.
        server.IsValidated = true;
        SaveSettings();
        // The transition table refuses UpdatingGame to Playing, so the state passes through Ready
        // before StartClient moves it to Playing.
        _statusManager.TransitionTo(LauncherState.Ready);
        _runningServer = server;
        StartClient();
    }

    /// <summary>
    /// Reads the server's manifest again, takes in a changed one, and installs its files.
    /// </summary>
    private async Task<InstallResult> UpdateGameAsync(Server server)
    {
        // The source is stored in the field for PlayButton_Click; the finally block clears the
        // field before the using disposes the source, so no click can cancel a disposed source.
        using var cancellation = _updateCancellation = new CancellationTokenSource();
        try
        {
            var (manifest, hash) = await _installer.DownloadManifestAsync(server.ManifestUrl, cancellation.Token);
            // An unchanged hash skips the list update; a different one means the manifest's
            // servers may have been added, removed or changed.
            if (hash != server.ManifestHash)
            {
                // The removals are applied before the additions, so a server that is replaced is
                // not listed twice.
                var update = ManifestConverter.UpdateServersFromManifest(_settings.ServerList, manifest, server.ManifestUrl, hash);
                _settings.ServerList.RemoveAll(update.ServersToRemove.Contains);
                _settings.ServerList.AddRange(update.ServersToAdd);
                ServerListBox.Items.Refresh();
                SaveSettings();
            }

            UpdateProgressBar.Value = 0;
            // Progress is created on the window's thread, so reports from the worker thread are
            // posted back to it before they touch the bar; the values run from 0 to 1.
            var progress = new Progress<double>(value => UpdateProgressBar.Value = value);
            // Checking large files takes a while, so the install runs off the window's thread.
            return await Task.Run(() => _installer.InstallAsync(manifest, InstallFolder, progress, cancellation.Token));
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
            // Only a cancel from the manifest download lands here; InstallAsync reports its own
            // cancel as a result instead of throwing.
            return InstallResult.Cancelled();
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
            // Any other error, such as a failed manifest download or XML that cannot be read,
            // becomes a Failed result that Play shows in a message box.
            return InstallResult.Failure(ex.Message);
        }
        finally
        {
            _updateCancellation = null;
        }
    }

    /// <summary>
    /// Starts one client of the running server; Ready comes back when the last client exits.
    /// </summary>
    private void StartClient()
    {
        // PlayButton_Click sets the server before its first call, and the '+' button shows only
        // while Playing, so this is set whenever StartClient runs.
        var server = _runningServer!;
        // For example, StartParams "-windowed" with empty AdditionalArgs gives "-windowed " and,
        // after Trim, "-windowed"; EnableRaisingEvents is what makes Exited fire at all.
        var process = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(InstallFolder, server.Exec),
                Arguments = $"{server.StartParams} {server.AdditionalArgs}".Trim(),
                WorkingDirectory = InstallFolder,
                UseShellExecute = false
            },
            EnableRaisingEvents = true
        };
        // Exited is raised on another thread; the state changes on the window's.
        process.Exited += (sender, e) => Dispatcher.InvokeAsync(() => ClientExited(process));
        try
        {
            // On failure the process is disposed, and the state and _clients stay as they were.
            process.Start();
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
            process.Dispose();
            MessageBox.Show($"Could not start the game: {ex.Message}", "Play",
                MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        _clients.Add(process);
        _statusManager.TransitionTo(LauncherState.Playing);
        // A further client leaves the state as it is, so the '+' button is checked here.
        ApplyUIState();
        // Closing runs Window_Closing, which saves the settings.
        if (_settings.CloseOnRun) Close();
    }

    private void ClientExited(Process process)
    {
        _clients.Remove(process);
        process.Dispose();
        // Ready returns only with the last client; before that, ApplyUIState alone brings back the
        // '+' button once the count drops below MaxClients.
        if (_clients.Count == 0) _statusManager.TransitionTo(LauncherState.Ready);
        ApplyUIState();
    }

    private void ExtraClientButton_Click(object sender, RoutedEventArgs e)
    {
        StartClient();
    }

    private void ServerListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // This is null when nothing is selected, which clears both the browse buttons and the
        // background.
        var server = ServerListBox.SelectedItem as Server;
        BrowseButtonsControl.ItemsSource = server?.BrowseButtonList;
        // Cleared first, so a server with no image, or one that fails to load, does not keep the
        // previous server's background.
        RootGrid.Background = null;
        // A null, empty or relative BackgroundImage fails TryCreate and leaves no background.
        if (Uri.TryCreate(server?.BackgroundImage, UriKind.Absolute, out var uri))
        {
            try
            {
                // A bad image URI throws here; it is only logged, and the window keeps no
                // background.
                RootGrid.Background = new ImageBrush(new BitmapImage(uri)) { Stretch = Stretch.UniformToFill };
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
    }

    private void BrowseButton_Click(object sender, RoutedEventArgs e)
    {
        // Each browse button's Tag is cast to string and opened as its link.
        AboutWindow.OpenUrl((string)((Button)sender).Tag);
    }

    private void EditArgsButton_Click(object sender, RoutedEventArgs e)
    {
        if (ServerListBox.SelectedItem is not Server server)
        {
            MessageBox.Show("Please select a server first.", "Edit Arguments",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // The dialog receives the shared settings and config path along with the server.
        new EditServerArgsWindow(server, _settings, _configPath) { Owner = this }.ShowDialog();
    }

    private void AboutButton_Click(object sender, RoutedEventArgs e)
    {
        new AboutWindow { Owner = this }.ShowDialog();
        // AboutWindow saves its own copy of the settings; take its advanced mode so that the
        // next save here keeps it.
        _settings.EnableAdvancedMode = AboutWindow.LoadSettings(_configPath).EnableAdvancedMode;
    }

    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        // RestoreBounds keeps the normal size and position while the window is maximized.
        _settings.WindowWidth = RestoreBounds.Width;
        _settings.WindowHeight = RestoreBounds.Height;
        _settings.WindowLeft = RestoreBounds.Left;
        _settings.WindowTop = RestoreBounds.Top;
        // Minimized is stored as Normal, so the next start does not open hidden in the taskbar.
        _settings.WindowState = WindowState == WindowState.Minimized ? WindowState.Normal : WindowState;
        _settings.LastSelectedServerIndex = ServerListBox.SelectedIndex;
        SaveSettings();
    }
}
