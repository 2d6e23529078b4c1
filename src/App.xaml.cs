/*
 * Allows one launcher process at a time through a named mutex, reads the -l and -u switches and
 * starts the logger. It then either uninstalls and exits, or shows a splash screen that runs the
 * startup sequence and opens MainWindow on success. During startup ShutdownMode is explicit, so
 * closing the splash does not end the app. It is set back to OnLastWindowClose afterwards. One
 * lazily created HttpClient is shared and disposed on exit.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.IO;
using QuareTia.Core;

namespace QuareTia;

public partial class App : Application
{
    /// <summary>
    /// Held for the whole process lifetime. _ownsMutex records whether this process acquired it,
    /// because only the owner may release it.
    /// </summary>
    private static Mutex? _instanceMutex;
    private static bool _ownsMutex;
    private static HttpClient? _httpClient;
    
    public static HttpClient HttpClient
    {
        get
        {
            // Created on first access with a 30-second timeout and reused after that until OnExit
            // disposes it.
            if (_httpClient == null)
            {
                _httpClient = new HttpClient(new HttpClientHandler())
                {
                    Timeout = TimeSpan.FromSeconds(30)
                };
            }
            return _httpClient;
        }
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        
        // With initiallyOwned true, isNewInstance is true only when this call created the mutex,
        // and then this thread owns it.
        _instanceMutex = new Mutex(true, "MultiverseLauncherSingleInstance", out bool isNewInstance);
        _ownsMutex = isNewInstance;
        
        if (!isNewInstance)
        {
            MessageBox.Show(
                "The launcher is already running.\n\nOnly one instance of the launcher can run at a time.",
                "Launcher Already Running",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            // A second instance leaves _ownsMutex false, so OnExit disposes the handle without
            // releasing it.
            Current.Shutdown();
            return;
        }

        // Set ShutdownMode to prevent premature exit
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // Parse command line arguments
        bool enableLogging = e.Args.Contains("-l");
        // Contains matches whole arguments exactly, so "-u" matches but "-U" or "/u" does not.
        bool uninstall = e.Args.Contains("-u");

        // Initialize logger
        string logPath = Path.Combine(Directory.GetCurrentDirectory(), "launcher.log");
        // The log goes to the current working directory, which may differ from the executable's
        // folder.
        Logger.Initialize(enableLogging, logPath);

        // Handle uninstall
        if (uninstall)
        {
            // Runs before any window is created. Shutdown is called explicitly because
            // ShutdownMode is OnExplicitShutdown at this point.
            Core.StartupManager.Uninstall();
            Shutdown();
            return;
        }

        // Show splash screen
        var splashScreen = new SplashWindow();

        // Handle startup when splash is ready
        splashScreen.ContentRendered += async (s, args) =>
        {
            // Waiting for ContentRendered makes sure the splash is painted before the startup work
            // begins.
            await RunStartupAsync(splashScreen, enableLogging);
        };

        splashScreen.Show();
    }

    private async Task RunStartupAsync(SplashWindow splashScreen, bool enableLogging)
    {
        // The finally block restores OnLastWindowClose whether startup succeeds, exits early or
        // throws.
        try
        {
            var startupManager = new Core.StartupManager(
                "https://test.launcher.example/launcher/",
                HttpClient)
            {
                StatusUpdateCallback = async status =>
                {
                    // Sets the text at Render priority. The empty Background-priority invoke then
                    // waits until that render has been processed, and the 500 ms delay keeps each
                    // status readable, so every status update adds at least half a second.
                    await splashScreen.Dispatcher.InvokeAsync(new Action(() =>
                    {
                        splashScreen.StatusText = status;
                    }), System.Windows.Threading.DispatcherPriority.Render);
                    await splashScreen.Dispatcher.InvokeAsync(new Action(delegate { }), System.Windows.Threading.DispatcherPriority.Background);
                    await Task.Delay(500);
                }
            };

            var result = await startupManager.RunStartupSequenceAsync();

            // Closed before any message box; with explicit shutdown mode this alone does not end
            // the process.
            splashScreen.Close();

            // Startup stops on failure, and also on success when exit is requested. A message is
            // shown only if there is text.
            if (!result.Success || result.ShouldExitApplication)
            {
                if (!string.IsNullOrEmpty(result.Message))
                {
                    MessageBox.Show(
                        result.Message,
                        "Startup",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
                
                Shutdown();
                return;
            }

            // Launch main window
            var mainWindow = new MainWindow();
            mainWindow.Show();
        }
        finally
        {
            // Reset ShutdownMode to normal after managing windows
            ShutdownMode = ShutdownMode.OnLastWindowClose;
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        if (_ownsMutex)
        {
            // ReleaseMutex throws when called by a non-owner, so it is called only after ownership
            // was gained.
            _instanceMutex?.ReleaseMutex();
        }
        _instanceMutex?.Dispose();
        _httpClient?.Dispose();
        base.OnExit(e);
    }
}
