namespace LedPanelDisplay.Models;

/// <summary>
/// One row of panels, filled once per interval; Left and Top are pixels in the display window.
/// </summary>
public sealed class SceneOutput
{
    public CourtSide Side { get; set; }
    public int Left { get; set; }
    public int Top { get; set; }
    public int PanelCount { get; set; }
    /// <summary>Which end of the row is panel 0.</summary>
    public ScanOrder ScanOrder { get; set; }
}
