using System.Globalization;
using Microsoft.Extensions.Configuration;

namespace LedPanelDisplay.Configuration;

/// <summary>
/// The client's language: Icelandic ("is-IS") or English ("en-US"). The Ui resources follow the
/// thread's UI culture, so Apply sets it for this thread and for new ones.
/// </summary>
public static class ClientUiCulture
{
    private const string Icelandic = "is-IS";
    private const string English = "en-US";

    /// <summary>The culture last passed to Apply, normalized.</summary>
    public static string Applied { get; private set; } = Icelandic;

    /// <summary>"is", "IS", "is-IS", "is_is" give "is-IS"; anything else gives "en-US".</summary>
    public static string Normalize(string? culture)
    {
        var text = culture?.Trim().Replace('_', '-') ?? string.Empty;
        return text.Equals("is", StringComparison.OrdinalIgnoreCase) ||
               text.StartsWith("is-", StringComparison.OrdinalIgnoreCase)
            ? Icelandic
            : English;
    }

    public static void Apply(string culture)
    {
        Applied = Normalize(culture);
        var info = CultureInfo.GetCultureInfo(Applied);
        CultureInfo.DefaultThreadCurrentUICulture = info;
        CultureInfo.CurrentUICulture = info;
    }

    /// <summary>
    /// Sets Applied again on the current thread, where a continuation after an await may run with
    /// another culture.
    /// </summary>
    public static void EnsureApplied()
    {
        if (!string.Equals(CultureInfo.CurrentUICulture.Name, Applied, StringComparison.OrdinalIgnoreCase))
            CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(Applied);
    }

    /// <summary>LocalSettings:UiCulture, Icelandic when unset.</summary>
    public static string FromConfiguration(IConfiguration configuration)
    {
        var configured = configuration["LocalSettings:UiCulture"];
        return Normalize(string.IsNullOrWhiteSpace(configured) ? Icelandic : configured);
    }

    public static bool IsIcelandic(string? culture) => Normalize(culture) == Icelandic;

    public static bool IsCurrentIcelandic() =>
        CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals("is", StringComparison.OrdinalIgnoreCase);

    /// <summary>Saves LocalSettings:UiCulture into appsettings.Local.json.</summary>
    public static void Save(string configBase, string culture)
    {
        ClientSetup.UpdateLocalSettings(configBase, local =>
        {
            ClientSetup.SetValue(local, "LocalSettings:UiCulture", Normalize(culture));
            return true;
        });
    }
}
