namespace LedPanelDisplay.Models;

/// <summary>
/// One slide of the scene's timeline: the ad group that fills it, and whether it is sponsored.
/// </summary>
public sealed class SceneInterval
{
    public string AdGroupId { get; set; } = string.Empty;
    public bool Sponsored { get; set; }
}
