/*
 * Boots the WPF display client: command-line switches are parsed into static flags, layered JSON
 * configuration is built with in-memory overrides from those flags, and an initial setup dialog
 * runs when the configuration needs it. Logging, the API client and the sync service are then
 * registered in a DI container and the main window is shown. ClientPairingGuard is started during
 * startup and is fed response bodies through ApiHttpClient's ApiKeyRejected callback. On a key
 * rejection it runs a re-pair dialog on the UI thread and relaunches the process with the original
 * arguments.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using LedPanelDisplay.Configuration;
using LedPanelDisplay.Logging;
using LedPanelDisplay.Resources;
using LedPanelDisplay.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CommandLine;
using System.Collections.Generic;

namespace LedPanelDisplay;

public partial class App : Application
{
    /// <summary>
    /// Built at the end of OnStartup and disposed in OnExit; it stays null if startup returns early
    /// after a cancelled setup.
    /// </summary>
    private ServiceProvider? _serviceProvider;
    private IConfiguration? _configuration;
    private ILogger? _appLogger;
    private string? _logFilePath;
    /// <summary>
    /// These static flags are set by ParseCommandLineArgs and read by BuildConfiguration, so
    /// parsing must run before the first configuration build.
    /// </summary>
    private static bool _normalWindowMode;
    private static bool _debugMode;
    private static bool _noAutoSync;
    private static bool _noUpdate;
    private static string? _locationIdOverride;

    /// <summary>
    /// Each run writes a new file (base name + UTC timestamp + PID) so a locked log from another
    /// process or a prior run never blocks startup. Set <c>Logging:File:FileName</c> only; do not
    /// append a timestamp in config.
    /// </summary>
    private static string MakeUniqueLogFileName(string baseFileName)
    {
        // For "ledpanel-client.log" in process 4120 the result has the form
        // "ledpanel-client-yyyyMMdd-HHmmss-4120.log", with the current UTC time filled in.
        var nameNoExt = Path.GetFileNameWithoutExtension(baseFileName);
        var ext = Path.GetExtension(baseFileName);
        return $"{nameNoExt}-{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Environment.ProcessId}{ext}";
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        // With the default mode, closing the setup dialog, which would be the only open window,
        // would end the application before the main window exists.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        base.OnStartup(e);

        ParseCommandLineArgs(e.Args);

        var configBase = AppDomain.CurrentDomain.BaseDirectory;
        // Migration runs before the configuration is built so that the built configuration reads
        // the migrated files.
        ClientSetup.MigrateMachineSettingsIfNeeded(configBase);
        var configuration = BuildConfiguration(configBase);
        // The culture is applied before any setup UI appears, so dialogs use the configured
        // language.
        ClientUiCulture.Apply(ClientUiCulture.FromConfiguration(configuration));
        // When this returns true the configuration is rebuilt from the files.
        if (ClientSetup.EnsureDefaultBaseUrl(configBase, configuration))
        {
            configuration = BuildConfiguration(configBase);
        }
        // The guard is started before any ApiHttpClient exists and keeps e.Args for a later
        // restart.
        ClientPairingGuard.Start(configBase, e.Args);

        if (ClientSetup.NeedsSetup(configuration))
        {
            var setup = new InitialSetupWindow(configBase, configuration);
            // Any result other than true, such as cancelling or closing the dialog, exits with
            // code 1.
            if (setup.ShowDialog() != true)
            {
                Shutdown(1);
                return;
            }

            // Rebuilt so that values saved by the setup dialog are picked up, and the culture is
            // applied again from them.
            configuration = BuildConfiguration(configBase);
            ClientUiCulture.Apply(ClientUiCulture.FromConfiguration(configuration));
        }

        var services = new ServiceCollection();

        services.AddSingleton<IConfiguration>(configuration);
        _configuration = configuration;

        var logsDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
        if (!Directory.Exists(logsDirectory))
        {
            Directory.CreateDirectory(logsDirectory);
        }

        var baseFileName = configuration["Logging:File:FileName"] ?? "ledpanel-client.log";
        var logFileName = MakeUniqueLogFileName(baseFileName);
        _logFilePath = Path.Combine(logsDirectory, logFileName);

        // Only "Debug", in any letter case, selects Debug. Any other value, or no value at all,
        // gives Information. The chosen level is used both for the file provider and as the global
        // minimum.
        var minimumLevel = configuration.GetSection("Logging:LogLevel")["Default"];
        var fileMinLevel = minimumLevel?.Equals("Debug", StringComparison.OrdinalIgnoreCase) == true
            ? Microsoft.Extensions.Logging.LogLevel.Debug
            : Microsoft.Extensions.Logging.LogLevel.Information;

        services.AddLogging(builder =>
        {
            builder.AddConsole();
            builder.AddProvider(new FileLoggerProvider(_logFilePath, fileMinLevel));
            builder.SetMinimumLevel(fileMinLevel);
        });

        // The singleton wraps its own HttpClient. ApiKeyRejected routes response bodies to the
        // pairing guard, which decides whether to prompt for re-pairing.
        services.AddSingleton<ApiHttpClient>(sp =>
        {
            var httpClient = new HttpClient();
            var config = sp.GetRequiredService<IConfiguration>();
            var apiLogger = sp.GetService<ILogger<ApiHttpClient>>();
            return new ApiHttpClient(httpClient, config, apiLogger) { ApiKeyRejected = ClientPairingGuard.TryNoteApiKeyRejection };
        });

        services.AddScoped<IApiService, ApiService>();
        services.AddSingleton<ISyncService, SyncService>();

        services.AddTransient<MainWindow>(sp =>
        {
            var syncService = sp.GetRequiredService<ISyncService>();
            var logger = sp.GetRequiredService<ILogger<MainWindow>>();
            var config = sp.GetRequiredService<IConfiguration>();
            // --noautosync and --noupdate reach MainWindow as constructor arguments, not through
            // configuration.
            return new MainWindow(syncService, logger, config, sp, _noAutoSync, _noUpdate);
        });

        _serviceProvider = services.BuildServiceProvider();

        var loggerFactory = _serviceProvider.GetRequiredService<ILoggerFactory>();
        _appLogger = loggerFactory.CreateLogger("App");
        // Until this call, the guard has no logger and its log calls are skipped.
        ClientPairingGuard.SetLogger(_appLogger);
        if (_appLogger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            _appLogger.LogInformation("Configuration loaded from: {ConfigBase} | Log file: {LogPath}", configBase, _logFilePath);
        if (_appLogger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information) && !string.IsNullOrWhiteSpace(_locationIdOverride))
            _appLogger.LogInformation("LocalSettings:LocationId overridden from command line: {LocationId}", _locationIdOverride.Trim());

        // Handlers are registered only after the logger exists, so exceptions thrown earlier in
        // startup are not seen by them.
        RegisterGlobalExceptionHandlers();

        var mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
        // The saved position is applied before Show so the window first appears in place.
        mainWindow.ApplySavedWindowPosition();
        MainWindow = mainWindow;
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        mainWindow.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Disposing the provider disposes the disposable services the container created.
        _serviceProvider?.Dispose();
        base.OnExit(e);
    }

    private void RegisterGlobalExceptionHandlers()
    {
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            var ex = args.ExceptionObject as Exception;
            LogUnhandledException("AppDomain.UnhandledException", ex, args.IsTerminating);
        };

        Dispatcher.UnhandledException += (_, args) =>
        {
            // This handler only logs. Handled is left unset, so the exception continues its normal
            // course.
            LogUnhandledException("Dispatcher.UnhandledException", args.Exception, isTerminating: false);
        };

        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            LogUnhandledException("TaskScheduler.UnobservedTaskException", args.Exception, isTerminating: false);
            // SetObserved marks the task exception as observed once it is logged.
            args.SetObserved();
        };
    }

    private void LogUnhandledException(string source, Exception? ex, bool isTerminating)
    {
        // Example: a terminating exception with Message "boom" gives
        // "[AppDomain.UnhandledException] Application is terminating. boom".
        var message = $"[{source}] {(isTerminating ? "Application is terminating. " : "")}{ex?.Message}";

        try
        {
            // When the logger is present and succeeds, the method returns here. If the logger is
            // null or throws, control reaches the direct file append below.
            if (_appLogger != null)
            {
                _appLogger.LogCritical(ex, "{Source}: {Message}", source, message);
                return;
            }
        }
        catch
        {
            // Fall through to file fallback.
        }

        // Fallback: write directly to the log file if the logger isn't available.
        try
        {
            // This is _logFilePath, which stays null until OnStartup sets it, so nothing is
            // written before then.
            var path = GetLogFilePathFromConfiguration();
            if (!string.IsNullOrEmpty(path))
            {
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                var exText = ex?.ToString() ?? "(null)";
                var line = $"{timestamp} [CRITICAL] App: {message}{System.Environment.NewLine}{exText}{System.Environment.NewLine}";
                File.AppendAllText(path, line);
            }
        }
        catch
        {
            // Last resort: suppressed to avoid recursive crashes.
        }
    }

    private string? GetLogFilePathFromConfiguration()
    {
        return _logFilePath;
    }

    private static void ParseCommandLineArgs(string[] args)
    {
        // If parsing fails, WithParsed is not invoked and every flag keeps its default of false or
        // null.
        CommandLine.Parser.Default.ParseArguments<CommandLineOptions>(args)
            .WithParsed(options =>
            {
                _normalWindowMode = options.Normal;
                _debugMode = options.Debug;
                _noAutoSync = options.NoAutoSync;
                _noUpdate = options.NoUpdate;
                _locationIdOverride = string.IsNullOrWhiteSpace(options.Location) ? null : options.Location.Trim();
            });
    }

    private static IConfigurationRoot BuildConfiguration(string configBase)
    {
        // Later sources override earlier ones: appsettings.json, then the environment file, then
        // appsettings.Local.json, then the in-memory overrides below.
        var builder = new ConfigurationBuilder()
            .SetBasePath(configBase)
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
            .AddJsonFile($"appsettings.{ClientSetup.GetEnvironmentName()}.json", optional: true, reloadOnChange: true)
            .AddJsonFile("appsettings.Local.json", optional: true, reloadOnChange: true);

        // Added after the JSON files so the command-line location wins over any file value.
        if (!string.IsNullOrWhiteSpace(_locationIdOverride))
        {
            builder.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["LocalSettings:LocationId"] = _locationIdOverride.Trim()
            });
        }

        // --normal and --debug go the same way; MainWindow hands them on to LedPanelOutput.
        if (_normalWindowMode)
            builder.AddInMemoryCollection([new("LocalSettings:NormalWindowMode", "true")]);
        if (_debugMode)
            builder.AddInMemoryCollection([new("LocalSettings:DebugMode", "true")]);

        return builder.Build();
    }
}

/// <summary>
/// Watches API responses for a revoked/mismatched pairing key and asks the operator for a new pairing code.
/// </summary>
internal static class ClientPairingGuard
{
    /// <summary>
    /// The check looks for this text anywhere in the body, ignoring case.
    /// </summary>
    private const string ApiKeyRejectionBody = "Valid API key required";

    private static string? _configBase;
    private static ILogger? _logger;
    /// <summary>
    /// Acts as a 0/1 gate, changed with Interlocked, so that only one re-pair prompt is started.
    /// </summary>
    private static int _promptStarted;
    private static string[] _originalArgs = [];

    /// <summary>
    /// Records the base directory used later by BuildConfiguration, InitialSetupWindow and
    /// RestartProcess; it must run before any rejection is handled.
    /// </summary>
    public static void Start(string configBase, IReadOnlyList<string>? startupArgs = null)
    {
        _configBase = configBase;
        _originalArgs = CaptureRestartArgs(startupArgs);
    }

    public static void SetLogger(ILogger logger) => _logger = logger;

    public static void TryNoteApiKeyRejection(string? body)
    {
        if (string.IsNullOrWhiteSpace(body) ||
            !body.Contains(ApiKeyRejectionBody, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // The first caller swaps 0 to 1 and continues. Concurrent or later callers see 1 and
        // return. The gate is not reset after a prompt.
        if (Interlocked.Exchange(ref _promptStarted, 1) != 0)
        {
            return;
        }

        if (_logger?.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Warning) == true)
            _logger.LogWarning("Server rejected this PC's pairing key — asking for a new pairing code");

        var app = Application.Current;
        if (app?.Dispatcher is null)
        {
            // With no dispatcher, the gate is reopened so that a later rejection can try again.
            Interlocked.Exchange(ref _promptStarted, 0);
            return;
        }

        // The callback may run on an HTTP thread, so the dialog work is queued onto the UI thread.
        app.Dispatcher.BeginInvoke(PromptRepairAndRestart);
    }

    private static void PromptRepairAndRestart()
    {
        try
        {
            // A fresh configuration is built without reload watchers and without command-line
            // overrides, for the setup window only.
            var configuration = BuildConfiguration();
            MessageBox.Show(
                Ui.SetupUnpairedMessage,
                Ui.SetupUnpairedTitle,
                MessageBoxButton.OK,
                MessageBoxImage.Warning);

            var setup = new InitialSetupWindow(_configBase!, configuration);
            // A successful re-pair relaunches the process; cancelling exits with code 1.
            if (setup.ShowDialog() == true)
            {
                RestartProcess();
                return;
            }

            Application.Current?.Shutdown(1);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to handle unpaired client");
            Application.Current?.Shutdown(1);
        }
    }

    private static IConfiguration BuildConfiguration()
    {
        return new ConfigurationBuilder()
            .SetBasePath(_configBase!)
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: false)
            .AddJsonFile($"appsettings.{ClientSetup.GetEnvironmentName()}.json", optional: true, reloadOnChange: false)
            .AddJsonFile("appsettings.Local.json", optional: true, reloadOnChange: false)
            .Build();
    }

    private static string[] CaptureRestartArgs(IReadOnlyList<string>? startupArgs)
    {
        // Non-empty startup args are copied. Otherwise the process's own arguments are used, minus
        // element 0, which is the program path. For example, ["app.exe", "-l", "5"] becomes ["-l",
        // "5"].
        if (startupArgs is { Count: > 0 })
        {
            return startupArgs.ToArray();
        }

        var args = Environment.GetCommandLineArgs();
        return args.Length > 1 ? args.Skip(1).ToArray() : [];
    }

    private static void RestartProcess()
    {
        var executable = Environment.ProcessPath;
        // Without a known executable path the process cannot be relaunched, so it just shuts down
        // with code 0.
        if (string.IsNullOrEmpty(executable))
        {
            Application.Current?.Shutdown(0);
            return;
        }

        // UseShellExecute is false so that ArgumentList is used. The working directory is the
        // configuration base, where the settings files live.
        var startInfo = new ProcessStartInfo(executable)
        {
            UseShellExecute = false,
            WorkingDirectory = _configBase!
        };

        foreach (var arg in _originalArgs)
        {
            // Each original argument is added as its own entry, so arguments containing spaces are
            // passed intact.
            startInfo.ArgumentList.Add(arg);
        }

        if (_logger?.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information) == true)
            _logger.LogInformation("Restarting after re-pair");
        // The new process is started before this one shuts down.
        Process.Start(startInfo);
        Application.Current?.Shutdown(0);
    }
}

/// <summary>Command line options for the application (parsed from args).</summary>
internal sealed class CommandLineOptions
{
    [Option('n', "normal", Default = false, HelpText = "Display window in normal mode instead of borderless topmost mode")]
    public bool Normal { get; set; }

    [Option('d', "debug", Default = false, HelpText = "Show debug information (red borders and position labels)")]
    public bool Debug { get; set; }

    [Option("noautosync", Default = false, HelpText = "Do not auto-sync on start or via timer; manual sync still works")]
    public bool NoAutoSync { get; set; }

    [Option("noupdate", Default = false, HelpText = "Disable update check and suppress update prompt on startup")]
    public bool NoUpdate { get; set; }

    /// <summary>
    /// Blank values are ignored and other values are trimmed by ParseCommandLineArgs before they
    /// override the location.
    /// </summary>
    [Option('l', "location", Required = false, HelpText = "Override LocalSettings:LocationId for this run (e.g. --location 123 or -l 123)")]
    public string? Location { get; set; }
}
