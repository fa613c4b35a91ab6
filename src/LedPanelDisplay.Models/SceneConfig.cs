using System.Collections.Generic;

namespace LedPanelDisplay.Models;

/// <summary>
/// A scene: the panel size in pixels, the rows of panels and the timeline of intervals (slides).
/// </summary>
public sealed class SceneConfig
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int PanelWidth { get; set; }
    public int PanelHeight { get; set; }
    /// <summary>Length of one interval (slide) in seconds.</summary>
    public double IntervalSeconds { get; set; }
    public SceneFitMode FitMode { get; set; }
    public List<SceneOutput> Outputs { get; set; } = [];
    public List<SceneInterval> Intervals { get; set; } = [];
}
