/*
 * An ad group with its ads, as read from the server and saved locally.
 */
using System.Collections.Generic;

namespace LedPanelDisplay.Models;

public sealed class AdGroup
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public List<Ad> Ads { get; set; } = [];
}
