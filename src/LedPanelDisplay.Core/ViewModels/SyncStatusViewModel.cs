/*
 * Holds the sync status texts and progress values that MainWindow binds to, raising
 * PropertyChanged only when a value actually changes. The connectivity line is derived rather than
 * set. SetCloudReachable and UpdateFromSyncResult update reachability and the last-success time,
 * then rebuild the line. RefreshConnectivityStrings can be called again after the UI language
 * changes.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using LedPanelDisplay.Resources;
using LedPanelDisplay.Services;

namespace LedPanelDisplay.ViewModels;

/// <summary>
/// What MainWindow shows of syncing: status, progress, the next-sync countdown and a connectivity
/// line (online or offline, and when the server was last reached).
/// </summary>
public sealed class SyncStatusViewModel : INotifyPropertyChanged
{
    private string _statusText = Ui.StatusReady;
    private double _progressValue;
    private bool _isProgressIndeterminate;
    private bool _isProgressVisible;
    private string _progressText = string.Empty;
    private string _nextSyncCountdown = "--:--:--";
    private string _connectivityText = string.Empty;
    private bool _cloudReachable;
    private DateTime? _lastSuccessUtc;

    /// <summary>
    /// Builds the connectivity line at once, so it starts as offline with no last success.
    /// </summary>
    public SyncStatusViewModel() => RefreshConnectivityStrings();

    public event PropertyChangedEventHandler? PropertyChanged;

    public string StatusText { get => _statusText; set => Set(ref _statusText, value); }
    public double ProgressValue { get => _progressValue; set => Set(ref _progressValue, value); }
    public bool IsProgressIndeterminate { get => _isProgressIndeterminate; set => Set(ref _isProgressIndeterminate, value); }
    public bool IsProgressVisible { get => _isProgressVisible; set => Set(ref _isProgressVisible, value); }
    public string ProgressText { get => _progressText; set => Set(ref _progressText, value); }
    public string NextSyncCountdown { get => _nextSyncCountdown; set => Set(ref _nextSyncCountdown, value); }
    public string ConnectivityText { get => _connectivityText; private set => Set(ref _connectivityText, value); }

    /// <summary>Reaching the server counts as its last success.</summary>
    public void SetCloudReachable(bool reachable)
    {
        // An unreachable report keeps the previous last-success time, so the line can show offline
        // together with when the server was last reached.
        _cloudReachable = reachable;
        if (reachable)
            _lastSuccessUtc = DateTime.UtcNow;
        RefreshConnectivityStrings();
    }

    public void UpdateFromSyncResult(SyncResult result)
    {
        // A failed sync, or one without a time, leaves the last-success time alone; reachability
        // is not touched here.
        if (result.Success && result.LastSyncTime != DateTime.MinValue)
            _lastSuccessUtc = result.LastSyncTime;
        RefreshConnectivityStrings();
    }

    /// <summary>Rebuilds the connectivity line in the current UI language.</summary>
    public void RefreshConnectivityStrings()
    {
        // Stored in UTC and shown in local time with invariant formatting; for example, 14:05 UTC
        // shows as 15:05 in a UTC+1 zone.
        var lastSuccess = _lastSuccessUtc?.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) ?? Ui.StatusNever;
        ConnectivityText = $"{(_cloudReachable ? Ui.ConnectivityOnline : Ui.ConnectivityOffline)} · {Ui.ConnectivityLastSuccess(lastSuccess)}";
    }

    private void Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Equal values raise nothing. CallerMemberName supplies the name of the property whose
        // setter made the call.
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
