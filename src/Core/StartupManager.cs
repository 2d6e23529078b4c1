using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace QuareTia.Core;

/// <summary>
/// Runs the launcher's start-up steps before the main window opens: prepares the data folder and
/// checks the launcher's update server for a newer version. It touches no window.
/// </summary>
public class StartupManager
{
    private readonly string _launcherUrl;
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Called with each step's status before the step runs.
    /// </summary>
    public Func<string, Task>? StatusUpdateCallback { get; set; }

    /// <summary>
    /// The launcher's data folder, which holds config.xml.
    /// </summary>
    public static string DataFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "MultiverseLauncher");

    public StartupManager(string launcherUrl, HttpClient httpClient)
    {
        _launcherUrl = launcherUrl;
        _httpClient = httpClient;
    }

    public async Task<StartupResult> RunStartupSequenceAsync()
    {
        await ReportAsync("Preparing launcher folder...");
        try
        {
            Directory.CreateDirectory(DataFolder);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
            return new StartupResult { Message = $"Could not create the launcher folder {DataFolder}: {ex.Message}" };
        }

        await ReportAsync("Checking for launcher updates...");
        try
        {
            // version.txt holds one version such as 1.2.0.0; the launcher works offline, so any
            // failure to read it only ends the check.
            var latest = Version.Parse((await _httpClient.GetStringAsync(_launcherUrl + "version.txt")).Trim());
            var current = typeof(StartupManager).Assembly.GetName().Version;
            if (latest > current)
            {
                return new StartupResult
                {
                    Success = true,
                    ShouldExitApplication = true,
                    Message = $"A new launcher version {latest} is available (you have {current}).\n\nPlease download it from {_launcherUrl}"
                };
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
            await ReportAsync("Update check failed, continuing...");
        }

        await ReportAsync("Starting launcher...");
        return new StartupResult { Success = true };
    }

    /// <summary>
    /// Deletes the launcher's data folder with config.xml, when there is one.
    /// </summary>
    public static void Uninstall()
    {
        try
        {
            if (Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
                Logger.LogMessage($"Uninstall: removed {DataFolder}");
            }
            else
            {
                Logger.LogMessage($"Uninstall: nothing to remove at {DataFolder}");
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    private async Task ReportAsync(string status)
    {
        if (StatusUpdateCallback != null)
        {
            await StatusUpdateCallback(status);
        }
    }
}

public class StartupResult
{
    public bool Success { get; init; }

    /// <summary>
    /// True when the launcher must close, such as when a newer version is out.
    /// </summary>
    public bool ShouldExitApplication { get; init; }

    public string? Message { get; init; }
}
