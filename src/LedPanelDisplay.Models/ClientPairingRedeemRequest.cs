/*
 * Request body carrying a pairing code and optional machine identifiers.
 */
namespace LedPanelDisplay.Models;

public sealed class ClientPairingRedeemRequest
{
    public string Code { get; set; } = string.Empty;
    public string? MachineName { get; set; }
    public string? MacAddress { get; set; }
}
