namespace LedPanelDisplay.Models;

/// <summary>The key a redeemed pairing code gives, and the location the server assigned.</summary>
public sealed class ClientPairingResult
{
    public string ApiKey { get; set; } = string.Empty;
    public string? LocationId { get; set; }
}
