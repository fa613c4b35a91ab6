/*
 * Runs the control window that syncs assets on a schedule, sends heartbeats, checks for client
 * updates, and supervises a separate LedPanelOutput.exe process that shows the assets. The child
 * talks to this window over two named-pipe slots keyed by this process's PID: it writes JSON
 * progress lines on one pipe and reads one-letter commands from the other, and commands wait in a
 * capped queue while no writer is connected. A 100 ms UI timer (UpdateCountdown) samples the
 * child's memory and handles, restarts the child if it died, fires threshold restarts and due
 * syncs, and redraws the progress and slide timeline. A planned restart starts a replacement on
 * the inactive slot with a switch time, then a one-shot timer kills the old process and flips the
 * active slot. An update stops every output first and sets a suppress flag that blocks restarts
 * until a failed update resumes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using LedPanelDisplay.Configuration;
using LedPanelDisplay.Helpers;
using LedPanelDisplay.Models;
using LedPanelDisplay.Services;
using LedPanelDisplay.ViewModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Status.Client;
using WebApplicationUpdater;

namespace LedPanelDisplay;

public partial class MainWindow : Window
{
    private readonly ISyncService _syncService;
    private readonly ILogger<MainWindow> _logger;
    private readonly IConfiguration _configuration;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Calls PerformSyncAsync every _syncInterval, but only when not in no-auto-sync mode.
    /// UpdateCountdown can also start a sync when _nextSyncTime comes due. The _isSyncing guard
    /// keeps the two from overlapping.
    /// </summary>
    private readonly DispatcherTimer _syncTimer;
    /// <summary>
    /// Sends a heartbeat every 5 minutes in every mode. A heartbeat can change _autoUpdate and
    /// _autoUpdateAt.
    /// </summary>
    private readonly DispatcherTimer _heartbeatTimer;
    private readonly SyncStatusViewModel _viewModel;
    /// <summary>
    /// When set, the sync timer is never started, no sync runs on load, and the countdown shows
    /// dashes and never starts a sync. The Sync button still works.
    /// </summary>
    private readonly bool _noAutoSyncMode;
    private readonly bool _noUpdateMode;
    private readonly ClientUpdateScheduler _clientUpdateScheduler;
    /// <summary>
    /// One-shot 3 s timer that hides the progress bar after a sync. A new sync stops it, so the bar
    /// cannot vanish while that sync runs.
    /// </summary>
    private DispatcherTimer? _hideProgressTimer;
    /// <summary>
    /// Reentrancy guard for PerformSyncAsync. It is set before the first await and cleared in its
    /// finally. ApplyUiStrings also uses it to pick the Sync button label.
    /// </summary>
    private bool _isSyncing;
    /// <summary>
    /// Set when the user answers No to the update prompt. After that, every prompting update check
    /// returns false for the rest of this window's life, because nothing here resets it.
    /// </summary>
    private bool _updatePromptDismissed;
    /// <summary>
    /// Starts from configuration (default true) and is then overwritten by heartbeat results. The
    /// update scheduler reads it through a lambda, so each change takes effect at its next check.
    /// </summary>
    private bool _autoUpdate;
    /// <summary>
    /// Makes the first CheckForClientUpdateAsync call count as the startup check. With auto-update
    /// on, only that first call may install silently.
    /// </summary>
    private bool _startupUpdateCheckDone;
    private readonly TimeSpan _syncInterval;
    /// <summary>
    /// The output process that is currently shown. It is replaced only by a cold start in
    /// StartOutputProcess or by the swap in the synchronized kill timer.
    /// </summary>
    private Process? _outputProcess;
    /// <summary>
    /// A replacement started with --make-active-at on the inactive pipe slot. It waits here until
    /// the kill timer promotes it. While it is non-null, no other restart is scheduled and no
    /// memory or handle thresholds are checked.
    /// </summary>
    private Process? _pendingOutputProcess;
    /// <summary>
    /// Each of these three is null when its restart rule is not configured. If all three are null,
    /// the metrics line stays collapsed.
    /// </summary>
    private readonly TimeSpan? _outputRestartInterval;
    private readonly int? _outputRestartMemoryMB;
    private readonly int? _outputRestartHandleCount;
    /// <summary>
    /// Created once, on the first OpenDisplayWindow call after an interval is configured, and then
    /// only stopped and started. Its existence also tells the watchdog that the display was opened.
    /// </summary>
    private DispatcherTimer? _outputRestartTimer;
    /// <summary>
    /// Used only to show the timed-restart countdown in the metrics line. It is cleared whenever
    /// the restart timer is stopped.
    /// </summary>
    private DateTime? _nextTimedRestartDueUtc;
    /// <summary>
    /// One-shot timer that completes a planned restart at the switch moment. It is stopped and
    /// cleared wherever a swap is cancelled.
    /// </summary>
    private DispatcherTimer? _synchronizedKillTimer;
    /// <summary>
    /// Start time of the pending replacement. EnsureOutputWindowExists uses it to give a
    /// replacement a 2 s grace period before treating its exit as a failure.
    /// </summary>
    private DateTime? _pendingOutputProcessStartedAt;
    /// <summary>
    /// Set by UpdateCountdown when a memory or handle limit is reached. It is consumed by the
    /// threshold path there, or by the interval timer tick, which then keeps the threshold reason
    /// instead of "timer".
    /// </summary>
    private bool _restartRequestedByThreshold;
    /// <summary>
    /// Set by StopAndWaitForOutputProcesses and cleared only when an update that stopped the
    /// outputs does not go ahead; while set, StartOutputProcess and the watchdog do nothing.
    /// </summary>
    private bool _suppressOutputRestart;
    /// <summary>
    /// Latest progress from the active slot's output. Pipe server tasks write it on pool threads
    /// and the UI thread reads it, so every access holds _progressLock.
    /// </summary>
    private OutputProgressMessage? _lastProgressMessage;

    /// <summary>
    /// Fill for the current slide when it is a club slot. Like the other static brushes and the
    /// rotate transform, it is frozen and shared by every timeline box.
    /// </summary>
    private static readonly SolidColorBrush TimelineClubFill = CreateFrozenBrush(0x2E, 0x7D, 0x32);
    /// <summary>Amber fill for sponsored timeline markers.</summary>
    private static readonly SolidColorBrush TimelineSponsoredFill = CreateFrozenBrush(0xF9, 0xA8, 0x25);
    private static readonly SolidColorBrush TimelineClubBorder = CreateFrozenBrush(0x90, 0x90, 0x90);
    /// <summary>Warm brown outline for sponsored (diamond) markers.</summary>
    private static readonly SolidColorBrush TimelineSponsoredBorder = CreateFrozenBrush(0xC9, 0x8A, 0x2C);
    /// <summary>
    /// A single frozen 45° rotation that every sponsored box uses as its LayoutTransform to draw a
    /// diamond.
    /// </summary>
    private static readonly RotateTransform TimelineDiamondTransform = CreateFrozenRotate(45);
    /// <summary>Throttle Process.Refresh and health reads.</summary>
    private static readonly TimeSpan OutputHealthSampleMinInterval = TimeSpan.FromMilliseconds(750);

    /// <summary>
    /// Freezing makes the brush immutable, so one static instance can be shared across many
    /// elements without WPF change tracking.
    /// </summary>
    private static SolidColorBrush CreateFrozenBrush(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        brush.Freeze();
        return brush;
    }

    private static RotateTransform CreateFrozenRotate(double angle)
    {
        var transform = new RotateTransform(angle);
        transform.Freeze();
        return transform;
    }

    /// <summary>
    /// Reapplies the stored UI culture, then rereads every localized label. It runs from the
    /// constructor and after each language switch. Values built from formatted resource text, such
    /// as the metrics line and the no-auto-sync status, are rebuilt too, because they do not update
    /// themselves.
    /// </summary>
    private void ApplyUiStrings()
    {
        ClientUiCulture.EnsureApplied();
        Title = LedPanelDisplay.Resources.Ui.AppTitle;
        SlowerRun.Text = LedPanelDisplay.Resources.Ui.MainSlower;
        NormalRun.Text = LedPanelDisplay.Resources.Ui.MainNormal;
        FasterRun.Text = LedPanelDisplay.Resources.Ui.MainFaster;
        IntervalLabel.Text = LedPanelDisplay.Resources.Ui.MainInterval;
        IterationsLabel.Text = LedPanelDisplay.Resources.Ui.MainIterations;
        LastOutputStartLabel.Text = LedPanelDisplay.Resources.Ui.MainLastOutputStart;
        TestButton.Content = LedPanelDisplay.Resources.Ui.MainTestMode;
        HideAdsButton.Content = LedPanelDisplay.Resources.Ui.MainHideAds;
        // The label follows _isSyncing, so a language switch during a sync keeps showing the
        // in-progress text.
        SyncButton.Content = _isSyncing ? LedPanelDisplay.Resources.Ui.MainSyncing : LedPanelDisplay.Resources.Ui.MainSyncNow;
        ExitButton.Content = LedPanelDisplay.Resources.Ui.MainExit;
        LanguageIsRun.Text = LedPanelDisplay.Resources.Ui.LanguageIs;
        LanguageEnRun.Text = LedPanelDisplay.Resources.Ui.LanguageEn;
        LanguageToggleText.ToolTip = LedPanelDisplay.Resources.Ui.LanguageToggleTooltip;
        UpdateLanguageToggleAppearance();
        _viewModel.RefreshConnectivityStrings();

        if (OutputRestartMetricsText.Visibility == Visibility.Visible)
        {
            UpdateOutputRestartMetricsDisplay(_cachedOutputMemMb, _cachedOutputHandles);
        }

        // The status is replaced only when idle, so a running sync's status text is not
        // overwritten.
        if (_noAutoSyncMode && !_isSyncing)
        {
            _viewModel.StatusText = LedPanelDisplay.Resources.Ui.StatusNoAutoSync;
        }
    }

    /// <summary>
    /// Shows the active language as bold plain text and the other one in link colour.
    /// </summary>
    private void UpdateLanguageToggleAppearance()
    {
        var isIcelandic = ClientUiCulture.IsCurrentIcelandic();
        LanguageIsRun.FontWeight = isIcelandic ? FontWeights.SemiBold : FontWeights.Normal;
        LanguageEnRun.FontWeight = isIcelandic ? FontWeights.Normal : FontWeights.SemiBold;
        LanguageIsLink.Foreground = isIcelandic
            ? new SolidColorBrush(Color.FromRgb(0x21, 0x21, 0x21))
            : new SolidColorBrush(Color.FromRgb(0x21, 0x96, 0xF3));
        LanguageEnLink.Foreground = isIcelandic
            ? new SolidColorBrush(Color.FromRgb(0x21, 0x96, 0xF3))
            : new SolidColorBrush(Color.FromRgb(0x21, 0x21, 0x21));
    }

    /// <summary>
    /// Normalizes the culture and returns early if it is already applied (ordinal compare), so
    /// clicking the active language does nothing. A failed save is only logged, so the switch still
    /// holds for this session. Finally "L &lt;culture&gt;" goes to the output, or waits in the
    /// command queue if no pipe is connected.
    /// </summary>
    private void SetUiCulture(string uiCulture)
    {
        var normalized = ClientUiCulture.Normalize(uiCulture);
        if (string.Equals(ClientUiCulture.Applied, normalized, StringComparison.Ordinal))
        {
            return;
        }

        ClientUiCulture.Apply(normalized);
        try
        {
            ClientUiCulture.Save(AppDomain.CurrentDomain.BaseDirectory, normalized);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not save UiCulture preference");
        }

        ApplyUiStrings();
        if (OutputRestartMetricsText.Visibility == Visibility.Visible)
        {
            UpdateOutputRestartMetricsDisplay(_cachedOutputMemMb, _cachedOutputHandles);
        }

        SendCommandToOutput("L " + normalized);
    }

    private void LanguageIsLink_Click(object sender, RoutedEventArgs e)
    {
        // Marks the routed event handled so it goes no further up the tree.
        e.Handled = true;
        SetUiCulture("is-IS");
    }

    private void LanguageEnLink_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        SetUiCulture("en-US");
    }

    /// <summary>
    /// Turns a restart reason token list into display text. Example: "memory:812:800,
    /// handles:10500:10000/recovery" loses its "/recovery" suffix, splits into two tokens, each
    /// becomes a localized sentence, they are joined with "; ", and the recovery suffix text is
    /// added at the end. Null or empty input gives the "unspecified" text. Unknown tokens are
    /// passed through unchanged.
    /// </summary>
    private static string FormatRestartReasonForLog(string? reason)
    {
        if (string.IsNullOrEmpty(reason)) return LedPanelDisplay.Resources.Ui.RestartReasonUnspecified;

        var recovery = false;
        if (reason.EndsWith("/recovery", StringComparison.Ordinal))
        {
            recovery = true;
            // Only one trailing "/recovery" is removed. The suffix flag is applied once, after the
            // join.
            reason = reason[..^"/recovery".Length];
        }

        // TrimEntries absorbs the space in the ", " separator that UpdateCountdown uses when it
        // joins reasons.
        var parts = reason.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        var texts = new List<string>();
        foreach (var p in parts)
        {
            // The "handles:" and "memory:" prefix tests come before the bare "handles" and
            // "memory" tests. A prefixed token whose numbers fail to parse matches neither and is
            // shown verbatim.
            if (p.Equals("timer", StringComparison.OrdinalIgnoreCase))
                texts.Add(LedPanelDisplay.Resources.Ui.RestartReasonTimer);
            else if (p.Equals("start", StringComparison.OrdinalIgnoreCase))
                texts.Add(LedPanelDisplay.Resources.Ui.RestartReasonStart);
            else if (p.StartsWith("handles:", StringComparison.Ordinal) &&
                     TryParseTwoIntsAfterPrefix(p, "handles:".Length, out var hc, out var hl))
                texts.Add(LedPanelDisplay.Resources.Ui.RestartReasonHandleCount(hc, hl));
            else if (p.StartsWith("memory:", StringComparison.Ordinal) &&
                     TryParseTwoLongsAfterPrefix(p, "memory:".Length, out var mm, out var ml))
                texts.Add(LedPanelDisplay.Resources.Ui.RestartReasonMemory(mm, ml));
            else if (p.Equals("handles", StringComparison.OrdinalIgnoreCase))
                texts.Add(LedPanelDisplay.Resources.Ui.RestartReasonHandleThreshold);
            else if (p.Equals("memory", StringComparison.OrdinalIgnoreCase))
                texts.Add(LedPanelDisplay.Resources.Ui.RestartReasonMemoryThreshold);
            else if (p.Equals("recovery", StringComparison.OrdinalIgnoreCase))
                texts.Add(LedPanelDisplay.Resources.Ui.RestartReasonRecovery);
            else
                texts.Add(p);
        }

        // The "; " join happens after localization, so each part can carry its own punctuation.
        var text = string.Join("; ", texts);
        if (recovery)
            text += LedPanelDisplay.Resources.Ui.RestartReasonRecoverySuffix;
        return text;
    }

    /// <summary>
    /// Parses "a:b" after the prefix. Example: "handles:10500:10000" leaves "10500:10000"; the
    /// colon is at index 5, giving 10500 and 10000. idx &lt;= 0 rejects an empty first part and idx
    /// &gt;= Length-1 rejects an empty second part. A second colon, as in "1:2:3", leaves "2:3" for
    /// the second parse, which fails.
    /// </summary>
    private static bool TryParseTwoIntsAfterPrefix(string segment, int prefixLen, out int first, out int second)
    {
        first = 0;
        second = 0;
        var rest = segment.AsSpan(prefixLen);
        var idx = rest.IndexOf(':');
        if (idx <= 0 || idx >= rest.Length - 1)
            return false;
        return int.TryParse(rest[..idx], out first) &&
               int.TryParse(rest[(idx + 1)..], out second);
    }

    /// <summary>
    /// Same as the int version, but for the "memory:" token, whose first value comes from a long
    /// working-set figure.
    /// </summary>
    private static bool TryParseTwoLongsAfterPrefix(string segment, int prefixLen, out long first, out long second)
    {
        first = 0;
        second = 0;
        var rest = segment.AsSpan(prefixLen);
        var idx = rest.IndexOf(':');
        if (idx <= 0 || idx >= rest.Length - 1)
            return false;
        return long.TryParse(rest[..idx], out first) &&
               long.TryParse(rest[(idx + 1)..], out second);
    }

    /// <summary>
    /// Formats a countdown at two levels of precision. Examples: 45 s gives "45" plus the seconds
    /// unit; 125 s gives "2m 5s"; 3725 s gives "1h 2m" (seconds dropped); 3600 s gives just the
    /// hours part. The units come from resources and the digits are invariant.
    /// </summary>
    private static string FormatRestartingIn(TimeSpan remaining)
    {
        // Truncates to whole seconds, and negative remainders become 0, so an overdue restart
        // reads as zero seconds.
        var totalSec = Math.Max(0, (int)remaining.TotalSeconds);
        var hoursUnit = LedPanelDisplay.Resources.Ui.MetricsUnitHours;
        var minutesUnit = LedPanelDisplay.Resources.Ui.MetricsUnitMinutes;
        var secondsUnit = LedPanelDisplay.Resources.Ui.MetricsUnitSeconds;
        if (totalSec == 0)
            return "0" + secondsUnit;

        var totalMin = totalSec / 60;
        var sec = totalSec % 60;
        // Seconds are dropped from an hour or more, because totalMin / 60 and totalMin % 60 only
        // carry hours and minutes.
        if (totalMin >= 60)
        {
            var hours = totalMin / 60;
            var minutes = totalMin % 60;
            if (minutes <= 0)
                return hours.ToString(System.Globalization.CultureInfo.InvariantCulture) + hoursUnit;
            return hours.ToString(System.Globalization.CultureInfo.InvariantCulture) + hoursUnit + " " +
                   minutes.ToString(System.Globalization.CultureInfo.InvariantCulture) + minutesUnit;
        }

        if (totalMin > 0)
            return totalMin.ToString(System.Globalization.CultureInfo.InvariantCulture) + minutesUnit + " " +
                   sec.ToString(System.Globalization.CultureInfo.InvariantCulture) + secondsUnit;
        return sec.ToString(System.Globalization.CultureInfo.InvariantCulture) + secondsUnit;
    }

    /// <summary>
    /// Builds "memory · handles · restart" for the metrics line. A missing sample shows "—" and a
    /// disabled limit shows the N/A text.
    /// </summary>
    private void UpdateOutputRestartMetricsDisplay(long? memoryMb, int? handles)
    {
        // Nothing is configured, so the line is collapsed anyway.
        if (_outputRestartMemoryMB == null &&
            _outputRestartHandleCount == null &&
            _outputRestartInterval == null)
            return;

        var inv = System.Globalization.CultureInfo.InvariantCulture;
        var segments = new List<string>();

        var memNow = memoryMb?.ToString(inv) ?? "—";
        var memLim = _outputRestartMemoryMB != null
            ? LedPanelDisplay.Resources.Ui.MetricsMemoryMb(_outputRestartMemoryMB.Value)
            : LedPanelDisplay.Resources.Ui.MetricsNa;
        segments.Add(LedPanelDisplay.Resources.Ui.MetricsMemory(memNow, memLim));

        // "N0" with the invariant culture adds group separators, so 10500 shows as "10,500".
        var hcNow = handles?.ToString("N0", inv) ?? "—";
        var hcLim = _outputRestartHandleCount != null
            ? _outputRestartHandleCount.Value.ToString("N0", inv)
            : LedPanelDisplay.Resources.Ui.MetricsNa;
        segments.Add(LedPanelDisplay.Resources.Ui.MetricsHandles(hcNow, hcLim));

        // A real countdown needs the interval timer running and a due time. The interval can be
        // set while the timer is absent or stopped, for example before the display opens or after
        // outputs are stopped for an update; that case shows the "unknown" text.
        if (_outputRestartInterval != null &&
            _outputRestartTimer is { IsEnabled: true } &&
            _nextTimedRestartDueUtc != null)
        {
            var remaining = _nextTimedRestartDueUtc.Value - DateTime.UtcNow;
            // The due time has passed but the timer tick has not run yet.
            if (remaining <= TimeSpan.Zero)
                segments.Add(LedPanelDisplay.Resources.Ui.MetricsRestartingNow);
            else
                segments.Add(LedPanelDisplay.Resources.Ui.MetricsRestartingIn(FormatRestartingIn(remaining)));
        }
        else if (_outputRestartInterval != null)
        {
            segments.Add(LedPanelDisplay.Resources.Ui.MetricsRestartingInUnknown);
        }
        else
        {
            segments.Add(LedPanelDisplay.Resources.Ui.MetricsTimerNa);
        }

        OutputRestartMetricsText.Text = string.Join(" · ", segments);
    }

    /// <summary>
    /// Resetting the timestamp to default makes the next ThrottledRefreshOutputProcesses call
    /// sample at once. Clearing the cache stops the previous process's numbers from triggering a
    /// threshold restart of the new one. It is called whenever the active process changes.
    /// </summary>
    private void InvalidateOutputHealthSample()
    {
        _lastOutputHealthSampleUtc = default;
        _cachedOutputMemMb = null;
        _cachedOutputHandles = null;
    }

    /// <summary>
    /// Samples output health at most once every 750 ms, which is about every 8th tick of the 100 ms
    /// UI timer. Refresh errors are ignored, so a process that vanished leaves the cache empty
    /// instead of throwing.
    /// </summary>
    private void ThrottledRefreshOutputProcesses()
    {
        static void TryRefresh(Process? process)
        {
            if (process == null) return;
            try
            {
                process.Refresh();
            }
            catch
            {
                // Ignore
            }
        }

        var now = DateTime.UtcNow;
        // A default timestamp means never sampled or just invalidated, so sampling proceeds.
        if (_lastOutputHealthSampleUtc != default &&
            (now - _lastOutputHealthSampleUtc) < OutputHealthSampleMinInterval)
            return;

        // Both processes are refreshed so that their HasExited and later property reads are
        // current.
        TryRefresh(_pendingOutputProcess);
        TryRefresh(_outputProcess);
        _lastOutputHealthSampleUtc = now;

        // Memory and handles are cached only when one live active process runs with no replacement
        // pending. During a swap the cache is null, so no threshold can fire.
        if (_outputProcess is { HasExited: false } && _pendingOutputProcess == null)
        {
            try
            {
                // Integer division to MiB: 838,860,800 bytes becomes 800.
                _cachedOutputMemMb = _outputProcess.WorkingSet64 / (1024L * 1024L);
                _cachedOutputHandles = _outputProcess.HandleCount;
            }
            catch
            {
                _cachedOutputMemMb = null;
                _cachedOutputHandles = null;
            }
        }
        else
        {
            _cachedOutputMemMb = null;
            _cachedOutputHandles = null;
        }
    }

    /// <summary>Progress pipe: output → parent. Slot 0 or 1, parent PID. One server per slot to avoid "pipe busy".</summary>
    public const string ProgressPipeNamePrefix = "LedPanelDisplay.OutputProgress";
    /// <summary>Command pipe: parent → output. Slot 0 or 1, parent PID.</summary>
    public const string CommandPipeNamePrefix = "LedPanelDisplay.OutputCommand";

    /// <summary>
    /// Example name: "LedPanelDisplay.OutputProgress.4120.1". The parent PID separates these pipes
    /// from any other running instance, and the slot separates the active and replacement
    /// processes.
    /// </summary>
    private static string GetProgressPipeName(int parentPid, int slot) => $"{ProgressPipeNamePrefix}.{parentPid}.{slot}";
    private static string GetCommandPipeName(int parentPid, int slot) => $"{CommandPipeNamePrefix}.{parentPid}.{slot}";

    public SyncStatusViewModel ViewModel => _viewModel;

    /// <summary>
    /// MinValue means no next sync is known, and the countdown shows dashes. Each completed sync
    /// sets it to now plus the interval; UpdateUI only fills it from LastSyncTime while it is still
    /// MinValue.
    /// </summary>
    private DateTime _nextSyncTime = DateTime.MinValue;
    /// <summary>
    /// The links keep it between 0.25 and 4.0. UpdateCountdown overwrites it with the value the
    /// output reports, so a change holds only once the output has applied it.
    /// </summary>
    private double _intervalMultiplier = 1.0;
    /// <summary>
    /// Comma-separated reason tokens read by FormatRestartReasonForLog. Unplanned restarts add
    /// "/recovery" to a non-empty value, or set "recovery" when it is empty.
    /// </summary>
    private string? _lastRestartReason = "";
    /// <summary>
    /// Normalized by ClientUpdateAt and read lazily by the scheduler, so heartbeat overrides apply
    /// without restarting the scheduler.
    /// </summary>
    private string _autoUpdateAt = "03:00";

    // ── Pipe state (per slot) ─────────────────────────────────────────────

    private readonly Lock _progressLock = new();
    /// <summary>Progress pipe: output → parent, 2 slots. Separate servers avoid "All pipe instances are busy".</summary>
    private readonly CancellationTokenSource?[] _progressPipeCtsBySlot = new CancellationTokenSource?[PipeSlotCount];
    /// <summary>Command pipe: parent → output, 2 slots.</summary>
    private readonly CancellationTokenSource?[] _commandPipeCtsBySlot = new CancellationTokenSource?[PipeSlotCount];
    private readonly StreamWriter?[] _commandPipeWriterBySlot = new StreamWriter?[PipeSlotCount];
    /// <summary>
    /// Guards the writer array and the pending queue, and is held during writes, so UI-thread
    /// commands and a pipe server's queue flush do not interleave lines.
    /// </summary>
    private readonly Lock _commandPipeLock = new();
    /// <summary>
    /// Commands issued while the active slot has no connected writer. At most PendingCommandMax are
    /// kept. They are written when that slot connects, and dropped when a new process starts or a
    /// swap completes.
    /// </summary>
    private readonly List<string> _pendingCommandLines = [];
    /// <summary>Delay before each pipe server creates its named pipe.</summary>
    private const int PipeServerCreateDelayMs = 400;
    private const int PipeSlotCount = 2;
    /// <summary>
    /// Once 64 commands are queued, newer ones are dropped and logged; the oldest are kept.
    /// </summary>
    private const int PendingCommandMax = 64;
    /// <summary>Which pipe slot is active for progress. 0 or 1.</summary>
    private int _currentPipeSlot;
    /// <summary>
    /// Time of the last health sample. Default means "sample on the next call".
    /// </summary>
    private DateTime _lastOutputHealthSampleUtc;
    /// <summary>No valid saved position: place window at bottom-right once its size is known (after first layout).</summary>
    private bool _placeAtDefaultBottomRight;

    /// <summary>Last sampled output process health; refreshed on UI timer without calling Refresh every tick.</summary>
    private long? _cachedOutputMemMb;
    /// <summary>
    /// Both are null whenever no valid sample exists. Callers show "—" and skip the threshold
    /// checks.
    /// </summary>
    private int? _cachedOutputHandles;

    /// <summary>
    /// The order of steps matters: the XAML elements must exist, and the view model must be the
    /// DataContext, before ApplyUiStrings reads or writes either. Configuration parsing comes next,
    /// then the timers. The startup output and sync wait for Loaded, so the window size is known
    /// first.
    /// </summary>
    public MainWindow(ISyncService syncService, ILogger<MainWindow> logger, IConfiguration configuration, IServiceProvider serviceProvider, bool noAutoSyncMode = false, bool noUpdateMode = false)
    {
        InitializeComponent();

        _syncService = syncService;
        _logger = logger;
        _configuration = configuration;
        _serviceProvider = serviceProvider;
        _noAutoSyncMode = noAutoSyncMode;
        _noUpdateMode = noUpdateMode;
        _viewModel = new SyncStatusViewModel();
        DataContext = _viewModel;
        ApplyUiStrings();
        if (_noUpdateMode && _logger.IsEnabled(LogLevel.Information))
        {
            _logger.LogInformation("No-update mode enabled. Skipping startup update check.");
        }

        var version = EnvironmentService.ClientVersion.ToString();
        VersionText.Text = version != null ? $"v{version}" : LedPanelDisplay.Resources.Ui.VersionUnknown;

        // The interval must match "hh:mm" exactly. For example "00:30" gives 30 minutes, and an
        // unparsable value falls back to one hour.
        var syncIntervalConfig = _configuration["LocalSettings:SyncInterval"] ?? "01:00";
        if (!TimeSpan.TryParseExact(syncIntervalConfig, "hh\\:mm", null, out _syncInterval))
        {
            _logger.LogWarning("Invalid SyncInterval format '{SyncInterval}', using default 01:00", syncIntervalConfig);
            _syncInterval = TimeSpan.FromHours(1);
        }
        else if (_logger.IsEnabled(LogLevel.Information))
        {
            _logger.LogInformation("Sync interval configured as {SyncInterval}", _syncInterval);
        }
        // Each parser returns null for a missing or unusable value, which turns that rule off.
        _outputRestartInterval = OutputRestartConfig.TryParseRestartInterval(configuration["LocalSettings:OutputRestartInterval"]);
        _outputRestartMemoryMB = OutputRestartConfig.TryParseRestartMemoryMB(configuration["LocalSettings:OutputRestartMemoryMB"]);
        _outputRestartHandleCount = OutputRestartConfig.TryParseRestartHandleCount(configuration["LocalSettings:OutputRestartHandleCount"]);
        if (_outputRestartInterval != null && _logger.IsEnabled(LogLevel.Information))
        {
            _logger.LogInformation("Output restart interval: {Interval}", _outputRestartInterval.Value);
        }
        if (_outputRestartMemoryMB != null && _logger.IsEnabled(LogLevel.Information))
        {
            _logger.LogInformation("Output restart when memory exceeds {ThresholdMB} MB (actual MB is logged when a threshold restart is scheduled)", _outputRestartMemoryMB.Value);
        }
        if (_outputRestartHandleCount != null && _logger.IsEnabled(LogLevel.Information))
        {
            _logger.LogInformation("Output restart when handle count exceeds {Threshold} (actual count is logged when a threshold restart is scheduled)", _outputRestartHandleCount.Value);
        }

        // Other methods use this visibility as their "any restart rule configured" test, so it is
        // set once here from the three settings.
        OutputRestartMetricsText.Visibility =
            _outputRestartMemoryMB != null || _outputRestartHandleCount != null || _outputRestartInterval != null
                ? Visibility.Visible
                : Visibility.Collapsed;

        var inactiveAction = configuration.GetValue<InactiveMouseAction>("LocalSettings:InactiveMouseAction", InactiveMouseAction.None);
        var inactiveIdleSeconds = configuration.GetValue<double>("LocalSettings:InactiveMouseIdleSeconds", 0);
        InactiveMouseBehavior.AttachIfEnabled(this, inactiveAction, inactiveIdleSeconds);

        // The sync service may raise Progress on any thread. OnSyncProgress moves the work to the
        // dispatcher.
        _syncService.Progress += OnSyncProgress;

        // This 100 ms timer drives UpdateCountdown: the watchdog, the health samples, threshold
        // restarts, the progress UI and the countdown that triggers syncs.
        var timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(100)
        };
        timer.Tick += UpdateCountdown;
        timer.Start();

        _syncTimer = new DispatcherTimer
        {
            Interval = _syncInterval
        };
        // The async lambda becomes an async void handler. PerformSyncAsync catches its own
        // exceptions, so none escapes to the dispatcher.
        _syncTimer.Tick += async (s, e) => await PerformSyncAsync();

        if (!_noAutoSyncMode)
        {
            _syncTimer.Start();
        }

        _heartbeatTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMinutes(5)
        };
        _heartbeatTimer.Tick += async (s, e) => await SendHeartbeatAsync();
        _heartbeatTimer.Start();
        if (_logger.IsEnabled(LogLevel.Information))
        {
            _logger.LogInformation("Location heartbeat every {Minutes} minutes", 5);
        }

        // Configuration supplies the starting values; heartbeats may replace both later.
        _autoUpdate = configuration.GetValue("LocalSettings:AutoUpdate", true);
        _autoUpdateAt = ClientUpdateAt.Normalize(_configuration["LocalSettings:AutoUpdateAt"]);
        // The scheduler gets callbacks rather than values, so it always sees the current
        // _autoUpdate and _autoUpdateAt. It is not started in no-update mode.
        _clientUpdateScheduler = new ClientUpdateScheduler(
            _serviceProvider.GetRequiredService<ILogger<ClientUpdateScheduler>>(),
            ApplyScheduledUpdateAsync,
            () => _autoUpdate,
            () => _autoUpdateAt);
        if (!_noUpdateMode)
        {
            _clientUpdateScheduler.Start();
        }

        SizeChanged += MainWindow_SizeChanged;
        // FitWindowAfterLayout runs first because the real size is only known after layout.
        // Without auto-sync, the display opens and a heartbeat and update check run directly.
        // Otherwise PerformSyncAsync covers them after a successful sync.
        Loaded += async (s, e) =>
        {
            FitWindowAfterLayout();
            if (_noAutoSyncMode)
            {
                if (_logger.IsEnabled(LogLevel.Information))
                {
                    _logger.LogInformation("No-auto-sync mode enabled. Skipping startup sync.");
                }

                _viewModel.StatusText = LedPanelDisplay.Resources.Ui.StatusNoAutoSync;
                OpenDisplayWindow();
                await SendHeartbeatAsync();
                await CheckForClientUpdateAsync();
            }
            else
            {
                OpenDisplayWindow();
                await PerformSyncAsync();
            }
        };
        Closing += MainWindow_Closing;
    }

    public void ApplySavedWindowPosition()
    {
        LoadWindowPosition();
    }

    /// <summary>
    /// A saved position is used only if its top-left lies near the virtual screen. Otherwise the
    /// default bottom-right spot is applied now, with an estimated size, and flagged so
    /// FitWindowAfterLayout applies it again with the real size.
    /// </summary>
    private void LoadWindowPosition()
    {
        var savedPosition = WindowPositionSettings.Load();
        if (savedPosition != null)
        {
            if (IsPositionValid(savedPosition.Left, savedPosition.Top))
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = savedPosition.Left;
                Top = savedPosition.Top;
                WindowState = savedPosition.GetWindowState();
                _placeAtDefaultBottomRight = false;
                if (_logger.IsEnabled(LogLevel.Debug))
                {
                    _logger.LogDebug("Restored window position: Left={Left}, Top={Top}, State={State}",
                        Left, Top, WindowState);
                }
            }
            else
            {
                _placeAtDefaultBottomRight = true;
                ApplyDefaultWindowPosition();
                if (_logger.IsEnabled(LogLevel.Debug))
                {
                    _logger.LogDebug("Saved position is invalid - using default bottom-right position");
                }
            }
        }
        else
        {
            _placeAtDefaultBottomRight = true;
            ApplyDefaultWindowPosition();
            if (_logger.IsEnabled(LogLevel.Debug))
            {
                _logger.LogDebug("No saved position found - using default bottom-right position");
            }
        }
    }

    private void MainWindow_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // Size changes before Loaded are skipped; FitWindowAfterLayout handles the first layout.
        if (!IsLoaded) return;
        ClampWindowToWorkArea();
    }

    /// <summary>After first layout: reposition and ensure the whole window is inside the work area.</summary>
    private void FitWindowAfterLayout()
    {
        if (_placeAtDefaultBottomRight)
            ApplyDefaultWindowPosition();
        ClampWindowToWorkArea();
    }

    /// <summary>
    /// Example: a 1920x1040 work area at 0,0, a 700x500 window and padding 50 give Left 1170 and
    /// Top 490. A window larger than the work area is pinned to its top-left.
    /// </summary>
    private void ApplyDefaultWindowPosition()
    {
        // A negative padding becomes 0, so the window never extends past the right or bottom edge.
        var padding = _configuration.GetValue("LocalSettings:MainWindowPadding", 50);
        if (padding < 0) padding = 0;

        var workArea = System.Windows.SystemParameters.WorkArea;
        WindowStartupLocation = WindowStartupLocation.Manual;

        // Before layout ActualWidth is 0, so the XAML size is used, or 700x500 when that is unset
        // too.
        var w = ActualWidth > 0 ? ActualWidth : (Width > 0 ? Width : 700.0);
        var h = ActualHeight > 0 ? ActualHeight : (Height > 0 ? Height : 500.0);

        Left = workArea.Left + workArea.Width - w - padding;
        Top = workArea.Top + workArea.Height - h - padding;

        if (Left < workArea.Left) Left = workArea.Left;
        if (Top < workArea.Top) Top = workArea.Top;
    }

    /// <summary>
    /// Moves the window fully inside the primary display's work area, which is what
    /// SystemParameters.WorkArea reports. The right and bottom edges are corrected first and the
    /// left and top edges last, so an oversized window keeps its top-left corner visible.
    /// </summary>
    private void ClampWindowToWorkArea()
    {
        var workArea = System.Windows.SystemParameters.WorkArea;
        var w = ActualWidth > 0 ? ActualWidth : Width;
        var h = ActualHeight > 0 ? ActualHeight : Height;
        // No size is known yet, so there is nothing to clamp against.
        if (w <= 0 || h <= 0) return;

        if (Left + w > workArea.Right) Left = workArea.Right - w;
        if (Top + h > workArea.Bottom) Top = workArea.Bottom - h;
        if (Left < workArea.Left) Left = workArea.Left;
        if (Top < workArea.Top) Top = workArea.Top;
    }

    /// <summary>
    /// Only the top-left corner is tested, with 100 DIP of slack on every side. Example: with the
    /// virtual screen spanning 0 to 3840, Left -80 passes and -150 fails.
    /// </summary>
    private bool IsPositionValid(double left, double top)
    {
        var virtualScreenLeft = System.Windows.SystemParameters.VirtualScreenLeft;
        var virtualScreenTop = System.Windows.SystemParameters.VirtualScreenTop;
        var virtualScreenWidth = System.Windows.SystemParameters.VirtualScreenWidth;
        var virtualScreenHeight = System.Windows.SystemParameters.VirtualScreenHeight;

        var virtualScreenRight = virtualScreenLeft + virtualScreenWidth;
        var virtualScreenBottom = virtualScreenTop + virtualScreenHeight;

        return left >= virtualScreenLeft - 100 &&
               left <= virtualScreenRight + 100 &&
               top >= virtualScreenTop - 100 &&
               top <= virtualScreenBottom + 100;
    }

    /// <summary>
    /// Width and Height are saved too, but LoadWindowPosition restores only Left, Top and the
    /// window state.
    /// </summary>
    private void SaveWindowPosition()
    {
        var position = new WindowPositionSettings
        {
            Left = Left,
            Top = Top,
            Width = Width,
            Height = Height
        };
        position.SetWindowState(WindowState);
        position.Save();
        if (_logger.IsEnabled(LogLevel.Debug))
        {
            _logger.LogDebug("Saved window position: Left={Left}, Top={Top}, Width={Width}, Height={Height}, State={State}",
                Left, Top, Width, Height, WindowState);
        }
    }

    /// <summary>
    /// Disposes the scheduler first so no update can start during shutdown. Then the restart and
    /// swap timers stop, and the pipe servers are cancelled, before the outputs are killed. That
    /// last step also sets the suppress flag, so nothing restarts them.
    /// </summary>
    private void MainWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        SaveWindowPosition();
        _clientUpdateScheduler?.Dispose();
        _outputRestartTimer?.Stop();
        _nextTimedRestartDueUtc = null;
        _synchronizedKillTimer?.Stop();
        for (var s = 0; s < PipeSlotCount; s++)
        {
            _progressPipeCtsBySlot[s]?.Cancel();
            _commandPipeCtsBySlot[s]?.Cancel();
        }

        StopAndWaitForOutputProcesses();
    }

    /// <summary>
    /// Walks up from the clicked element. Clicks inside buttons, toggle buttons or hyperlinks are
    /// left alone; anywhere else toggles Topmost, and the background shows which state is on.
    /// </summary>
    private void MainWindow_MouseDown(object? sender, MouseButtonEventArgs e)
    {
        var d = e.OriginalSource as DependencyObject;
        while (d != null)
        {
            if (d is Button or System.Windows.Controls.Primitives.ToggleButton or Hyperlink)
                return;
            // Hyperlinks and runs are content elements, not Visuals, so the walk uses the logical
            // tree for them.
            d = d is Visual || d is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
        }
        Topmost = !Topmost;
        Background = Topmost ? System.Windows.Media.Brushes.WhiteSmoke : System.Windows.Media.Brushes.White;
    }

    /// <summary>
    /// Opens the display first, so a process exists to receive the command. If its pipe is not
    /// connected yet, the command is queued, and the initial T line sent on connect reflects this
    /// toggle too.
    /// </summary>
    private void TestButton_Checked(object sender, RoutedEventArgs e)
    {
        OpenDisplayWindow();
        SendTestModeToOutput(true);
    }

    private void TestButton_Unchecked(object sender, RoutedEventArgs e)
    {
        SendTestModeToOutput(false);
    }

    private void HideAdsButton_Checked(object sender, RoutedEventArgs e)
    {
        OpenDisplayWindow();
        SendHideAdsToOutput(true);
    }

    private void HideAdsButton_Unchecked(object sender, RoutedEventArgs e)
    {
        SendHideAdsToOutput(false);
    }

    /// <summary>
    /// Starts an output if none is running, and creates the interval restart timer once. Exceptions
    /// are logged, so a failed start does not break the caller. The watchdog retries later only if
    /// the restart timer exists.
    /// </summary>
    private void OpenDisplayWindow()
    {
        try
        {
            if (_outputProcess == null || _outputProcess.HasExited)
            {
                StartOutputProcess();
            }

            // Guarded by _outputRestartTimer == null, so repeated calls never add a second Tick
            // handler.
            if (_outputRestartInterval != null && _outputRestartTimer == null)
            {
                _outputRestartTimer = new DispatcherTimer
                {
                    Interval = _outputRestartInterval.Value
                };
                // If a threshold restart was requested at the same time, its memory/handles reason
                // is kept; otherwise the reason is "timer". The timer is stopped while scheduling
                // and then restarted, so the next due time counts from this tick. A replacement
                // already pending counts as this restart, as on the threshold path.
                _outputRestartTimer.Tick += (_, _) =>
                {
                    // Stopped first so the tick cannot run again while the restart is being
                    // scheduled.
                    _outputRestartTimer?.Stop();
                    if (_pendingOutputProcess == null)
                    {
                        if (!_restartRequestedByThreshold)
                            _lastRestartReason = "timer";
                        ScheduleSynchronizedRestart();
                    }
                    _restartRequestedByThreshold = false;
                    if (_outputRestartInterval != null)
                        _nextTimedRestartDueUtc = DateTime.UtcNow + _outputRestartInterval.Value;
                    _outputRestartTimer?.Start();
                };
                _outputRestartTimer.Start();
                if (_outputRestartInterval != null)
                    _nextTimedRestartDueUtc = DateTime.UtcNow + _outputRestartInterval.Value;
                _logger?.LogInformation("Output restart timer started: every {Interval}", _outputRestartInterval.Value);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error starting output process");
        }
    }

    private void StartPipeServersForSlot(int slot)
    {
        if (slot < 0 || slot >= PipeSlotCount) return;

        // Each slot gets its own pipes so connections never hit ERROR_PIPE_BUSY.
        _progressPipeCtsBySlot[slot]?.Cancel();
        // Cancelling the slot's old servers frees the single-instance pipe names before new ones
        // are created. The new tasks run unawaited and report their own errors.
        _progressPipeCtsBySlot[slot] = new CancellationTokenSource();
        _commandPipeCtsBySlot[slot]?.Cancel();
        _commandPipeCtsBySlot[slot] = new CancellationTokenSource();
        var parentPid = Environment.ProcessId;
        var progressPipeName = GetProgressPipeName(parentPid, slot);
        var commandPipeName = GetCommandPipeName(parentPid, slot);
        _ = RunProgressPipeServerAsync(progressPipeName, slot, _progressPipeCtsBySlot[slot]!.Token);
        _ = RunCommandPipeServerAsync(commandPipeName, slot, _commandPipeCtsBySlot[slot]!.Token);
    }

    private void StartAllPipeServers()
    {
        for (var slot = 0; slot < PipeSlotCount; slot++)
        {
            StartPipeServersForSlot(slot);
        }
    }

    /// <summary>
    /// Returns false when restarts are suppressed, the executable is missing, or the process fails
    /// to start. A cold start (no switch time) restarts both slots' pipe servers and takes slot 0.
    /// A replacement uses the inactive slot, whose servers are already listening.
    /// </summary>
    private bool StartOutputProcess(DateTime? makeActiveAtUtc = null, int? startAtInterval = null)
    {
        // When started with --make-active-at, we never call StartAllPipeServers (reuse already-connected
        // pipe), so pass the pending slot's pipes. Otherwise the new LedPanelOutput would connect to the
        // active slot's pipes and lose progress/commands after the swap.
        if (_suppressOutputRestart) return false;
        // A relative AssetsPath is resolved against the app's base directory, the same way as in
        // GetLocalAssetsPath.
        var assetsPath = _configuration["LocalSettings:AssetsPath"] ?? "assets";
        var baseDir = AppDomain.CurrentDomain.BaseDirectory;
        var outputDir = Path.Combine(baseDir, "LedPanelOutput");
        var outputExe = Path.Combine(outputDir, "LedPanelOutput.exe");

        if (!File.Exists(outputExe))
        {
            _logger?.LogWarning("LedPanelOutput.exe not found at {Path}. Deploy LedPanelOutput into the {Subdir} subdirectory.",
                outputExe, "LedPanelOutput");
            return false;
        }

        var assetsPathResolved = Path.IsPathRooted(assetsPath) ? assetsPath : Path.Combine(baseDir, assetsPath);

        var parentPid = Environment.ProcessId;
        int slotForNewProcess;
        if (makeActiveAtUtc == null)
        {
            StartAllPipeServers();
            slotForNewProcess = 0;
            _currentPipeSlot = 0;
        }
        else
        {
            // With slots 0 and 1, 1 - slot always names the other slot.
            slotForNewProcess = 1 - _currentPipeSlot;
        }

        var progressPipeName = GetProgressPipeName(parentPid, slotForNewProcess);
        var commandPipeName = GetCommandPipeName(parentPid, slotForNewProcess);
        // Values go through QuoteArg, so a path with spaces such as C:\My Assets is passed as one
        // argument.
        var args = $"--assets-path={QuoteArg(assetsPathResolved)} --progress-pipe={QuoteArg(progressPipeName)} --command-pipe={QuoteArg(commandPipeName)}";
        if (makeActiveAtUtc != null)
            args += $" --make-active-at={QuoteArg(makeActiveAtUtc.Value.ToString("o", System.Globalization.CultureInfo.InvariantCulture))}";
        if (startAtInterval != null && startAtInterval.Value >= 0)
            args += $" --start-at-interval={startAtInterval.Value}";
        // The output starts in the same UI language as this window.
        args += $" --ui-culture={QuoteArg(ClientUiCulture.Applied)}";
        if (_configuration.GetValue("LocalSettings:NormalWindowMode", false))
            args += " --normal";
        if (_configuration.GetValue("LocalSettings:DebugMode", false))
            args += " --debug";

        var startInfo = new ProcessStartInfo
        {
            FileName = outputExe,
            Arguments = args,
            UseShellExecute = false,
            WorkingDirectory = outputDir
        };

        Process? p = null;
        try
        {
            p = Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Process.Start failed for LedPanelOutput.exe");
            return false;
        }

        if (p == null)
        {
            _logger?.LogWarning("Process.Start returned null for LedPanelOutput.exe");
            return false;
        }
        // Lines queued for an earlier process are dropped. On connect, the command server sends
        // the current multiplier, test and hide-ads state instead.
        lock (_commandPipeLock)
            _pendingCommandLines.Clear();
        InvalidateOutputHealthSample();
        // A cold start becomes active at once and updates the start label. A replacement stays
        // pending, with its start time recorded for the watchdog's grace period.
        if (makeActiveAtUtc == null)
        {
            _outputProcess = p;
            UpdateLastOutputStartLabel();
        }
        else
        {
            _pendingOutputProcess = p;
            _pendingOutputProcessStartedAt = DateTime.UtcNow;
        }

        _logger?.LogInformation(
            "Started LedPanelOutput PID={Pid} exe={Exe} workDir={WorkDir} assets={AssetsPath} args={Args}; child writes logs under {ChildLogsDir}",
            p.Id,
            outputExe,
            outputDir,
            assetsPathResolved,
            args,
            Path.Combine(outputDir, "logs"));
        return true;
    }

    /// <summary>
    /// Shows the local start time, plus the formatted reason when one is set. Example: "14:05:09 ("
    /// followed by the timer reason text and ")".
    /// </summary>
    private void UpdateLastOutputStartLabel()
    {
        var timeStr = DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        LastOutputStartText.Text = string.IsNullOrEmpty(_lastRestartReason)
            ? timeStr
            : $"{timeStr} ({FormatRestartReasonForLog(_lastRestartReason)})";
    }

    /// <summary>Start a replacement output process that becomes active at the old one's next clear, then kill the old one (no black).</summary>
    private void ScheduleSynchronizedRestart()
    {
        // With no live process there is nothing to swap from, so this falls back to a cold start
        // with reason "start".
        if (_outputProcess == null || _outputProcess.HasExited)
        {
            _outputProcess?.Dispose();
            _outputProcess = null;
            _lastRestartReason = "start";
            StartOutputProcess();
            return;
        }

        OutputProgressMessage? msg;
        // The message is copied under the lock, so the rest of the method works on one snapshot.
        lock (_progressLock)
        {
            msg = _lastProgressMessage;
        }

        // Wait until the currently displayed asset has reached its clear point (end of this slide).
        // That asset has ~Progress*IntervalSeconds remaining; clear happens at UtcNow + that.
        DateTime nextTickUtc;
        // Example: Progress 0.4 and IntervalSeconds 10 put the clear 4 s away. That lies within
        // the 1 s to 10 s bounds but is under 5 s, so 10 s is added for a switch 14 s away. With
        // Progress 0.8 the switch is 8 s away and is not deferred.
        if (msg != null && msg.IntervalSeconds > 0 && msg.Progress >= 0 && msg.Progress <= 1)
        {
            var remainingSec = msg.Progress * msg.IntervalSeconds;
            nextTickUtc = DateTime.UtcNow + TimeSpan.FromSeconds(remainingSec);
            // At least 1 full second from now so the clear always happens after this scheduling (never "in the past").
            var minWait = TimeSpan.FromSeconds(1);
            var maxWait = TimeSpan.FromSeconds(Math.Max(1, msg.IntervalSeconds));
            var waitFromNow = nextTickUtc - DateTime.UtcNow;
            if (waitFromNow < minWait)
                nextTickUtc = DateTime.UtcNow + minWait;
            else if (waitFromNow > maxWait)
                nextTickUtc = DateTime.UtcNow + maxWait;
            // If we're in a tight window (less than 5s until clear), delay the switch so the new process
            // has time to start and connect; otherwise the first switch often fails and we fall back to recovery.
            if ((nextTickUtc - DateTime.UtcNow).TotalSeconds < 5)
            {
                var delay = TimeSpan.FromSeconds(Math.Max(msg.IntervalSeconds, 1));
                nextTickUtc += delay;
                _logger?.LogDebug("Synchronized restart: deferring switch by {Sec:F0}s so replacement has time to start", delay.TotalSeconds);
            }
        }
        else
        {
            // Without usable progress there is no clear to align with, so the switch is set 5 s
            // out.
            nextTickUtc = DateTime.UtcNow + TimeSpan.FromSeconds(5);
        }

        // Forecast the slide index at the switch moment (old process's next clear).
        // Driven by the slide pointed to by progress instead of a fixed next slide.
        int? startAtInterval = null;
        // Example: 6 slides, CurrentIndex 2, Progress 0.4 and an interval of 10 s. The old clear
        // comes at +4 s and the switch at +14 s. floor(10 / 10) = 1 gives switchFires 2, so the
        // replacement starts at slide (2 + 2) % 6 = 4. With Progress 0.8 the clear and the switch
        // coincide, giving slide 3.
        if (msg is { TotalSlides: > 0, CurrentIndex: >= 0 } && msg.IntervalSeconds > 0)
        {
            var remainingSec = msg.Progress * msg.IntervalSeconds;
            var oldCurrClear = DateTime.UtcNow + TimeSpan.FromSeconds(remainingSec);
            var switchFires = oldCurrClear <= nextTickUtc
                ? 1 + (int)Math.Max(0, Math.Floor((nextTickUtc - oldCurrClear).TotalSeconds / msg.IntervalSeconds))
                : 1;
            startAtInterval = (msg.CurrentIndex.Value + switchFires) % msg.TotalSlides.Value;
        }

        // If the replacement cannot start, the old output keeps running. The interval timer or the
        // next threshold breach will try again.
        if (!StartOutputProcess(nextTickUtc, startAtInterval))
        {
            _logger?.LogWarning("Synchronized restart: could not start replacement process; leaving current output running");
            return;
        }
        if (_pendingOutputProcess == null)
        {
            _logger?.LogWarning("Synchronized restart: no pending process after StartOutputProcess; leaving current output running");
            return;
        }

        _synchronizedKillTimer?.Stop();
        // The kill timer waits at least 100 ms and at most 120 s, even if the forecast moved.
        var waitMs = (nextTickUtc - DateTime.UtcNow).TotalMilliseconds;
        waitMs = Math.Clamp(waitMs, 100, 120000);
        _synchronizedKillTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(waitMs) };
        // Kills the old process and promotes the replacement. If the replacement is missing or
        // already dead, the reason gains "/recovery" and a cold start follows, which also resets
        // both pipe slots.
        _synchronizedKillTimer.Tick += (_, _) =>
        {
            _synchronizedKillTimer?.Stop();
            _synchronizedKillTimer = null;
            var reason = FormatRestartReasonForLog(_lastRestartReason);
            int? oldPid = null;
            try
            {
                oldPid = _outputProcess?.Id;
                // The PID is read before Kill so it can be logged after the old handle is
                // disposed.
                if (_outputProcess is { HasExited: false })
                    _outputProcess.Kill();
            }
            catch (Exception ex)
            {
                _logger?.LogDebug(ex, "Error killing old output process");
            }

            _outputProcess?.Dispose();
            _outputProcess = _pendingOutputProcess;
            _pendingOutputProcess = null;
            _pendingOutputProcessStartedAt = null;
            if (_outputProcess == null)
            {
                _logger?.LogWarning("Synchronized restart: pending process was null when timer fired; starting fresh output");
                _lastRestartReason = string.IsNullOrEmpty(_lastRestartReason) ? "recovery" : _lastRestartReason + "/recovery";
                StartOutputProcess();
                return;
            }
            if (_outputProcess.HasExited)
            {
                _logger?.LogWarning("Synchronized restart: replacement process (PID {Pid}) already exited before switch; starting fresh output", _outputProcess.Id);
                _outputProcess.Dispose();
                _outputProcess = null;
                _lastRestartReason = string.IsNullOrEmpty(_lastRestartReason) ? "recovery" : _lastRestartReason + "/recovery";
                StartOutputProcess();
                return;
            }
            // The slot flips before the old slot's servers restart. From here on only the new
            // process's progress is accepted, and commands go to its writer.
            _currentPipeSlot = 1 - _currentPipeSlot;
            lock (_commandPipeLock)
                _pendingCommandLines.Clear();
            // Restarts the servers on the now-inactive slot, which the killed process used, so
            // they are listening for the next replacement.
            StartPipeServersForSlot(1 - _currentPipeSlot);
            InvalidateOutputHealthSample();
            UpdateLastOutputStartLabel();
            _logger?.LogInformation("Synchronized output restart: killed PID {OldPid}, active PID {NewPid} (reason: {Reason})", oldPid, _outputProcess.Id, reason);
        };
        _synchronizedKillTimer.Start();
        var reasonLog = FormatRestartReasonForLog(_lastRestartReason);
        _logger?.LogInformation(
            "Synchronized restart scheduled at {NextTick:o} (in {Sec:F1}s); will kill PID {OldPid}, replacement PID {NewPid} (reason: {Reason})",
            nextTickUtc,
            (nextTickUtc - DateTime.UtcNow).TotalSeconds,
            _outputProcess.Id,
            _pendingOutputProcess.Id,
            reasonLog);
    }

    /// <summary>Progress pipe server: one output connects and we read line-delimited JSON for the latest progress.</summary>
    private async Task RunProgressPipeServerAsync(string pipeName, int slot, CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(PipeServerCreateDelayMs, cancellationToken);

            // One server instance, inbound only, in byte mode. A second client on the same name
            // fails, which is why each slot has its own name. After one client disconnects, this
            // task does not accept another.
            using var pipe = new NamedPipeServerStream(
                pipeName,
                PipeDirection.In,
                maxNumberOfServerInstances: 1,
                transmissionMode: PipeTransmissionMode.Byte,
                options: PipeOptions.Asynchronous);
            await pipe.WaitForConnectionAsync(cancellationToken);

            using var reader = new StreamReader(pipe, leaveOpen: true);
            // One JSON object per line. Lines that fail to parse are skipped without ending the
            // loop.
            while (!cancellationToken.IsCancellationRequested)
            {
                string? line;
                try
                {
                    line = await reader.ReadLineAsync(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (IOException)
                {
                    // Pipe broken (e.g. output process exited) – exit so this slot can be reused
                    return;
                }

                // A null line means the output closed its end. The loop ends, and the finally
                // block clears progress if this slot is still active.
                if (line == null) break;

                OutputProgressMessage? msg = null;
                try
                {
                    var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    msg = JsonSerializer.Deserialize<OutputProgressMessage>(line, opts);
                }
                catch
                {
                    // Ignore invalid JSON
                }

                if (msg != null)
                {
                    lock (_progressLock)
                    {
                        // Only accept messages from the current process; ignore old processes (prevents stale progress after restart).
                        if (slot == _currentPipeSlot)
                            _lastProgressMessage = msg;
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Normal shutdown
        }
        catch (IOException ex)
        {
            // CreateNamedPipe can throw ERROR_PIPE_BUSY if the pipe name is still in use.
            _logger?.LogWarning(ex, "Progress pipe slot {Slot} could not create pipe {PipeName}", slot, pipeName);
        }
        catch (Exception ex)
        {
            _logger?.LogDebug(ex, "Progress pipe server ended");
        }
        finally
        {
            // Clear progress from this slot only if it was the active one.
            lock (_progressLock)
            {
                if (slot == _currentPipeSlot)
                    _lastProgressMessage = null;
            }
        }
    }

    /// <summary>Command pipe server: one output connects, we stay connected and send commands.</summary>
    private async Task RunCommandPipeServerAsync(string pipeName, int slot, CancellationToken cancellationToken)
    {
        // Outbound only. It is declared outside the try so the finally block can dispose it even
        // when the connect wait is cancelled.
        NamedPipeServerStream? pipe = null;
        try
        {
            await Task.Delay(PipeServerCreateDelayMs, cancellationToken);

            pipe = new NamedPipeServerStream(
                pipeName,
                PipeDirection.Out,
                maxNumberOfServerInstances: 1,
                transmissionMode: PipeTransmissionMode.Byte,
                options: PipeOptions.Asynchronous);
            await pipe.WaitForConnectionAsync(cancellationToken);

            // AutoFlush sends every line at once. The output gets each command as it is written.
            var writer = new StreamWriter(pipe, leaveOpen: true) { AutoFlush = true };
            lock (_commandPipeLock)
            {
                if (slot < PipeSlotCount)
                    _commandPipeWriterBySlot[slot] = writer;
            }

            // On connect, the output first gets the current multiplier, test-mode and hide-ads
            // state, so a new process matches the UI without replaying history.
            writer.WriteLine("M " + _intervalMultiplier.ToString(System.Globalization.CultureInfo.InvariantCulture));
            var testMode = false;
            var hideAds = false;
            // The toggles belong to the UI thread and this runs on a pool thread, so they are read
            // through Dispatcher.Invoke.
            Dispatcher.Invoke(() =>
            {
                testMode = TestButton.IsChecked == true;
                hideAds = HideAdsButton.IsChecked == true;
            });
            writer.WriteLine("T " + (testMode ? "1" : "0"));
            writer.WriteLine("H " + (hideAds ? "1" : "0"));
            // Queued commands go only to the active slot. A replacement connecting on the inactive
            // slot leaves them for the process actually shown.
            lock (_commandPipeLock)
            {
                if (slot == _currentPipeSlot && _pendingCommandLines.Count > 0)
                {
                    foreach (var line in _pendingCommandLines)
                        writer.WriteLine(line);
                    _pendingCommandLines.Clear();
                }
            }

            writer.Flush();

            // The task just idles so the writer stays published. A broken pipe is only noticed by
            // the next write in SendCommandToOutput.
            while (!cancellationToken.IsCancellationRequested)
                await Task.Delay(1000, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Normal shutdown
        }
        catch (IOException ex)
        {
            _logger?.LogWarning(ex, "Command pipe slot {Slot} could not create pipe {PipeName}", slot, pipeName);
        }
        catch (Exception ex)
        {
            _logger?.LogDebug(ex, "Command pipe server ended");
        }
        finally
        {
            // Unpublishing the writer makes later sends queue instead of writing to a dead pipe.
            lock (_commandPipeLock)
            {
                if (slot < PipeSlotCount)
                    _commandPipeWriterBySlot[slot] = null;
            }

            pipe?.Dispose();
        }
    }

    private void SendMultiplierToOutput()
    {
        SendCommandToOutput("M " + _intervalMultiplier.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    private void SendTestModeToOutput(bool testMode)
    {
        SendCommandToOutput("T " + (testMode ? "1" : "0"));
    }

    private void SendHideAdsToOutput(bool hideAds)
    {
        SendCommandToOutput("H " + (hideAds ? "1" : "0"));
    }

    /// <summary>
    /// Writes to the active slot's writer while holding the lock. With no writer, the line is
    /// queued, up to 64. An IOException unpublishes the writer and queues the line, so it is sent
    /// when that slot reconnects.
    /// </summary>
    private void SendCommandToOutput(string line)
    {
        lock (_commandPipeLock)
        {
            var writer = _currentPipeSlot < PipeSlotCount ? _commandPipeWriterBySlot[_currentPipeSlot] : null;
            if (writer == null)
            {
                if (_pendingCommandLines.Count < PendingCommandMax)
                    _pendingCommandLines.Add(line);
                else
                {
                    if (_logger.IsEnabled(LogLevel.Warning))
                    {
                        _logger.LogWarning("Command pipe not connected; pending command queue full, dropping {Line}", line);
                    }
                }
                return;
            }

            try
            {
                writer.WriteLine(line);
                writer.Flush();
            }
            catch (IOException)
            {
                var slot = _currentPipeSlot;
                if (slot < PipeSlotCount)
                    _commandPipeWriterBySlot[slot] = null;
                if (_pendingCommandLines.Count < PendingCommandMax)
                    _pendingCommandLines.Add(line);
            }
        }
    }

    private void SlowerLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        e.Handled = true;
        // Each click multiplies by 0.75, with a floor of 0.25: 100% becomes 75%, then 56%.
        _intervalMultiplier = Math.Max(0.25, _intervalMultiplier * 0.75);
        UpdateIntervalPercentDisplay();
        SendMultiplierToOutput();
    }

    private void NormalLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        e.Handled = true;
        _intervalMultiplier = 1.0;
        UpdateIntervalPercentDisplay();
        SendMultiplierToOutput();
    }

    private void FasterLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        e.Handled = true;
        // Each click multiplies by 4/3, with a cap of 4.0, so one click after a single Slower
        // click returns to about 100%.
        _intervalMultiplier = Math.Min(4.0, _intervalMultiplier * (4.0 / 3.0));
        UpdateIntervalPercentDisplay();
        SendMultiplierToOutput();
    }

    private void UpdateIntervalPercentDisplay()
    {
        // F0 rounds for display. 0.5625 shows as "56%".
        IntervalPercentBox.Text = (_intervalMultiplier * 100).ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + "%";
    }

    /// <summary>
    /// Async void click handler. PerformSyncAsync handles its own errors and ignores clicks while a
    /// sync runs.
    /// </summary>
    private async void SyncButton_Click(object sender, RoutedEventArgs e)
    {
        await PerformSyncAsync();
    }

    /// <summary>
    /// A second call while a sync runs returns immediately. On success the output, and any pending
    /// replacement, is killed and the output restarted so new assets are used; on failure or
    /// exception the current output is kept, or started if absent. Returns early, without the
    /// hide-progress timer, when an update was launched, since the app is then exiting.
    /// </summary>
    private async Task PerformSyncAsync()
    {
        // The flag is set before any await, so a second caller in the same dispatcher turn returns
        // here.
        if (_isSyncing) return;

        _isSyncing = true;
        SyncButton.IsEnabled = false;
        SyncButton.Content = LedPanelDisplay.Resources.Ui.MainSyncing;

        _viewModel.StatusText = LedPanelDisplay.Resources.Ui.MainSyncing;
        _viewModel.ProgressValue = 0;
        _viewModel.IsProgressIndeterminate = true;
        _viewModel.IsProgressVisible = true;
        _hideProgressTimer?.Stop();

        try
        {
            var result = await _syncService.SyncAsync();
            // Reapplies the chosen UI culture before any resource text is read after the sync.
            RestoreUiCultureOnDispatcher();

            if (_logger.IsEnabled(LogLevel.Information))
            {
                _logger.LogInformation("Sync completed - Scenes: {Scenes}, Downloaded: {Downloaded}, Skipped: {Skipped}, Success: {Success}",
                    result.ScenesProcessed, result.AdsDownloaded, result.AdsSkipped, result.Success);
            }

            UpdateUI(result);

            // Force-restart output after every successful sync so extracted assets under LedPanelOutput are picked up.
            // This avoids depending on file timestamp comparisons.
            if (result.Success && _outputProcess != null)
            {
                // A pending replacement goes too, with its switch, so the cold start below is the
                // only output left.
                _synchronizedKillTimer?.Stop();
                _synchronizedKillTimer = null;
                // The pending replacement is killed along with its switch. KillProcessTreeAndWait
                // disposes each process it is given, so the field is cleared straight away.
                KillProcessTreeAndWait(_pendingOutputProcess, TimeSpan.FromSeconds(8));
                _pendingOutputProcess = null;
                _pendingOutputProcessStartedAt = null;
                if (!_outputProcess.HasExited)
                {
                    KillProcessTreeAndWait(_outputProcess, TimeSpan.FromSeconds(8));
                }

                // _outputProcess may already be disposed by the kill above, so reading HasExited
                // can throw; that case counts as stopped.
                var stillRunning = false;
                try
                {
                    stillRunning = !_outputProcess.HasExited;
                }
                catch
                {
                    stillRunning = false;
                }

                if (stillRunning)
                {
                    _logger?.LogWarning("LedPanelOutput did not exit after sync; leaving the current process running");
                }
                else
                {
                    // Clearing the field lets OpenDisplayWindow below cold-start a new output that
                    // reads the fresh assets.
                    _outputProcess = null;
                    InvalidateOutputHealthSample();
                }
            }

            // The next sync is counted from when this one finished, whatever its result. The
            // exception path below leaves _nextSyncTime unchanged.
            _nextSyncTime = DateTime.UtcNow.Add(_syncInterval);

            if (result.Success)
            {
                _viewModel.SetCloudReachable(true);
                _viewModel.StatusText = string.IsNullOrWhiteSpace(result.WarningMessage)
                    ? LedPanelDisplay.Resources.Ui.StatusSyncSuccess
                    : result.WarningMessage!;
                OpenDisplayWindow();
                await SendHeartbeatAsync();
                RestoreUiCultureOnDispatcher();
                // True means the updater was launched and the app is shutting down, so the
                // hide-progress timer is skipped.
                if (await CheckForClientUpdateAsync())
                {
                    RestoreUiCultureOnDispatcher();
                    return;
                }
            }
            else
            {
                _viewModel.SetCloudReachable(false);
                _viewModel.StatusText = LedPanelDisplay.Resources.Ui.StatusSyncFailed(result.ErrorMessage);
                OpenDisplayWindow();
            }

            // The bar stays visible for 3 more seconds, then the timer hides it.
            _viewModel.ProgressText = string.Empty;

            _hideProgressTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(3)
            };
            _hideProgressTimer.Tick += (s, e) =>
            {
                _viewModel.IsProgressVisible = false;
                _viewModel.ProgressText = string.Empty;
                _hideProgressTimer?.Stop();
                _hideProgressTimer = null;
            };
            _hideProgressTimer.Start();
        }
        catch (Exception ex)
        {
            // The exception path still opens the display, so the current output keeps running, or
            // starts if absent.
            RestoreUiCultureOnDispatcher();
            _logger.LogError(ex, "Error during sync");

            _viewModel.SetCloudReachable(false);
            _viewModel.StatusText = LedPanelDisplay.Resources.Ui.StatusError(ex.Message);
            _viewModel.ProgressText = string.Empty;

            OpenDisplayWindow();

            _hideProgressTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(3)
            };
            _hideProgressTimer.Tick += (s, e) =>
            {
                _viewModel.IsProgressVisible = false;
                _viewModel.ProgressText = string.Empty;
                _hideProgressTimer?.Stop();
                _hideProgressTimer = null;
            };
            _hideProgressTimer.Start();
        }
        finally
        {
            // The guard is cleared before the UI reset. FinishSyncUi touches controls, so it is
            // run on the dispatcher when needed.
            _isSyncing = false;
            if (Dispatcher.CheckAccess())
                FinishSyncUi();
            else
                Dispatcher.Invoke(FinishSyncUi);
        }
    }

    /// <summary>Resets the sync controls on the UI thread after a sync.</summary>
    private void FinishSyncUi()
    {
        // Restore the UI culture before updating strings.
        ClientUiCulture.EnsureApplied();
        SyncButton.IsEnabled = true;
        SyncButton.Content = LedPanelDisplay.Resources.Ui.MainSyncNow;
        _viewModel.IsProgressIndeterminate = false;
        _viewModel.RefreshConnectivityStrings();
        if (OutputRestartMetricsText.Visibility == Visibility.Visible)
        {
            UpdateOutputRestartMetricsDisplay(_cachedOutputMemMb, _cachedOutputHandles);
        }
    }

    /// <summary>
    /// Applies the chosen culture on the UI thread, inline when already there. Called after awaits,
    /// before any resource strings are read.
    /// </summary>
    private void RestoreUiCultureOnDispatcher()
    {
        if (Dispatcher.CheckAccess())
        {
            ClientUiCulture.EnsureApplied();
            return;
        }

        Dispatcher.Invoke(ClientUiCulture.EnsureApplied);
    }

    /// <summary>
    /// Resolves a relative AssetsPath against the base directory, as StartOutputProcess does.
    /// </summary>
    private string GetLocalAssetsPath()
    {
        var assetsSetting = _configuration["LocalSettings:AssetsPath"] ?? "assets";
        if (!Path.IsPathRooted(assetsSetting))
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            assetsSetting = Path.Combine(baseDir, assetsSetting);
        }

        return assetsSetting;
    }

    /// <summary>
    /// Uses a new DI scope per call, so scoped services such as IApiService are released
    /// afterwards. With no API service registered, nothing happens. Any failure marks the cloud
    /// unreachable.
    /// </summary>
    private async Task SendHeartbeatAsync()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var api = scope.ServiceProvider.GetService<IApiService>();
            if (api == null)
            {
                return;
            }

            var locationId = _configuration["LocalSettings:LocationId"] ?? string.Empty;
            var hostname = Environment.MachineName;
            var version = EnvironmentService.ClientVersion.ToString();
            // The location id is trimmed, so stray spaces in configuration do not change the id
            // sent.
            var result = await api.SendHeartbeatAsync(locationId.Trim(), hostname, version);

            // Pending ad-play records are uploaded after the heartbeat, from the same assets
            // folder the output uses.
            await AdPlayUploader.UploadPendingAsync(GetLocalAssetsPath(), api, _logger);
            RestoreUiCultureOnDispatcher();

            _viewModel.SetCloudReachable(result.Reachable);
            // The server may override auto-update and its time. Missing values keep the current
            // settings.
            if (result.AutoUpdate != null)
            {
                _autoUpdate = result.AutoUpdate.Value;
            }

            if (!string.IsNullOrWhiteSpace(result.AutoUpdateAt))
            {
                _autoUpdateAt = ClientUpdateAt.Normalize(result.AutoUpdateAt);
            }

            if (_logger.IsEnabled(LogLevel.Debug))
            {
                _logger.LogDebug("Heartbeat sent for location {LocationId}, reachable: {Ok}", locationId, result.Reachable);
            }
        }
        catch (Exception ex)
        {
            RestoreUiCultureOnDispatcher();
            _logger.LogWarning(ex, "Periodic heartbeat failed");
            _viewModel.SetCloudReachable(false);
        }
    }

    /// <summary>
    /// With no-update mode on, it returns false. With auto-update on, only the first call (startup)
    /// installs without asking, and later calls return false because the scheduler handles those.
    /// With auto-update off, every call prompts until the user declines once.
    /// </summary>
    private async Task<bool> CheckForClientUpdateAsync()
    {
        if (_noUpdateMode)
        {
            return false;
        }

        // The first call marks startup as done in both modes, even when auto-update is off.
        var startup = !_startupUpdateCheckDone;
        _startupUpdateCheckDone = true;
        return _autoUpdate ? startup && await TryRunUpdateIfAvailableAsync(false) : await TryRunUpdateIfAvailableAsync(true);
    }

    /// <summary>
    /// Marshals the scheduler's call onto the dispatcher. InvokeAsync yields a task of a task, and
    /// Unwrap gives the inner Task&lt;bool&gt; as a plain Task.
    /// </summary>
    private Task ApplyScheduledUpdateAsync() => Dispatcher.InvokeAsync(() => TryRunUpdateIfAvailableAsync(false)).Task.Unwrap();

    /// <summary>
    /// Returns true only after the updater has launched. Every other outcome returns false: no API
    /// service, no package, an unparsable or not-newer version, a declined prompt, a failed launch
    /// or an exception. Once outputs are stopped, a failure resumes them.
    /// </summary>
    private async Task<bool> TryRunUpdateIfAvailableAsync(bool promptUser = true)
    {
        var outputsStopped = false;
        try
        {
            var api = _serviceProvider.GetService<IApiService>();
            if (api == null)
            {
                return false;
            }

            var latestPackage = await api.GetLatestClientPackageAsync();
            if (latestPackage == null || string.IsNullOrWhiteSpace(latestPackage.Version))
            {
                return false;
            }

            var currentVersion = EnvironmentService.ClientVersion;
            if (currentVersion == null)
            {
                return false;
            }

            // A leading "v" is removed, so "v2.3.1" parses as 2.3.1.
            var normalizedLatest = latestPackage.Version.Trim();
            if (normalizedLatest.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            {
                normalizedLatest = normalizedLatest[1..];
            }

            if (!Version.TryParse(normalizedLatest, out var latestVersion))
            {
                return false;
            }

            // Uses Version ordering, where "2.3" has no build part and compares lower than
            // "2.3.0".
            if (latestVersion <= currentVersion)
            {
                return false;
            }

            if (promptUser)
            {
                // Once declined, later prompting checks return here without showing the box again.
                if (_updatePromptDismissed)
                {
                    return false;
                }

                var prompt = MessageBox.Show(
                    $"An update is available.\n\nCurrent: {currentVersion}\nLatest: {latestVersion}\n\nDownload and install now?",
                    "Update available",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);
                if (prompt != MessageBoxResult.Yes)
                {
                    _updatePromptDismissed = true;
                    return false;
                }
            }
            else if (_logger.IsEnabled(LogLevel.Information))
            {
                _logger.LogInformation("Client update available; applying {Latest} over {Current}", latestVersion, currentVersion);
            }

            // Stop the output process (and any leftover ones) before the updater replaces the install files.
            if (_logger.IsEnabled(LogLevel.Information))
            {
                _logger.LogInformation("Stopping LedPanelOutput before launching the updater so install files can be replaced");
            }

            // The output must be gone before the updater replaces files in the install folder.
            // This also sets _suppressOutputRestart, so no output is started again unless the
            // update does not go ahead.
            StopAndWaitForOutputProcesses();
            outputsStopped = true;

            var baseUrl = _configuration["ApiSettings:BaseUrl"] ?? string.Empty;
            var apiKey = _configuration["ApiSettings:ApiKey"] ?? string.Empty;
            // The requested version goes in the query string. A trailing slash on the base URL is
            // trimmed, so the path has no double slash.
            var endpoint = $"{baseUrl.TrimEnd('/')}/api/web/clientversion/download?v={latestVersion}";
            // The extract target is the install folder without a trailing separator.
            var extractTo = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            ClientSetup.MigrateMachineSettingsIfNeeded(baseDir);

            var started = UpdateLauncher.TryStart(new LaunchData
            {
                AppName = "Led Panel Display",
                Endpoint = endpoint,
                ExtractTo = extractTo,
                Application = "LedPanelDisplay.exe",
                ApiKey = apiKey
            }, baseDir);

            // The updater did not take over, so the outputs and restart timer come back through
            // ResumeOutputAfterFailedUpdate.
            if (!started)
            {
                _logger.LogWarning("Client update {Latest} is available but the updater did not start", latestVersion);
                ResumeOutputAfterFailedUpdate();
                return false;
            }

            // Runs on the UI thread, inline when already there. Environment.Exit(0) ends the
            // process even if the orderly Shutdown does not, so the updater can replace the files.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    Application.Current.Shutdown();
                }
                catch
                {
                    // Ignore shutdown errors; process exit below is fallback.
                }

                Environment.Exit(0);
            });

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Update check failed");
            if (outputsStopped)
                ResumeOutputAfterFailedUpdate();
            return false;
        }
    }

    /// <summary>
    /// Undoes StopAndWaitForOutputProcesses when the updater did not take over: the output and its
    /// restart timer run again.
    /// </summary>
    private void ResumeOutputAfterFailedUpdate()
    {
        _suppressOutputRestart = false;
        OpenDisplayWindow();
        if (_outputRestartTimer != null && _outputRestartInterval != null)
        {
            _outputRestartTimer.Start();
            _nextTimedRestartDueUtc = DateTime.UtcNow + _outputRestartInterval.Value;
        }
    }

    private void ExitButton_Click(object sender, RoutedEventArgs e)
    {
        // Output processes are stopped in MainWindow_Closing.
        System.Windows.Application.Current.Shutdown();
    }

    /// <summary>
    /// Example: Current 3 of Total 12 gives 25. A Total of 0 or less switches the bar to
    /// indeterminate instead of dividing by zero.
    /// </summary>
    private void OnSyncProgress(object? sender, SyncProgressEventArgs e)
    {
        Dispatcher.Invoke(() =>
        {
            _viewModel.IsProgressVisible = true;
            _viewModel.ProgressText = e.Message;

            if (e.Total > 0)
            {
                _viewModel.IsProgressIndeterminate = false;
                _viewModel.ProgressValue = ((double)e.Current / e.Total) * 100;
            }
            else
            {
                _viewModel.IsProgressIndeterminate = true;
            }
        });
    }

    /// <summary>
    /// Quotes one command-line argument using the standard Windows argument-parsing rules. Example:
    /// C:\My Assets\ becomes "C:\My Assets\\", and a"b becomes "a\"b". Arguments with no space,
    /// quote or tab are returned unchanged, and an empty string becomes "".
    /// </summary>
    private static string QuoteArg(string arg)
    {
        if (string.IsNullOrEmpty(arg)) return "\"\"";
        if (arg.Contains(' ') || arg.Contains('"') || arg.Contains('\t'))
        {
            var sb = new StringBuilder();
            sb.Append('"');
            var backslashes = 0;
            foreach (var c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    sb.Append(c);
                    continue;
                }
                // The backslashes before a quote were already written once. This adds that many
                // again plus one, so the quote arrives as a literal and the backslashes stay as
                // they were.
                if (c == '"') sb.Append('\\', backslashes + 1);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled, so they do not escape the closing quote.
            sb.Append('\\', backslashes);
            sb.Append('"');
            return sb.ToString();
        }
        return arg;
    }

    /// <summary>
    /// Applies a sync result to the view model on the UI thread. A null result is logged and
    /// ignored.
    /// </summary>
    private void UpdateUI(SyncResult result)
    {
        if (result == null)
        {
            _logger.LogWarning("UpdateUI called with null result");
            return;
        }

        Dispatcher.Invoke(() =>
        {
            // Restore the UI culture before touching view-model properties.
            ClientUiCulture.EnsureApplied();
            _viewModel.UpdateFromSyncResult(result);

            // Fills the countdown target from the service's last sync time only while none is
            // known. PerformSyncAsync sets its own value right after.
            if (result.LastSyncTime != DateTime.MinValue && _nextSyncTime == DateTime.MinValue)
            {
                _nextSyncTime = result.LastSyncTime.Add(_syncInterval);
            }

            if (_logger.IsEnabled(LogLevel.Information))
            {
                _logger.LogInformation("UI Updated via ViewModel - Scenes: {Scenes}, Downloaded: {Downloaded}, Skipped: {Skipped}",
                    result.ScenesProcessed, result.AdsDownloaded, result.AdsSkipped);
            }
        });
    }

    /// <summary>
    /// Stops every output this window tracks, plus any LedPanelOutput.exe running from this
    /// install's LedPanelOutput folder, waiting up to 8 s for each. Timers stop first so no restart
    /// or swap fires during the stop. _suppressOutputRestart stays set afterwards, until
    /// ResumeOutputAfterFailedUpdate clears it.
    /// </summary>
    private void StopAndWaitForOutputProcesses()
    {
        _suppressOutputRestart = true;
        _outputRestartTimer?.Stop();
        _nextTimedRestartDueUtc = null;
        _synchronizedKillTimer?.Stop();
        _synchronizedKillTimer = null;

        var waitTimeout = TimeSpan.FromSeconds(8);

        // Each wait lasts up to 8 s, and both fields are disposed by the helper. The orphan sweep
        // afterwards catches outputs from this install that lost their Process handle.
        KillProcessTreeAndWait(_outputProcess, waitTimeout);
        KillProcessTreeAndWait(_pendingOutputProcess, waitTimeout);

        _outputProcess = null;
        _pendingOutputProcess = null;
        _pendingOutputProcessStartedAt = null;
        InvalidateOutputHealthSample();

        var outputDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LedPanelOutput");
        KillOrphanedOutputProcesses(outputDir, waitTimeout);
    }

    /// <summary>
    /// Kills the whole process tree and waits up to the timeout, at least 1 ms. It always disposes
    /// the given Process, so callers must not use it afterwards. All errors are swallowed.
    /// </summary>
    private static void KillProcessTreeAndWait(Process? process, TimeSpan timeout)
    {
        if (process == null) return;
        try
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
                process.WaitForExit((int)Math.Max(1, timeout.TotalMilliseconds));
            }
        }
        catch
        {
            // Best-effort
        }
        finally
        {
            try
            {
                process.Dispose();
            }
            catch
            {
                // Ignore
            }
        }
    }

    /// <summary>
    /// Kills any LedPanelOutput.exe still running from the deployed output folder (e.g. Process.Start null path, lost Process handles, or timer vs sync race).
    /// </summary>
    private void KillOrphanedOutputProcesses(string outputDir, TimeSpan timeout)
    {
        // Matches by process name, then by the full directory of the executable, ignoring case.
        // Outputs run from another install folder are left alone.
        if (string.IsNullOrWhiteSpace(outputDir) || !Directory.Exists(outputDir)) return;
        var expectedDirectory = Path.GetFullPath(outputDir);
        Process[] processes;
        try
        {
            processes = Process.GetProcessesByName("LedPanelOutput");
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Could not list LedPanelOutput processes");
            return;
        }

        foreach (var process in processes)
        {
            try
            {
                string? path = null;
                try
                {
                    // Reading MainModule can fail for a process that has exited or cannot be
                    // inspected. Such processes are skipped rather than killed.
                    path = process.MainModule?.FileName;
                }
                catch
                {
                    continue;
                }

                if (string.IsNullOrEmpty(path)) continue;
                var directory = Path.GetDirectoryName(path);
                if (string.IsNullOrEmpty(directory)) continue;
                if (!Path.GetFullPath(directory).Equals(expectedDirectory, StringComparison.OrdinalIgnoreCase)) continue;
                if (_logger.IsEnabled(LogLevel.Information))
                {
                    _logger.LogInformation("Stopping leftover LedPanelOutput PID={Pid} at {Path}", process.Id, path);
                }

                KillProcessTreeAndWait(process, timeout);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Failed to stop leftover LedPanelOutput process");
            }
            finally
            {
                try { process.Dispose(); } catch { /* Ignore */ }
            }
        }
    }

    /// <summary>
    /// Watchdog run on every UI tick. In order: a pending replacement that died, an active output
    /// that died, or no output at all after the display was opened. Each case starts a fresh output
    /// with a recovery reason. It does nothing while restarts are suppressed.
    /// </summary>
    private void EnsureOutputWindowExists()
    {
        if (_suppressOutputRestart) return;

        if (_pendingOutputProcess is { HasExited: true })
        {
            double? alive = _pendingOutputProcessStartedAt is { } ts
                ? (DateTime.UtcNow - ts).TotalSeconds
                : null;
            // Example: a replacement that exits 0.8 s after starting is left alone for now; one
            // that exits after 3 s goes to recovery. With no start time recorded, the grace period
            // does not apply.
            if (alive is < 2.0)
            {
                // Give a just-started replacement 2 seconds before treating its exit as a failure.
                return;
            }

            var aliveMs = alive * 1000;
            var exitCode = -1;
            try
            {
                exitCode = _pendingOutputProcess.ExitCode;
            }
            catch
            {
                // Process may be in invalid state; keep exitCode -1.
            }

            // The swap is cancelled and the old active output is killed too, because the cold
            // start below restarts every pipe server on slot 0 and the old process would be left
            // on cancelled pipes.
            _synchronizedKillTimer?.Stop();
            _synchronizedKillTimer = null;
            try { _outputProcess?.Kill(); } catch { }
            _outputProcess?.Dispose();
            _outputProcess = null;
            _pendingOutputProcess.Dispose();
            _pendingOutputProcess = null;
            _pendingOutputProcessStartedAt = null;
            _lastRestartReason = string.IsNullOrEmpty(_lastRestartReason) ? "recovery" : _lastRestartReason + "/recovery";
            _logger?.LogWarning("Replacement output process exited before switch (ran {RunMs:F0}ms, exit code {ExitCode}); starting fresh output", aliveMs ?? 0, exitCode);
            StartOutputProcess();
            return;
        }

        // The active output died with no swap pending, so it is replaced directly.
        if (_outputProcess != null && _outputProcess.HasExited)
        {
            _outputProcess.Dispose();
            _outputProcess = null;
            _lastRestartReason = string.IsNullOrEmpty(_lastRestartReason) ? "recovery" : _lastRestartReason + "/recovery";
            _logger?.LogWarning("Output process exited unexpectedly; starting new output");
            StartOutputProcess();
            return;
        }

        // Output was running when timer started, but we have no process (e.g. Process.Start null earlier, or process lost).
        if (_outputProcess == null && _pendingOutputProcess == null && _outputRestartTimer != null)
        {
            _lastRestartReason = string.IsNullOrEmpty(_lastRestartReason) ? "recovery" : _lastRestartReason + "/recovery";
            _logger?.LogWarning("No output process running but display was open; starting output");
            StartOutputProcess();
        }
    }

    /// <summary>
    /// Runs every 100 ms on the UI thread. In order: culture, health sample, watchdog, progress
    /// snapshot, threshold checks, metrics line, progress and timeline, threshold restart, then the
    /// sync countdown, which may start a sync.
    /// </summary>
    private void UpdateCountdown(object? sender, EventArgs e)
    {
        // Keep the chosen UI culture applied on the UI thread.
        ClientUiCulture.EnsureApplied();
        ThrottledRefreshOutputProcesses();
        EnsureOutputWindowExists();

        OutputProgressMessage? msg;
        lock (_progressLock)
        {
            msg = _lastProgressMessage;
        }

        long? outputMemMb = null;
        int? outputHandles = null;
        // Thresholds are checked only for one live active output with no swap in progress. The
        // values are the cached sample, so they can be up to 750 ms old.
        if (_outputProcess is { HasExited: false } && _pendingOutputProcess == null)
        {
            if (_outputRestartMemoryMB != null ||
                _outputRestartHandleCount != null ||
                OutputRestartMetricsText.Visibility == Visibility.Visible)
            {
                outputMemMb = _cachedOutputMemMb;
                outputHandles = _cachedOutputHandles;
                try
                {
                    var reasons = new List<string>();
                    // Uses >=, so reaching the limit counts. Example: 812 MB with an 800 MB limit
                    // adds "memory:812:800". With a handle breach too, the reason becomes
                    // "memory:812:800, handles:10500:10000".
                    if (_outputRestartMemoryMB != null &&
                        outputMemMb != null &&
                        outputMemMb >= _outputRestartMemoryMB.Value)
                    {
                        _restartRequestedByThreshold = true;
                        reasons.Add($"memory:{outputMemMb}:{_outputRestartMemoryMB.Value}");
                    }

                    if (_outputRestartHandleCount != null &&
                        outputHandles is { } h &&
                        h >= _outputRestartHandleCount.Value)
                    {
                        _restartRequestedByThreshold = true;
                        reasons.Add($"handles:{h}:{_outputRestartHandleCount.Value}");
                    }

                    // The reason is replaced only on a breach, so a previous reason stays until
                    // the next restart sets one.
                    if (reasons.Count > 0)
                        _lastRestartReason = string.Join(", ", reasons);
                }
                catch
                {
                    // ignore
                }
            }
        }

        if (OutputRestartMetricsText.Visibility == Visibility.Visible)
        {
            UpdateOutputRestartMetricsDisplay(outputMemMb, outputHandles);
        }

        if (msg != null)
        {
            // The bar runs from 0 to 1, and out-of-range progress is clamped for display.
            SceneProgressBar.Value = Math.Clamp(msg.Progress, 0, 1);
            IntervalSecondsBox.Text = msg.IntervalSeconds > 0
                ? $"{msg.IntervalSeconds.ToString("F1", System.Globalization.CultureInfo.InvariantCulture)}{LedPanelDisplay.Resources.Ui.MainSecondsSuffix}"
                : "-";
            // The output's reported multiplier replaces the local one, with 0 or below treated as
            // 1.0. The percent shown therefore reflects what the output is actually using.
            var mult = msg.IntervalMultiplier > 0 ? msg.IntervalMultiplier : 1.0;
            _intervalMultiplier = mult;
            IntervalPercentBox.Text = (mult * 100).ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + "%";
            IterationsBox.Text = msg.DisplayClearCount.ToString(System.Globalization.CultureInfo.InvariantCulture);

            var total = msg.TotalSlides ?? 0;
            var current = msg.CurrentIndex ?? -1;
            // Boxes are rebuilt only when the slide count changes. Otherwise the existing boxes
            // are restyled in place on each tick, and a count of 0 removes them.
            if (total > 0 && TimelineIndicatorsPanel.Children.Count != total)
            {
                TimelineIndicatorsPanel.Children.Clear();
                for (var i = 0; i < total; i++)
                {
                    var sponsored = SlotIsSponsored(msg, i);
                    var box = new Border
                    {
                        BorderThickness = new Thickness(1),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    StyleTimelineBox(box, i, current, sponsored);
                    TimelineIndicatorsPanel.Children.Add(box);
                }
            }
            else if (total > 0 && TimelineIndicatorsPanel.Children.Count == total)
            {
                for (var i = 0; i < TimelineIndicatorsPanel.Children.Count; i++)
                {
                    if (TimelineIndicatorsPanel.Children[i] is not Border box) continue;
                    StyleTimelineBox(box, i, current, SlotIsSponsored(msg, i));
                }
            }
            else if (total == 0 && TimelineIndicatorsPanel.Children.Count > 0)
            {
                TimelineIndicatorsPanel.Children.Clear();
            }
        }
        else
        {
            // With no progress from the active slot, the bar shows full, the fields show dashes
            // and the timeline is emptied.
            SceneProgressBar.Value = 1;
            UpdateIntervalPercentDisplay();
            IntervalSecondsBox.Text = "-";
            IterationsBox.Text = "-";
            if (TimelineIndicatorsPanel.Children.Count > 0)
            {
                TimelineIndicatorsPanel.Children.Clear();
            }
        }

        // Schedule a restart when a memory or handle threshold was exceeded.
        var restartFromThreshold = _outputRestartMemoryMB != null || _outputRestartHandleCount != null;
        // One breach causes at most one restart: the flag is cleared here. No new breach can be
        // recorded while the replacement is pending, and the sample is reset after the swap.
        if (restartFromThreshold && _restartRequestedByThreshold && _pendingOutputProcess == null)
        {
            _restartRequestedByThreshold = false;
            ScheduleSynchronizedRestart();
        }

        if (_noAutoSyncMode)
        {
            _viewModel.NextSyncCountdown = "--:--:--";
            return;
        }

        // MinValue shows dashes. A due time starts a sync unless one is running; the discard keeps
        // this tick from waiting on it.
        if (_nextSyncTime == DateTime.MinValue)
        {
            _viewModel.NextSyncCountdown = "--:--:--";
        }
        else if (_nextSyncTime <= DateTime.UtcNow)
        {
            _viewModel.NextSyncCountdown = "00:00:00";
            if (!_isSyncing)
            {
                _ = PerformSyncAsync();
            }
        }
        else
        {
            var remaining = _nextSyncTime - DateTime.UtcNow;
            // Hours are not wrapped at 24. Example: 1 h 5 min 9 s shows "01:05:09", and 26 hours
            // shows "26:…".
            _viewModel.NextSyncCountdown = $"{(int)remaining.TotalHours:D2}:{remaining.Minutes:D2}:{remaining.Seconds:D2}";
        }
    }

    /// <summary>
    /// True only when the message lists flags and the index is within range. Anything else counts
    /// as a club slot.
    /// </summary>
    private static bool SlotIsSponsored(OutputProgressMessage? msg, int index)
    {
        var flags = msg?.SponsoredSlots;
        return flags != null && index >= 0 && index < flags.Length && flags[index];
    }

    private static void StyleTimelineBox(Border box, int index, int current, bool sponsored)
    {
        // A sponsored box is a 10 px square rotated 45° as a layout transform, so it takes up
        // about 14.1 px (10 × √2), close to the 14 px club box. Both are marked as current by
        // filling.
        var size = sponsored ? 10d : 14d;
        box.Width = size;
        box.Height = size;
        box.CornerRadius = sponsored ? new CornerRadius(0) : new CornerRadius(2);
        // Diamond (rotated square) visually separates sponsored slots from club ad slots.
        box.LayoutTransform = sponsored ? TimelineDiamondTransform : Transform.Identity;
        // Sponsored diamonds get extra horizontal room: 8 px before (4 px when first) and 4 px
        // after. Club boxes get 4 px before, except the first.
        box.Margin = sponsored
            ? new Thickness(index == 0 ? 4 : 8, 0, 4, 0)
            : new Thickness(index == 0 ? 0 : 4, 0, 0, 0);
        box.BorderBrush = sponsored ? TimelineSponsoredBorder : TimelineClubBorder;
        box.Background = index == current
            ? (sponsored ? TimelineSponsoredFill : TimelineClubFill)
            : Brushes.Transparent;
        box.ToolTip = sponsored ? LedPanelDisplay.Resources.Ui.MainSponsoredSlot : null;
    }
}
