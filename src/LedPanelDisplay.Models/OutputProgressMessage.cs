namespace LedPanelDisplay.Models;

/// <summary>
/// One progress line the output sends the client. Progress is the fraction of the running
/// interval still to run.
/// </summary>
public sealed class OutputProgressMessage
{
    public double Progress { get; set; }
    public string? Text { get; set; }
    public int? CurrentIndex { get; set; }
    public int? TotalSlides { get; set; }
    public bool[]? SponsoredSlots { get; set; }
    public double IntervalSeconds { get; set; }
    public double IntervalMultiplier { get; set; }
    public int DisplayClearCount { get; set; }
}
