using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using QuareTia.Core;
using Xunit;

namespace QuareTia.Tests;

public class StartupManagerTests : IDisposable
{
    private const string LauncherUrl = "https://updates.example/launcher/";
    private readonly string _dataHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly List<string> _statuses = new();

    public StartupManagerTests()
    {
        // On Linux LocalApplicationData follows XDG_DATA_HOME, when that folder exists, so the data
        // folder lands in a temp folder.
        Directory.CreateDirectory(_dataHome);
        // The variable is process-wide; Dispose clears it again.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        Directory.Delete(_dataHome, true);
    }

    private Task<StartupResult> RunAsync(TestHttpHandler handler)
    {
        var manager = new StartupManager(LauncherUrl, new HttpClient(handler))
        {
            StatusUpdateCallback = status => { _statuses.Add(status); return Task.CompletedTask; }
        };
        return manager.RunStartupSequenceAsync();
    }

    /// <summary>
    /// The trailing newline must be tolerated when the version is parsed.
    /// </summary>
    private static TestHttpHandler ServingVersion(string version) =>
        new(request => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(version + "\n") });

    [Fact]
    public async Task UpToDateLauncherStartsWithItsDataFolder()
    {
        // The same version as this assembly means no update.
        var handler = ServingVersion(typeof(StartupManager).Assembly.GetName().Version!.ToString());

        var result = await RunAsync(handler);

        Assert.True(result.Success);
        Assert.False(result.ShouldExitApplication);
        Assert.True(Directory.Exists(Path.Combine(_dataHome, "MultiverseLauncher")));
        // The update check makes exactly one request, to version.txt under the launcher URL.
        Assert.Equal(new[] { LauncherUrl + "version.txt" }, handler.RequestedUrls);
        Assert.Equal(new[] { "Preparing launcher folder...", "Checking for launcher updates...", "Starting launcher..." }, _statuses);
    }

    [Fact]
    public async Task NewerLauncherAsksToExitAndSaysWhereToGetIt()
    {
        var result = await RunAsync(ServingVersion("99.1.0.0"));

        Assert.True(result.ShouldExitApplication);
        Assert.Contains("99.1.0.0", result.Message);
        Assert.Contains(LauncherUrl, result.Message);
    }

    [Fact]
    public async Task UnreachableUpdateServerStillStarts()
    {
        // A failed update check is reported as a status, and startup still succeeds.
        var result = await RunAsync(new TestHttpHandler(request => throw new HttpRequestException("no route")));

        Assert.True(result.Success);
        Assert.False(result.ShouldExitApplication);
        Assert.Contains("Update check failed, continuing...", _statuses);
    }

    [Fact]
    public async Task DataFolderThatCannotBeCreatedFailsStartup()
    {
        // A file where the data folder should be makes its creation fail.
        File.WriteAllText(Path.Combine(_dataHome, "MultiverseLauncher"), "a file where the folder should be");

        var result = await RunAsync(ServingVersion("1.0.0.0"));

        Assert.False(result.Success);
        Assert.Contains("MultiverseLauncher", result.Message);
    }

    [Fact]
    public void UninstallRemovesTheDataFolder()
    {
        var folder = Path.Combine(_dataHome, "MultiverseLauncher");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "config.xml"), "<Settings/>");

        StartupManager.Uninstall();
        // A second uninstall with no folder left must not throw.
        StartupManager.Uninstall();

        Assert.False(Directory.Exists(folder));
    }
}
