/*
 * Drives the updater's only window. On load it parses the command line, builds UpdateOptions, runs
 * WebApplicationUpdateService on a worker thread, and shows its progress reports in a status text,
 * a progress bar and three step panels. Usage problems, and any exception from the run, are shown
 * in ErrorText and leave the window open. On success it shows the launch state briefly, then
 * closes the window.
 */
using System.Windows;
using System.Windows.Media;

using WebApplicationUpdater.Service;

namespace WebApplicationUpdater;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Skips element zero, which is the executable path, so Parse sees only the switches.
        var args = UpdateCommandLine.Parse(Environment.GetCommandLineArgs().Length > 1
            ? Environment.GetCommandLineArgs()[1..]
            : []);

        // Any help alias, or no switches at all, shows the usage line instead of starting an
        // update.
        if (args.ContainsKey("help") || Environment.GetCommandLineArgs().Length <= 1)
        {
            ShowUsageError("Usage: webapplicationupdater --endpoint <https-url> --extractto <folder> --application <exe> [--appname <name>] [--apikey <value>] [--apikeyheader <name>]");
            return;
        }

        // TryGet treats a blank value as missing, so a switch given without a value also fails
        // here.
        if (!UpdateCommandLine.TryGet(args, "endpoint", out var endpointText) ||
            !UpdateCommandLine.TryGet(args, "extractto", out var extractTo) ||
            !UpdateCommandLine.TryGet(args, "application", out var application))
        {
            ShowUsageError("Missing required arguments: --endpoint, --extractto, --application");
            return;
        }

        // Only absoluteness is checked here. The https rule is enforced by the service, and its
        // ArgumentException reaches the catch below and is shown the same way.
        if (!Uri.TryCreate(endpointText, UriKind.Absolute, out var endpoint))
        {
            ShowUsageError("Invalid --endpoint (must be an absolute https URL).");
            return;
        }

        args.TryGetValue("appname", out var appNameArg);
        args.TryGetValue("apikey", out var apiKey);
        args.TryGetValue("apikeyheader", out var apiKeyHeader);

        // A blank or missing name becomes empty, which SetWindowTitle turns into the generic
        // titles.
        var appNameForUi = string.IsNullOrWhiteSpace(appNameArg) ? string.Empty : appNameArg.Trim();
        SetWindowTitle(appNameForUi);

        // A blank --apikeyheader falls back to the X-Api-Key default. A missing key becomes empty,
        // so the download sends no key header.
        var options = new UpdateOptions
        {
            Endpoint = endpoint,
            ExtractTo = extractTo,
            Application = application,
            ApplicationName = appNameForUi,
            ApiKey = apiKey ?? string.Empty,
            ApiKeyHeader = string.IsNullOrWhiteSpace(apiKeyHeader) ? Constants.XApiKeyHeader : apiKeyHeader
        };

        // Reports can arrive from the worker thread, so the handler goes through the Dispatcher
        // before it touches controls.
        var progress = new Progress<UpdateProgress>(p => Dispatcher.Invoke(() => UpdateProgressUi(p)));

        try
        {
            var updater = new WebApplicationUpdateService();
            // Task.Run keeps the download, the copying and the retry sleeps off the UI thread. The
            // await resumes on the UI thread, so the controls below can be set directly.
            await Task.Run(() => updater.RunAsync(options, progress));

            StatusText.Text = "Update complete. Launching application...";
            SetStep(UpdateStep.Launching);
            ProgressBar.IsIndeterminate = false;
            ProgressBar.Value = 100;
            ProgressDetail.Visibility = Visibility.Collapsed;
            // Keeps the finished state visible for 800 ms before closing; as the last window,
            // closing it ends the app.
            await Task.Delay(800);
            Close();
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorText.Visibility = Visibility.Visible;
            StatusText.Text = "Update failed.";
        }
    }

    private void SetWindowTitle(string appName)
    {
        if (string.IsNullOrWhiteSpace(appName))
        {
            Title = "Updating...";
            TitleText.Text = "Application Update";
        }
        else
        {
            Title          = $"Updating {appName}...";
            TitleText.Text = $"{appName} Update";
        }
    }

    private void ShowUsageError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
        StatusText.Text = "Invalid or missing arguments.";
    }

    private void UpdateProgressUi(UpdateProgress p)
    {
        SetStep(p.Step);

        switch (p.Step)
        {
            case UpdateStep.Downloading:
                StatusText.Text = "Downloading update...";

                // A known positive length gives a determinate bar; e.g. 5242880 of 10485760 bytes
                // shows "5.0 MB / 10.0 MB (50%)". Without a length the bar spins and only the
                // received count is shown.
                if (p.TotalBytes is { } total && total > 0)
                {
                    ProgressBar.IsIndeterminate = false;
                    ProgressBar.Value = p.Percent ?? 0;
                    ProgressDetail.Visibility = Visibility.Visible;
                    ProgressDetail.Text = $"{FormatBytes(p.BytesReceived)} / {FormatBytes(total)} ({p.Percent:F0}%)";
                }
                else
                {
                    ProgressBar.IsIndeterminate = true;
                    ProgressDetail.Visibility = Visibility.Visible;
                    ProgressDetail.Text = $"{FormatBytes(p.BytesReceived)} downloaded";
                }
                break;

            case UpdateStep.Extracting:
                StatusText.Text = "Extracting files...";
                ProgressBar.IsIndeterminate = true;
                ProgressBar.Value = 0;
                ProgressDetail.Visibility = Visibility.Collapsed;
                break;

            case UpdateStep.Launching:
                StatusText.Text = "Launching application...";
                ProgressBar.IsIndeterminate = false;
                ProgressBar.Value = 100;
                ProgressDetail.Visibility = Visibility.Collapsed;
                break;
        }
    }

    /// <summary>
    /// Colours each panel by the enum's declaration order (Downloading &lt; Extracting &lt;
    /// Launching): earlier steps complete, the current one active, later ones idle. For Extracting,
    /// download is complete, extract is active and launch is idle. The launch panel never shows the
    /// complete colour.
    /// </summary>
    private void SetStep(UpdateStep current)
    {
        var completeColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D1FAE5")!);
        var activeColor   = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E0E7FF")!);
        var idleColor     = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F3F4F6")!);

        StepDownload.Background = current switch
        {
            UpdateStep.Downloading => activeColor,
            >= UpdateStep.Extracting => completeColor,
            _ => idleColor
        };

        StepExtract.Background = current switch
        {
            < UpdateStep.Extracting => idleColor,
            UpdateStep.Extracting   => activeColor,
            _                       => completeColor
        };

        StepLaunch.Background = current switch
        {
            < UpdateStep.Launching => idleColor,
            _                      => activeColor
        };
    }

    /// <summary>
    /// Divides by 1024 until the value is below 1024 or the largest unit is reached; e.g. 1536
    /// gives "1.5 KB", and anything past GB stays in GB.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        string[] sizes = ["B", "KB", "MB", "GB"];
        var i = 0;
        double value = bytes;
        while (value >= 1024 && i < sizes.Length - 1) { value /= 1024; i++; }
        return $"{value:F1} {sizes[i]}";
    }
}
