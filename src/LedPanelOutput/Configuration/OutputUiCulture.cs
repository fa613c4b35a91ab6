using LedPanelDisplay.Configuration;

namespace LedPanelOutput.Configuration;

/// <summary>The output's language; it follows the client's rules (Icelandic or English).</summary>
public static class OutputUiCulture
{
    public static void Apply(string culture) => ClientUiCulture.Apply(culture);
}
