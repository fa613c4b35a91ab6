namespace LedPanelDisplay.Models;

/// <summary>
/// Reachable is false when the server could not be reached or refused; AutoUpdate and
/// AutoUpdateAt are null when the server does not set them.
/// </summary>
public sealed class LocationHeartbeatResult
{
    public bool Reachable { get; set; }
    public bool? AutoUpdate { get; set; }
    public string? AutoUpdateAt { get; set; }
}
