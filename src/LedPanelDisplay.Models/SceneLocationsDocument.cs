using System.Collections.Generic;

namespace LedPanelDisplay.Models;

/// <summary>
/// Root document for scene locations (JSON: { "Locations": [ ... ] }).
/// </summary>
public sealed class SceneLocationsDocument
{
    /// <summary>
    /// Starts empty, so JSON without "Locations" deserializes to an empty list.
    /// </summary>
    public List<SceneLocation> Locations { get; set; } = [];
}
