namespace LedPanelDisplay.Models;

/// <summary>
/// A location and the scene it plays (an entry of locations.json).
/// </summary>
public sealed class SceneLocation
{
    public string Id { get; set; } = string.Empty;
    public string? SceneId { get; set; }
}
