/*
 * Runs a background loop that waits for the daily apply time and then calls the update callback,
 * but only if the enablement callback returns true at that moment. Both callbacks are read again
 * on each cycle, so a change in settings applies from the next wait. Start creates the
 * cancellation source and launches the loop. Dispose cancels it, and the loop ends through the
 * OperationCanceledException raised by Task.Delay. When started within the apply minute, one
 * attempt is made after a 30-second settle delay before the regular schedule takes over.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Status.Client;

public sealed class ClientUpdateScheduler : IDisposable
{
    private readonly ILogger _logger;
    private readonly Func<Task> _applyUpdateAsync;
    private readonly Func<bool> _isEnabled;
    private readonly Func<string> _applyAt;
    private static readonly TimeSpan StartupSettleDelay = TimeSpan.FromSeconds(30);
    private CancellationTokenSource? _cts;

    public ClientUpdateScheduler(
        ILogger logger,
        Func<Task> applyUpdateAsync,
        Func<bool> isEnabled,
        Func<string> applyAt)
        : this(applyUpdateAsync, isEnabled, applyAt, logger)
    {
    }

    public ClientUpdateScheduler(
        Func<Task> applyUpdateAsync,
        Func<bool> isEnabled,
        Func<string> applyAt,
        ILogger? logger = null)
    {
        _applyUpdateAsync = applyUpdateAsync ?? throw new ArgumentNullException(nameof(applyUpdateAsync));
        _isEnabled = isEnabled ?? throw new ArgumentNullException(nameof(isEnabled));
        _applyAt = applyAt ?? throw new ArgumentNullException(nameof(applyAt));
        _logger = logger ?? NullLogger.Instance;
    }

    public void Start()
    {
        _cts = new CancellationTokenSource();
        var now = DateTime.Now;
        var applyAt = CurrentApplyAt();
        // This time is only logged, and RunAsync works out its own schedule.
        var next = ClientUpdateSchedule.IsInApplyWindow(now, applyAt)
            ? now.Add(StartupSettleDelay)
            : now.Add(ClientUpdateSchedule.DelayUntilNextApply(now, applyAt));
        if (_logger.IsEnabled(LogLevel.Information))
        {
            if (_isEnabled())
            {
                _logger.LogInformation("Automatic client updates enabled; next scheduled check at {NextApply:yyyy-MM-dd HH:mm}", next);
            }
            else
            {
                _logger.LogInformation("Automatic client updates are disabled");
            }
        }
        // Fire-and-forget, because RunAsync catches its own exceptions.
        _ = Task.Run(() => RunAsync(_cts.Token));
    }

    public void Dispose()
    {
        try
        {
            _cts?.Cancel();
            _cts?.Dispose();
        }
        catch
        {
        }
    }

    private async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            // After the settle-delay attempt, the loop waits until the next day. For example, at
            // 03:00:30 with 03:00 the delay is about 23h59m30s, so there is no second run that
            // day.
            if (ClientUpdateSchedule.IsInApplyWindow(DateTime.Now, CurrentApplyAt()))
            {
                await Task.Delay(StartupSettleDelay, cancellationToken).ConfigureAwait(false);
                await TryApplyAsync().ConfigureAwait(false);
            }

            while (!cancellationToken.IsCancellationRequested)
            {
                var delay = ClientUpdateSchedule.DelayUntilNextApply(DateTime.Now, CurrentApplyAt());
                await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                await TryApplyAsync().ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Any other failure, including one from the update callback, is logged, and the loop
            // ends with no further updates scheduled.
            _logger.LogWarning(ex, "Automatic client update loop failed");
        }
    }

    private async Task TryApplyAsync()
    {
        if (!_isEnabled())
        {
            if (_logger.IsEnabled(LogLevel.Information))
            {
                _logger.LogInformation("Skipping scheduled client update; AutoUpdate is disabled");
            }

            return;
        }

        await _applyUpdateAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Blank or unparsable text gives the 03:00 default through ClientUpdateAt.Parse.
    /// </summary>
    private TimeSpan CurrentApplyAt() => ClientUpdateAt.Parse(_applyAt());
}
