using System;

namespace LedPanelDisplay.Models;

/// <summary>One showing of an ad on the panels.</summary>
public sealed class AdPlayEvent
{
    public string AdId { get; set; } = string.Empty;
    public string AdGroupId { get; set; } = string.Empty;
    public string SceneId { get; set; } = string.Empty;
    public DateTime PlayedAtUtc { get; set; }
    public double DurationSeconds { get; set; }
}
