namespace LedPanelDisplay.Services;

/// <summary>Brings the location's scene and its ads from the content server into the assets folder.</summary>
public interface ISyncService
{
    event EventHandler<SyncProgressEventArgs> Progress;

    Task<SyncResult> SyncAsync();
}

/// <summary>A step of a sync; Total 0 means the step has no count.</summary>
public sealed class SyncProgressEventArgs : EventArgs
{
    public SyncProgressEventArgs(string message, int current, int total)
    {
        Message = message;
        Current = current;
        Total = total;
    }

    public string Message { get; }
    public int Current { get; }
    public int Total { get; }
}

/// <summary>LastSyncTime is the UTC end of a successful sync, or DateTime.MinValue.</summary>
public sealed class SyncResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public string? WarningMessage { get; set; }
    public int ScenesProcessed { get; set; }
    public int AdsDownloaded { get; set; }
    public int AdsSkipped { get; set; }
    public DateTime LastSyncTime { get; set; } = DateTime.MinValue;
}
