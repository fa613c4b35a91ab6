/*
 * Starts the output process and runs the display window it shows. Startup parses the command-line
 * switches and builds configuration from JSON files plus in-memory overrides. It then registers
 * file logging, an offline API stub and the fill-ad placement services, and creates one
 * DisplayWindow. The window either appears at once or waits hidden off-screen until a
 * make-active-at time. Two named-pipe clients then link it to another process: one streams
 * countdown progress as JSON lines, the other reads one-line commands. A per-process bootstrap log
 * records each step and failure before, and alongside, the regular file logger.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using LedPanelDisplay.Services;
using LedPanelDisplay.Services.FillPlacement;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LedPanelOutput.Configuration;

namespace LedPanelOutput;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Each value prefix is matched case-insensitively with StartsWith, and the value is the rest
    /// of the argument, trimmed. Every value except start-at-interval also loses surrounding double
    /// quotes when it begins with one.
    /// </summary>
    private const string AssetsPathArgPrefix = "--assets-path=";
    private const string ProgressPipeArgPrefix = "--progress-pipe=";
    private const string CommandPipeArgPrefix = "--command-pipe=";
    private const string MakeActiveAtArgPrefix = "--make-active-at=";
    private const string StartAtIntervalArgPrefix = "--start-at-interval=";
    private const string UiCultureArgPrefix = "--ui-culture=";
    /// <summary>
    /// The two flags must equal the whole argument (ignoring case) and take no value.
    /// </summary>
    private const string NormalWindowModeArg = "--normal";
    private const string DebugModeArg = "--debug";
    /// <summary>
    /// Cached by BootstrapLogPath so every bootstrap line in one process goes to the same file.
    /// </summary>
    private static string? _bootstrapLogPath;

    /// <summary>
    /// The path is computed on first access, so its timestamp is the UTC time of the first
    /// bootstrap line. The process id keeps files from concurrent processes apart.
    /// </summary>
    private static string BootstrapLogPath
        => _bootstrapLogPath ??= Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory,
            "logs",
            $"ledpanel-output-bootstrap-{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Environment.ProcessId}.log");

    /// <summary>
    /// Any directory part of the input is dropped. Example: "ledpanel-output.log" gives stem
    /// "ledpanel-output" and ext ".log", so the result is
    /// "ledpanel-output-&lt;yyyyMMdd-HHmmss&gt;-&lt;pid&gt;.log", to be combined with the logs
    /// folder by the caller.
    /// </summary>
    private static string MakeUniqueLogFileName(string baseFileName)
    {
        var stem = Path.GetFileNameWithoutExtension(baseFileName);
        var ext = Path.GetExtension(baseFileName);
        return $"{stem}-{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Environment.ProcessId}{ext}";
    }

    /// <summary>
    /// Creates the logs folder on demand and appends one UTC line tagged [BOOT]. Every exception is
    /// swallowed, so a log failure can never abort startup or an exception handler that calls this.
    /// </summary>
    private static void BootstrapLog(string message)
    {
        try
        {
            var dir = Path.GetDirectoryName(BootstrapLogPath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            var line = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}Z [BOOT] {message}{Environment.NewLine}";
            File.AppendAllText(BootstrapLogPath, line);
        }
        catch
        {
            // ignore bootstrap log failures
        }
    }

    /// <summary>
    /// Lets other types in this assembly write to the same per-process bootstrap file.
    /// </summary>
    internal static void AppendBootstrapLog(string message) => BootstrapLog(message);

    protected override void OnStartup(System.Windows.StartupEventArgs e)
    {
        base.OnStartup(e);
        // The default culture is applied before anything else, so any text shown before the
        // command line is parsed uses it; RunStartup applies it again once --ui-culture is known.
        OutputUiCulture.Apply("is-IS");

        // Both handlers only log and do not mark exceptions handled, so a crash still ends the
        // process but leaves a trace in the bootstrap file.
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            BootstrapLog($"UnhandledException: {args.ExceptionObject}");
        Dispatcher.UnhandledException += (_, args) =>
            BootstrapLog($"DispatcherUnhandledException: {args.Exception}");

        try
        {
            // Failures are logged and rethrown. Errors from the service-provider part are already
            // logged inside RunStartup, so they appear twice.
            RunStartup(e);
        }
        catch (Exception ex)
        {
            BootstrapLog($"Startup failed: {ex}");
            throw;
        }
    }

    /// <summary>
    /// The order matters: arguments, then culture, then the assets-path check, then configuration,
    /// services and window. Pipes start last because they need the window.
    /// </summary>
    private void RunStartup(System.Windows.StartupEventArgs e)
    {
        BootstrapLog($"Process started PID={Environment.ProcessId}");
        string? assetsPath = null;
        string? progressPipeName = null;
        string? commandPipeName = null;
        string? makeActiveAtArg = null;
        string? startAtIntervalArg = null;
        string? uiCultureArg = null;
        var normalWindowMode = false;
        var debugMode = false;
        // Unknown arguments are ignored, and a repeated prefix overwrites the earlier value.
        foreach (var arg in e.Args)
        {
            if (arg.StartsWith(AssetsPathArgPrefix, StringComparison.OrdinalIgnoreCase))
            {
                assetsPath = arg[AssetsPathArgPrefix.Length..].Trim();
                // Trim('"') strips quotes at both ends. Example: --assets-path="D:\media" yields
                // D:\media.
                if (assetsPath.Length > 0 && assetsPath[0] == '"')
                    assetsPath = assetsPath.Trim('"');
            }
            else if (arg.StartsWith(ProgressPipeArgPrefix, StringComparison.OrdinalIgnoreCase))
            {
                progressPipeName = arg[ProgressPipeArgPrefix.Length..].Trim();
                if (progressPipeName.Length > 0 && progressPipeName[0] == '"')
                    progressPipeName = progressPipeName.Trim('"');
            }
            else if (arg.StartsWith(CommandPipeArgPrefix, StringComparison.OrdinalIgnoreCase))
            {
                commandPipeName = arg[CommandPipeArgPrefix.Length..].Trim();
                if (commandPipeName.Length > 0 && commandPipeName[0] == '"')
                    commandPipeName = commandPipeName.Trim('"');
            }
            else if (arg.StartsWith(MakeActiveAtArgPrefix, StringComparison.OrdinalIgnoreCase))
            {
                makeActiveAtArg = arg[MakeActiveAtArgPrefix.Length..].Trim();
                if (makeActiveAtArg.Length > 0 && makeActiveAtArg[0] == '"')
                    makeActiveAtArg = makeActiveAtArg.Trim('"');
            }
            else if (arg.StartsWith(StartAtIntervalArgPrefix, StringComparison.OrdinalIgnoreCase))
            {
                // This value is passed on as written, without quote stripping.
                startAtIntervalArg = arg[StartAtIntervalArgPrefix.Length..].Trim();
            }
            else if (arg.StartsWith(UiCultureArgPrefix, StringComparison.OrdinalIgnoreCase))
            {
                uiCultureArg = arg[UiCultureArgPrefix.Length..].Trim();
                if (uiCultureArg.Length > 0 && uiCultureArg[0] == '"')
                    uiCultureArg = uiCultureArg.Trim('"');
            }
            else if (arg.Equals(NormalWindowModeArg, StringComparison.OrdinalIgnoreCase))
            {
                normalWindowMode = true;
            }
            else if (arg.Equals(DebugModeArg, StringComparison.OrdinalIgnoreCase))
            {
                debugMode = true;
            }
        }

        // An explicit --ui-culture wins; otherwise the same default as in OnStartup is applied
        // again.
        OutputUiCulture.Apply(uiCultureArg ?? "is-IS");

        // A missing or whitespace-only assets path stops the process with exit code 1 after a
        // warning box, before any configuration or logging is built.
        if (string.IsNullOrWhiteSpace(assetsPath))
        {
            BootstrapLog("Exiting: missing --assets-path");
            System.Windows.MessageBox.Show(
                LedPanelOutput.Resources.Ui.MissingAssetsPath,
                LedPanelOutput.Resources.Ui.AppTitle,
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
            ExitWithCode(1);
            return;
        }

        var baseDir = AppDomain.CurrentDomain.BaseDirectory;
        // Later sources override earlier ones: appsettings.json, then the environment file named
        // from ASPNETCORE_ENVIRONMENT (default Production), then the command-line values. An
        // absent make-active-at or start-at-interval becomes an empty string.
        var configBuilder = new ConfigurationBuilder()
            .SetBasePath(baseDir)
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: false)
            .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production"}.json", optional: true, reloadOnChange: false)
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["LocalSettings:AssetsPath"] = assetsPath,
                ["LocalSettings:MakeActiveAtUtc"] = makeActiveAtArg ?? "",
                ["LocalSettings:StartAtInterval"] = startAtIntervalArg ?? ""
            })
            // --normal and --debug only switch on; without them appsettings.json decides.
            .AddInMemoryCollection(normalWindowMode ? [new("LocalSettings:NormalWindowMode", "true")] : [])
            .AddInMemoryCollection(debugMode ? [new("LocalSettings:DebugMode", "true")] : []);

        BootstrapLog("Building configuration");
        // Both JSON files are optional, so a missing file gives no error here.
        var configuration = configBuilder.Build();
        BootstrapLog("Configuration built");
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);

        // File logs share the logs folder beside the executable with the bootstrap log.
        var logDir = Path.Combine(baseDir, "logs");
        if (!Directory.Exists(logDir))
            Directory.CreateDirectory(logDir);
        // Always use base file name with timestamp and process id (<FileName>-yyyyMMdd-HHmmss-pid.log).
        var fileName = configuration["Logging:File:FileName"] ?? "ledpanel-output.log";
        // A configured name that does not start with "ledpanel-output" is replaced by the default,
        // so every log file name follows the same pattern.
        if (!fileName.StartsWith("ledpanel-output", StringComparison.OrdinalIgnoreCase))
            fileName = "ledpanel-output.log";
        var effectiveFileName = MakeUniqueLogFileName(fileName);
        var logFilePath = Path.Combine(logDir, effectiveFileName);

        var configLevel = configuration["Logging:LogLevel:Default"];
        // Only the value "Debug" (any case) lowers the level; any other value, or none, gives
        // Information.
        var fileMinLevel = configLevel?.Equals("Debug", StringComparison.OrdinalIgnoreCase) == true
            ? LogLevel.Debug
            : LogLevel.Information;

        services.AddLogging(builder =>
        {
            // The same level feeds the file provider and the global minimum, so nothing below it
            // reaches the file.
            builder.AddProvider(new LedPanelDisplay.Logging.FileLoggerProvider(logFilePath, fileMinLevel));
            builder.SetMinimumLevel(fileMinLevel);
        });
        // Both strategies stay registered under one interface. A consumer asking for all
        // implementations gets them in registration order, while a single resolution gets the last
        // one registered.
        services.AddSingleton<IApiService, StubApiService>();
        services.AddSingleton<IFillAdPlacementStrategy, PanelFirstFillAdPlacementStrategy>();
        services.AddSingleton<IFillAdPlacementStrategy, AdsFirstFillAdPlacementStrategy>();
        services.AddSingleton<IFillAdPlacementService, FillAdPlacementService>();
        // hideFooter comes from LocalSettings:NormalWindowMode, which is true when --normal was
        // given or set in appsettings. The window is transient but resolved only once below.
        services.AddTransient<DisplayWindow>(sp =>
        {
            var hideFooter = configuration.GetValue<bool>("LocalSettings:NormalWindowMode", false);
            return new DisplayWindow(
                sp.GetRequiredService<IApiService>(),
                configuration,
                sp.GetRequiredService<ILogger<DisplayWindow>>(),
                sp.GetRequiredService<IFillAdPlacementService>(),
                hideFooter,
                outputWindow: true);
        });

        BootstrapLog("Service collection configured");
        try
        {
            BootstrapLog("Building service provider");
            var serviceProvider = services.BuildServiceProvider();
            var logger = serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger("LedPanelOutput");
            logger.LogInformation("LedPanelOutput running; showing DisplayWindow (assets-path={AssetsPath})", assetsPath);

            BootstrapLog("Creating DisplayWindow");
            var displayWindow = serviceProvider.GetRequiredService<DisplayWindow>();
            // Closing the window is the normal way the process ends, with exit code 0.
            displayWindow.Closed += (_, _) =>
            {
                logger.LogInformation("DisplayWindow closed; exiting process");
                ExitWithCode(0);
            };

            // Defer showing until make-active-at when present, so the window appears at the right time.
            bool shouldShowImmediately = true;
            DateTime makeActiveAtUtc = default;
            if (!string.IsNullOrWhiteSpace(makeActiveAtArg))
            {
                try
                {
                    // Text with an offset or Z is parsed into local time and converted back to UTC
                    // here; text without a zone is taken as local time. Unparseable text leaves
                    // the window showing immediately.
                    if (DateTime.TryParse(makeActiveAtArg, System.Globalization.CultureInfo.InvariantCulture, out var parsedUtc))
                    {
                        makeActiveAtUtc = parsedUtc.ToUniversalTime();
                        shouldShowImmediately = false;
                    }
                }
                catch (ArgumentException)
                {
                    BootstrapLog("Make-active-at parse failed (invalid format); starting visible");
                }
            }

            if (!shouldShowImmediately)
            {
                // Show window off-screen and hidden so all WPF work (layout, prepare, MediaElement) completes without flash on primary screen.
                displayWindow.Left = -20000;
                displayWindow.Top = -20000;
                displayWindow.Visibility = System.Windows.Visibility.Hidden;
                displayWindow.WindowState = System.Windows.WindowState.Normal;
                displayWindow.Topmost = true;
                BootstrapLog("Window positioned off-screen and hidden until make-active-at");
            }

            BootstrapLog("Calling DisplayWindow.Show()");
            // Show runs in both paths so the window's load work happens now, whether or not it
            // will be visible yet.
            displayWindow.Show();

            if (!shouldShowImmediately)
            {
                // Window stays hidden until scene is active; DisplayWindow brings it on screen when the scene starts.
                displayWindow.Visibility = System.Windows.Visibility.Hidden;
                displayWindow.Left = -20000;
                displayWindow.Top = -20000;
            }
            else
            {
                // Normal flow: show on screen now.
                displayWindow.Left = 0;
                displayWindow.Top = 0;
                displayWindow.WindowState = System.Windows.WindowState.Normal;
                displayWindow.Topmost = true;
                displayWindow.Activate();
                displayWindow.ApplyStayBehindZOrder();
            }
            BootstrapLog($"Show() returned; window Left={displayWindow.Left} Top={displayWindow.Top} Width={displayWindow.Width} Height={displayWindow.Height} Visibility={displayWindow.Visibility}");
            BootstrapLog("Hint: 800x400 is the WPF placeholder until Loaded runs and the scene sets the client size; final px/DIP follow in SCENE / WINDOW / CONTENT_RENDERED lines.");
            logger.LogInformation("DisplayWindow.Show() returned");
            if (!shouldShowImmediately)
            {
                // Pipe connection deferred until after make-active-at so server never gets "All pipe instances are busy" when client is early.
                // Pipe clients connect 1.5 seconds after the activation time. A client that
                // connects early could take the server's only pipe instance and make later
                // connections fail with "All pipe instances are busy".
                var connectAt = makeActiveAtUtc.AddSeconds(1.5);
                // Example: with make-active-at 10 s ahead, connectAt is 11.5 s ahead and the delay
                // is 11500 ms. A time already past gives 100 ms; a time more than two minutes
                // ahead is cut to 120000 ms, so the pipes then connect before the activation.
                var delayMs = (connectAt - DateTime.UtcNow).TotalMilliseconds;
                if (delayMs < 100) delayMs = 100;
                if (delayMs > 120000) delayMs = 120000;
                // DispatcherTimer raises Tick on the UI thread. Stopping it on the first tick
                // makes it a one-shot.
                var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(delayMs) };
                timer.Tick += (_, _) =>
                {
                    timer.Stop();
                    // Fire-and-forget: each client catches and logs its own failures, so the
                    // discarded tasks never fault.
                    if (!string.IsNullOrEmpty(progressPipeName)) _ = RunProgressPipeClientAsync(displayWindow, progressPipeName);
                    if (!string.IsNullOrEmpty(commandPipeName)) _ = RunCommandPipeClientAsync(displayWindow, commandPipeName);
                    logger.LogInformation("Pipe clients started (deferred until after make-active-at)");
                };
                timer.Start();
                logger.LogInformation("Pipe connection deferred until {ConnectAt:o} (after make-active-at) to avoid All pipe instances are busy", connectAt);
            }
            else
            {
                // Without a deferred start, both clients connect right away; an empty pipe name
                // skips that client.
                if (!string.IsNullOrEmpty(progressPipeName)) _ = RunProgressPipeClientAsync(displayWindow, progressPipeName);
                if (!string.IsNullOrEmpty(commandPipeName)) _ = RunCommandPipeClientAsync(displayWindow, commandPipeName);
            }
        }
        catch (Exception ex)
        {
            BootstrapLog($"Startup failed: {ex}");
            throw;
        }
    }

    private void ExitWithCode(int exitCode)
    {
        BootstrapLog($"Process exiting with code={exitCode}");
        // Shutdown asks WPF to close, and Environment.Exit then ends the process at once with the
        // given code.
        Shutdown();
        // Hard exit avoids stale-process appearance caused by delayed background cleanup.
        Environment.Exit(exitCode);
    }

    /// <summary>Sends countdown progress to the client over the pipe (one JSON line per update) until the connection ends.</summary>
    private static async Task RunProgressPipeClientAsync(DisplayWindow displayWindow, string pipeName)
    {
        // If no server accepts within 5 s, ConnectAsync throws a TimeoutException. The outer catch
        // logs it, and the connection is not retried.
        const int connectTimeoutMs = 5000;
        try
        {
            using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
            await pipe.ConnectAsync(connectTimeoutMs);
            using var writer = new StreamWriter(pipe) { AutoFlush = true };
            var jsonOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };
            // The loop polls about every 150 ms for as long as the pipe stays connected.
            while (pipe.IsConnected)
            {
                try
                {
                    // All window values are read in one dispatcher call on the UI thread, so each
                    // message is a consistent snapshot of a single moment.
                    var (progress, text, currentIndex, totalSlides, sponsoredSlots, intervalSeconds, intervalMultiplier, clearCount) = await displayWindow.Dispatcher.InvokeAsync(() =>
                        (
                            displayWindow.SceneCountdownProgress,
                            displayWindow.SceneCountdownText,
                            displayWindow.SceneCountdownCurrentIndex,
                            displayWindow.SceneCountdownTotalSlides,
                            displayWindow.SceneSponsoredSlots,
                            displayWindow.SceneIntervalSeconds,
                            displayWindow.GetIntervalMultiplier(),
                            displayWindow.DisplayClearCount));
                    var payload = new LedPanelDisplay.Models.OutputProgressMessage
                    {
                        Progress = progress,
                        Text = text,
                        CurrentIndex = currentIndex,
                        TotalSlides = totalSlides,
                        SponsoredSlots = sponsoredSlots,
                        IntervalSeconds = intervalSeconds,
                        IntervalMultiplier = intervalMultiplier,
                        DisplayClearCount = clearCount
                    };
                    // Each message is camelCase JSON on its own line. AutoFlush sends every line
                    // at once, so the reader can split messages on newlines.
                    var json = JsonSerializer.Serialize(payload, jsonOptions);
                    await writer.WriteLineAsync(json);
                }
                catch (IOException) { break; }
                catch (InvalidOperationException) { break; }
                await Task.Delay(150);
            }
        }
        catch (Exception ex)
        {
            // Connection failed or lost; the progress channel stays closed for this process.
            BootstrapLog($"Progress pipe ended: {ex}");
        }
    }

    /// <summary>Reads countdown control from the client pipe (e.g. multiplier for extended countdown), same connection pattern as progress pipe.</summary>
    private static async Task RunCommandPipeClientAsync(DisplayWindow displayWindow, string pipeName)
    {
        const int connectTimeoutMs = 5000;
        try
        {
            // The pipe is read-only and opened with the same 5 s connect timeout as the progress
            // pipe.
            using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.In);
            await pipe.ConnectAsync(connectTimeoutMs);
            using var reader = new StreamReader(pipe);
            for (;;)
            {
                // Null means the server closed its end, which ends the client normally.
                var line = await reader.ReadLineAsync();
                if (line == null)
                    break;
                // Because the line is trimmed first, a command with no argument such as "T "
                // becomes "T". It then matches no prefix and falls through to the number fallback,
                // which ignores it.
                line = line.Trim();
                // Prefixes are case-sensitive and need a space after the letter. Example: "M 2"
                // sets the interval multiplier to 2.
                if (line.StartsWith("M ", StringComparison.Ordinal))
                {
                    var numStr = line[2..].Trim();
                    if (double.TryParse(numStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var mult))
                    {
                        // Zero, negative or unparseable multipliers are ignored, and the current
                        // value stays.
                        if (mult > 0)
                            await displayWindow.Dispatcher.InvokeAsync(() => displayWindow.SetIntervalMultiplier(mult));
                    }
                }
                else if (line.StartsWith("T ", StringComparison.Ordinal))
                {
                    var flagStr = line[2..].Trim();
                    // Only "1" or "true" (any case) turn the mode on; any other text, such as
                    // "yes", turns it off.
                    var testMode = flagStr == "1" || flagStr.Equals("true", StringComparison.OrdinalIgnoreCase);
                    await displayWindow.Dispatcher.InvokeAsync(() => displayWindow.SetTestMode(testMode));
                }
                else if (line.StartsWith("H ", StringComparison.Ordinal))
                {
                    var flagStr = line[2..].Trim();
                    var hideAds = flagStr == "1" || flagStr.Equals("true", StringComparison.OrdinalIgnoreCase);
                    await displayWindow.Dispatcher.InvokeAsync(() => displayWindow.SetHideAds(hideAds));
                }
                else if (line.StartsWith("L ", StringComparison.Ordinal))
                {
                    // The culture text is passed to the window as written, with no check here.
                    var value = line[2..].Trim();
                    await displayWindow.Dispatcher.InvokeAsync(() => displayWindow.SetUiCulture(value));
                }
                else
                {
                    // Backward compat: single number = multiplier only
                    if (double.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out var mult))
                    {
                        if (mult > 0)
                            await displayWindow.Dispatcher.InvokeAsync(() => displayWindow.SetIntervalMultiplier(mult));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Connection failed or lost, or a command failed; later commands are not read.
            BootstrapLog($"Command pipe ended: {ex}");
        }
    }

    /// <summary>Stub API for offline playback from local assets folder. Returns empty/fallback.</summary>
    private sealed class StubApiService : IApiService
    {
        public Task<LedPanelDisplay.Models.SceneConfig?> GetClientSceneAsync(string? locationId = null)
            => Task.FromResult<LedPanelDisplay.Models.SceneConfig?>(null);

        /// <summary>
        /// Being expression-bodied, this throws at the call itself rather than returning a faulted
        /// task.
        /// </summary>
        public Task<Stream> GetAdFileAsync(string adGroupId, string adId)
            => throw new NotSupportedException("Output app reads from disk only.");

        public Task<List<LedPanelDisplay.Models.AdGroup>> GetAllAdGroupsAsync()
            => Task.FromResult(new List<LedPanelDisplay.Models.AdGroup>());

        public Task<LedPanelDisplay.Models.AdGroup?> GetAdGroupAsync(string adGroupId)
            => Task.FromResult<LedPanelDisplay.Models.AdGroup?>(null);

        public Task<LedPanelDisplay.Models.ClientPackageInfo> GetLatestClientPackageAsync()
            => Task.FromResult(new LedPanelDisplay.Models.ClientPackageInfo());

        /// <summary>
        /// Heartbeats always report the server as unreachable, and ad-play reports always return
        /// false.
        /// </summary>
        public Task<LedPanelDisplay.Models.LocationHeartbeatResult> SendHeartbeatAsync(string locationId, string hostName, string clientVersion)
            => Task.FromResult(new LedPanelDisplay.Models.LocationHeartbeatResult { Reachable = false });

        public Task<bool> SendAdPlaysAsync(IReadOnlyList<LedPanelDisplay.Models.AdPlayEvent> plays)
            => Task.FromResult(false);
    }
}
