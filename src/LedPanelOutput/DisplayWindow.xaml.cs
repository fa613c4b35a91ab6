/*
 * Runs the panel output window. On load it asks ScenePlayer for the scene, sizes a pixel canvas to
 * cover every output and starts a 50 ms timer. Each tick first waits out any scheduled activation.
 * Once the running interval's time is up, the tick clears it, records its ad plays in the
 * background and plans the next interval, wrapping around the scene's interval list. Render
 * rebuilds the whole canvas from the current plan, or from the test-mode or hidden-ads state, with
 * an optional debug overlay on top. The public countdown members read the same plan and start time
 * that the timer uses.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LedPanelDisplay.Models;
using LedPanelDisplay.Services;
using LedPanelDisplay.Services.FillPlacement;
using LedPanelOutput.Configuration;
using LedPanelOutput.Resources;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace LedPanelOutput;

/// <summary>
/// Plays the active scene on the LED panels: the window covers the scene's pixels (borderless and
/// topmost unless LocalSettings:NormalWindowMode), every interval shows what ScenePlayer plans, and
/// each clear records the ads the interval showed. The pipe clients in App read the countdown
/// members and send the M/T/H/L commands.
/// </summary>
public partial class DisplayWindow : Window
{
    private static readonly IntPtr HwndBottom = new(1);
    private const uint SwpNoSize = 0x0001;
    private const uint SwpNoMove = 0x0002;
    private const uint SwpNoActivate = 0x0010;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

    private readonly ScenePlayer _player;
    private readonly ILogger<DisplayWindow> _logger;
    private readonly bool _hideFooter;
    private readonly bool _borderless;
    private readonly bool _debugMode;
    private readonly int _startAtInterval;
    /// <summary>
    /// 50 ms keeps the footer countdown smooth, and an interval ends roughly within one tick of its
    /// time.
    /// </summary>
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(50) };
    /// <summary>
    /// Keyed by file path, ignoring case. A null value remembers a file that failed, so it is not
    /// tried again.
    /// </summary>
    private readonly Dictionary<string, BitmapImage?> _bitmaps = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Set while the window waits hidden for LocalSettings:MakeActiveAtUtc.</summary>
    private DateTime? _activateAtUtc;
    /// <summary>
    /// Divides interval lengths: 2.0 halves every interval and 0.5 doubles it.
    /// </summary>
    private double _intervalMultiplier = 1.0;
    private bool _testMode;
    private bool _hideAds;
    /// <summary>
    /// Null until the first interval starts, and for as long as the scene is missing or empty.
    /// Every countdown member treats null as nothing playing.
    /// </summary>
    private IntervalPlan? _plan;
    private DateTime _intervalStartUtc;

    public DisplayWindow(
        IApiService api,
        IConfiguration configuration,
        ILogger<DisplayWindow> logger,
        IFillAdPlacementService placement,
        bool hideFooter,
        bool outputWindow)
    {
        InitializeComponent();
        _logger = logger;
        _hideFooter = hideFooter;
        // Only an output window can be borderless, and NormalWindowMode turns that off for it.
        _borderless = outputWindow && !configuration.GetValue("LocalSettings:NormalWindowMode", false);
        _debugMode = configuration.GetValue("LocalSettings:DebugMode", false);
        _player = new ScenePlayer(api, placement, configuration["LocalSettings:AssetsPath"] ?? "assets", logger);
        // A missing, non-numeric or negative StartAtInterval starts at 0. A value beyond the
        // interval count wraps in StartInterval, so 7 in a scene of 5 intervals starts at index 2.
        _startAtInterval = int.TryParse(configuration["LocalSettings:StartAtInterval"], NumberStyles.Integer,
            CultureInfo.InvariantCulture, out var start) && start >= 0 ? start : 0;
        // Parsed as App parses --make-active-at.
        if (DateTime.TryParse(configuration["LocalSettings:MakeActiveAtUtc"], CultureInfo.InvariantCulture, out var activateAt))
            _activateAtUtc = activateAt.ToUniversalTime();

        Title = Ui.AppTitle;
        if (_borderless)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
        }

        Footer.Visibility = hideFooter ? Visibility.Collapsed : Visibility.Visible;
        _timer.Tick += OnTick;
        Loaded += OnLoaded;
        ContentRendered += (_, _) => App.AppendBootstrapLog(
            $"CONTENT_RENDERED window={ActualWidth:F0}x{ActualHeight:F0} DIP panels={PanelCanvas.Width:F0}x{PanelCanvas.Height:F0} px visibility={Visibility}");
        // The timer stops first so no tick renders onto the cleared canvas; then any playing
        // videos are stopped and closed.
        Closed += (_, _) =>
        {
            _timer.Stop();
            ClearPanels();
        };
    }

    public int DisplayClearCount { get; private set; }

    public int? SceneCountdownCurrentIndex => _plan?.Index;

    /// <summary>
    /// Scene is non-null whenever _plan is set, because plans are only made from a loaded scene
    /// with intervals.
    /// </summary>
    public int? SceneCountdownTotalSlides => _plan == null ? null : _player.Scene!.Intervals.Count;

    public bool[]? SceneSponsoredSlots => _plan == null ? null : _player.SponsoredSlots;

    /// <summary>The running interval's length in seconds: the scene's interval over the multiplier.</summary>
    public double SceneIntervalSeconds => _plan == null ? 0 : IntervalDuration.TotalSeconds;

    /// <summary>The fraction of the running interval still to run; 1 when nothing plays.</summary>
    public double SceneCountdownProgress => _plan == null
        ? 1
        : Math.Clamp(1 - (DateTime.UtcNow - _intervalStartUtc) / IntervalDuration, 0, 1);

    /// <summary>
    /// _plan.Index + 1 makes the count 1-based. Seconds left round up, so a 10 s interval shows 10
    /// at its start and 1 in its last second.
    /// </summary>
    public string SceneCountdownText => _plan == null
        ? Ui.FooterNoScene
        : Ui.FooterCountdown(_plan.Index + 1, _player.Scene!.Intervals.Count,
            (int)Math.Ceiling(SceneCountdownProgress * IntervalDuration.TotalSeconds));

    /// <summary>
    /// IntervalSeconds is floored at 1 before the multiplier is applied, so a missing scene or 0 s
    /// gives 1 s. For example, 10 s at multiplier 2 runs for 5 s.
    /// </summary>
    private TimeSpan IntervalDuration =>
        TimeSpan.FromSeconds(Math.Max(1, _player.Scene?.IntervalSeconds ?? 0) / _intervalMultiplier);

    public double GetIntervalMultiplier() => _intervalMultiplier;

    /// <summary>
    /// Zero or negative values are ignored, which also keeps IntervalDuration from dividing by
    /// zero. Durations are computed on demand, so a change affects the running interval from the
    /// next tick.
    /// </summary>
    public void SetIntervalMultiplier(double multiplier)
    {
        if (multiplier > 0)
            _intervalMultiplier = multiplier;
    }

    /// <summary>Panel numbers instead of ads.</summary>
    public void SetTestMode(bool testMode)
    {
        // Rendering at once applies the change mid-interval. ClearInterval also records no plays
        // while test mode is on.
        _testMode = testMode;
        Render();
    }

    /// <summary>Black panels.</summary>
    public void SetHideAds(bool hideAds)
    {
        // As with test mode, no plays are recorded for an interval that ends while ads are hidden.
        _hideAds = hideAds;
        Render();
    }

    public void SetUiCulture(string uiCulture)
    {
        // Only the title and footer are re-read; panel labels keep their text until the next
        // Render.
        OutputUiCulture.Apply(uiCulture);
        Title = Ui.AppTitle;
        UpdateFooter();
    }

    /// <summary>Sends the window behind the other windows, without moving, sizing or activating it.</summary>
    public void ApplyStayBehindZOrder()
    {
        // The handle is zero before the window has been shown, and the call is then skipped.
        var handle = new WindowInteropHelper(this).Handle;
        if (handle != IntPtr.Zero)
            SetWindowPos(handle, HwndBottom, 0, 0, 0, 0, SwpNoMove | SwpNoSize | SwpNoActivate);
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Only the borderless window stays topmost.
        if (!_borderless)
            Topmost = false;

        // A failed load is logged and treated as no scene, so the window still opens, with black
        // panels.
        try
        {
            await _player.LoadAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not load the scene");
        }

        var scene = _player.Scene;
        if (scene == null)
        {
            App.AppendBootstrapLog("SCENE none: the panels stay black");
        }
        else
        {
            // The canvas reaches the furthest right and bottom edges over all outputs. For
            // example, outputs at Left 0 and 640 with 4 and 2 panels 160 px wide reach 640 and
            // 960, so the width is 960. DefaultIfEmpty and Max(1, …) keep a scene with no outputs
            // at 1 px.
            var widthPx = Math.Max(1, scene.Outputs.Select(o => o.Left + o.PanelCount * scene.PanelWidth).DefaultIfEmpty().Max());
            var heightPx = Math.Max(1, scene.Outputs.Select(o => o.Top + scene.PanelHeight).DefaultIfEmpty().Max());
            // The canvas works in pixels; its layout scale turns them into DIPs for this monitor.
            var dpi = VisualTreeHelper.GetDpi(this);
            PanelCanvas.Width = widthPx;
            PanelCanvas.Height = heightPx;
            // At 150 % scaling DpiScaleX is 1.5, so a 960 px canvas lays out as 640 DIP and lands
            // on 960 physical pixels: one canvas unit per LED pixel.
            PanelCanvas.LayoutTransform = new ScaleTransform(1 / dpi.DpiScaleX, 1 / dpi.DpiScaleY);
            // NaN sizes together with SizeToContent let the window fit itself to the canvas and
            // footer.
            Width = double.NaN;
            Height = double.NaN;
            SizeToContent = SizeToContent.WidthAndHeight;
            App.AppendBootstrapLog(
                $"SCENE id={scene.Id} panel={scene.PanelWidth}x{scene.PanelHeight} px outputs={scene.Outputs.Count} intervals={scene.Intervals.Count} size={widthPx}x{heightPx} px = {widthPx / dpi.DpiScaleX:F0}x{heightPx / dpi.DpiScaleY:F0} DIP");
        }

        UpdateLayout();
        App.AppendBootstrapLog($"WINDOW left={Left} top={Top} size={ActualWidth:F0}x{ActualHeight:F0} DIP borderless={_borderless} footer={!_hideFooter}");
        // With a scheduled activation, the first interval waits for OnTick, which also brings the
        // window on screen.
        if (_activateAtUtc == null)
            StartInterval(_startAtInterval);
        UpdateFooter();
        _timer.Start();
    }

    private void OnTick(object? sender, EventArgs e)
    {
        // Before the activation time the tick returns early, leaving the footer untouched as well.
        if (_activateAtUtc is { } activateAt)
        {
            if (DateTime.UtcNow < activateAt)
                return;
            _activateAtUtc = null;
            StartInterval(_startAtInterval);
            BringOnScreen();
        }

        // ClearInterval runs before StartInterval because it reads the old plan and start time to
        // build that interval's ad plays.
        if (_plan != null && DateTime.UtcNow - _intervalStartUtc >= IntervalDuration)
        {
            ClearInterval();
            // An Index + 1 past the last interval wraps to 0 through StartInterval's modulo.
            StartInterval(_plan.Index + 1);
        }

        UpdateFooter();
    }

    /// <summary>As App shows a window that starts at once: at 0,0, visible, activated, then behind the others.</summary>
    private void BringOnScreen()
    {
        Left = 0;
        Top = 0;
        Visibility = Visibility.Visible;
        WindowState = WindowState.Normal;
        Topmost = _borderless;
        Activate();
        ApplyStayBehindZOrder();
        _logger.LogInformation("Made active at {Now:o}", DateTime.UtcNow);
    }

    private void StartInterval(int index)
    {
        var count = _player.Scene?.Intervals.Count ?? 0;
        // With no scene or no intervals, _plan is left as it was and nothing starts.
        if (count == 0)
            return;

        // The modulo makes any index valid; for example, 5 in a 5-interval scene plans index 0.
        _plan = _player.PlanInterval(index % count);
        _intervalStartUtc = DateTime.UtcNow;
        Render();
    }

    /// <summary>The end of an interval: counts the clear and records the ads it showed.</summary>
    private void ClearInterval()
    {
        // Counted on every clear, including in test or hidden-ads mode, where no plays are
        // recorded.
        DisplayClearCount++;
        if (_plan == null || _testMode || _hideAds)
            return;

        // The measured time, not the planned length, goes into the plays, so a multiplier or a
        // late tick shows up in the recorded seconds.
        var shown = DateTime.UtcNow - _intervalStartUtc;
        // The tick does not wait for the upload. RecordAdPlaysAsync catches its own failures, so
        // none escape unobserved.
        _ = RecordAdPlaysAsync(_player.BuildAdPlays(_plan, _intervalStartUtc, shown.TotalSeconds));
    }

    private async Task RecordAdPlaysAsync(IReadOnlyList<AdPlayEvent> plays)
    {
        try
        {
            await _player.RecordAdPlaysAsync(plays);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not record {Count} ad plays", plays.Count);
        }
    }

    private void Render()
    {
        // Every render starts from an empty canvas, with old videos stopped first.
        ClearPanels();
        var scene = _player.Scene;
        if (scene == null)
            return;

        if (_testMode)
        {
            foreach (var output in scene.Outputs)
            {
                for (var panel = 0; panel < output.PanelCount; panel++)
                {
                    // Right-to-left outputs number their panels from the right; with 4 panels, the
                    // leftmost shows 4 and the rightmost 1.
                    var scanPosition = output.ScanOrder == ScanOrder.RightToLeft ? output.PanelCount - 1 - panel : panel;
                    AddPanelLabel(scene, output, panel, (scanPosition + 1).ToString(CultureInfo.InvariantCulture), debugOverlay: false);
                }
            }
        }
        else if (!_hideAds && _plan != null)
        {
            // Contain keeps the media's aspect ratio within its panels; any other fit mode
            // stretches the media to fill them.
            var stretch = scene.FitMode == SceneFitMode.Contain ? Stretch.Uniform : Stretch.Fill;
            foreach (var placement in _plan.Placements)
            {
                // A video element is always created. An image that failed to load yields null, and
                // its panels stay black.
                FrameworkElement? media = placement.Ad.MediaType == MediaType.Video
                    ? CreateVideo(placement.FilePath, stretch)
                    : LoadBitmap(placement.FilePath) is { } bitmap ? new Image { Source = bitmap, Stretch = stretch } : null;
                if (media == null)
                    continue;
                // A placement spans PanelCount adjacent panels starting at FirstPanel. For
                // example, FirstPanel 2 with 2 panels of 160 px on an output at Left 640 gives a
                // 320 px wide item at x 960.
                media.Width = placement.PanelCount * scene.PanelWidth;
                media.Height = scene.PanelHeight;
                Canvas.SetLeft(media, placement.Output.Left + placement.FirstPanel * scene.PanelWidth);
                Canvas.SetTop(media, placement.Output.Top);
                PanelCanvas.Children.Add(media);
                (media as MediaElement)?.Play();
            }
        }

        // Added after the content so the overlay draws on top.
        if (_debugMode)
        {
            foreach (var output in scene.Outputs)
            {
                for (var panel = 0; panel < output.PanelCount; panel++)
                {
                    var x = output.Left + panel * scene.PanelWidth;
                    AddPanelLabel(scene, output, panel, $"{output.Side} {panel} ({x},{output.Top})", debugOverlay: true);
                }
            }
        }
    }

    /// <summary>
    /// A label on one panel: a panel number on black in test mode, or the debug overlay's red
    /// outline and position over whatever the panel shows.
    /// </summary>
    private void AddPanelLabel(SceneConfig scene, SceneOutput output, int panel, string text, bool debugOverlay)
    {
        // DownOnly lets the Viewbox shrink text that is too wide for the panel, but never enlarge
        // it.
        var label = new Border
        {
            Width = scene.PanelWidth,
            Height = scene.PanelHeight,
            BorderBrush = debugOverlay ? Brushes.Red : Brushes.DimGray,
            BorderThickness = new Thickness(1),
            Background = debugOverlay ? Brushes.Transparent : Brushes.Black,
            Child = new Viewbox
            {
                StretchDirection = StretchDirection.DownOnly,
                Child = new TextBlock { Text = text, Foreground = debugOverlay ? Brushes.Red : Brushes.White, Margin = new Thickness(2) }
            }
        };
        Canvas.SetLeft(label, output.Left + panel * scene.PanelWidth);
        Canvas.SetTop(label, output.Top);
        PanelCanvas.Children.Add(label);
    }

    private MediaElement CreateVideo(string path, Stretch stretch)
    {
        // Manual loading lets Render call Play once the element is placed, and Close on unload
        // releases the media when it leaves the canvas. Videos play muted.
        var video = new MediaElement
        {
            Source = new Uri(path),
            Stretch = stretch,
            IsMuted = true,
            LoadedBehavior = MediaState.Manual,
            UnloadedBehavior = MediaState.Close
        };
        // Rewinding on end loops a short clip for the whole interval.
        video.MediaEnded += (_, _) =>
        {
            video.Position = TimeSpan.Zero;
            video.Play();
        };
        video.MediaFailed += (_, args) => _logger.LogWarning(args.ErrorException, "Video {Path} failed", path);
        return video;
    }

    /// <summary>Loaded once per file and kept; a file that cannot be read stays black.</summary>
    private BitmapImage? LoadBitmap(string path)
    {
        if (_bitmaps.TryGetValue(path, out var cached))
            return cached;

        BitmapImage? bitmap = null;
        try
        {
            bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole file during EndInit, so the file is not held open afterwards;
            // Freeze makes the bitmap read-only and shareable.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(path);
            bitmap.EndInit();
            bitmap.Freeze();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Image {Path} could not be loaded", path);
            bitmap = null;
        }

        // Failures are cached too, so a broken file is logged once and stays black for the life of
        // the window.
        _bitmaps[path] = bitmap;
        return bitmap;
    }

    private void ClearPanels()
    {
        // Videos are stopped and closed before the children are removed, so they stop playing and
        // release their media.
        foreach (var video in PanelCanvas.Children.OfType<MediaElement>())
        {
            video.Stop();
            video.Close();
        }

        PanelCanvas.Children.Clear();
    }

    private void UpdateFooter()
    {
        if (_hideFooter)
            return;
        FooterText.Text = SceneCountdownText;
        FooterProgress.Value = SceneCountdownProgress;
    }
}
