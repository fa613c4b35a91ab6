namespace LedPanelDisplay.Models;

/// <summary>The newest client package the server offers.</summary>
public sealed class ClientPackageInfo
{
    public string? Version { get; set; }
}
