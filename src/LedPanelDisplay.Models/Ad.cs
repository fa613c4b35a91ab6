namespace LedPanelDisplay.Models;

/// <summary>
/// One ad; FileName is the media file beside adgroup.json, Panels its footprint in panels.
/// </summary>
public sealed class Ad
{
    public string Id { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public MediaType MediaType { get; set; }
    public int Panels { get; set; }
}
