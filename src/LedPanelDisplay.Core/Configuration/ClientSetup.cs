using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;

namespace LedPanelDisplay.Configuration;

/// <summary>
/// First-run setup and the machine settings file. Machine settings (server, key, location,
/// language) live in appsettings.Local.json, which an update never replaces; appsettings.json
/// holds only the shipped defaults.
/// </summary>
public static class ClientSetup
{
    /// <summary>The API key the shipped appsettings.json holds until the PC is paired.</summary>
    private const string PlaceholderApiKey = "your-api-key";
    private const string DefaultBaseUrl = "https://display-server.example";
    private const string SettingsFileName = "appsettings.json";
    private const string LocalSettingsFileName = "appsettings.Local.json";

    private static readonly string[] MachineSettingKeys =
    [
        "ApiSettings:BaseUrl",
        "ApiSettings:ApiKey",
        "LocalSettings:LocationId",
        "LocalSettings:UiCulture"
    ];

    private static readonly JsonSerializerOptions IndentedJson = new() { WriteIndented = true };

    /// <summary>Blank or unset gives "Production".</summary>
    public static string GetEnvironmentName()
    {
        var name = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
        return string.IsNullOrWhiteSpace(name) ? "Production" : name.Trim();
    }

    /// <summary>
    /// Copies machine settings that appsettings.json holds with a real value, and that
    /// appsettings.Local.json lacks, into appsettings.Local.json, so an update that replaces
    /// appsettings.json does not lose them.
    /// </summary>
    public static void MigrateMachineSettingsIfNeeded(string configBase)
    {
        var shipped = ReadJsonObject(Path.Combine(configBase, SettingsFileName));
        if (shipped == null)
            return;

        UpdateLocalSettings(configBase, local =>
        {
            var changed = false;
            foreach (var key in MachineSettingKeys)
            {
                var value = GetValue(shipped, key);
                if (string.IsNullOrWhiteSpace(value) ||
                    (key == "ApiSettings:ApiKey" && IsMissingOrPlaceholderApiKey(value)) ||
                    !string.IsNullOrWhiteSpace(GetValue(local, key)))
                    continue;

                SetValue(local, key, value);
                changed = true;
            }

            return changed;
        });
    }

    /// <summary>
    /// Writes the default server address into appsettings.Local.json when no base URL is
    /// configured; true when it wrote.
    /// </summary>
    public static bool EnsureDefaultBaseUrl(string configBase, IConfiguration configuration)
    {
        if (!string.IsNullOrWhiteSpace(configuration["ApiSettings:BaseUrl"]))
            return false;

        UpdateLocalSettings(configBase, local =>
        {
            SetValue(local, "ApiSettings:BaseUrl", DefaultBaseUrl);
            return true;
        });
        return true;
    }

    public static bool NeedsSetup(IConfiguration configuration) =>
        IsMissingOrPlaceholderApiKey(configuration["ApiSettings:ApiKey"]);

    public static bool IsMissingOrPlaceholderApiKey(string? apiKey) =>
        string.IsNullOrWhiteSpace(apiKey) ||
        string.Equals(apiKey.Trim(), PlaceholderApiKey, StringComparison.OrdinalIgnoreCase);

    /// <summary>Saves into appsettings.Local.json, keeping whatever else that file holds.</summary>
    public static void SaveSettings(string configBase, string baseUrl, string apiKey, string locationId)
    {
        UpdateLocalSettings(configBase, local =>
        {
            SetValue(local, "ApiSettings:BaseUrl", baseUrl);
            SetValue(local, "ApiSettings:ApiKey", apiKey);
            SetValue(local, "LocalSettings:LocationId", locationId);
            return true;
        });
    }

    /// <summary>
    /// Loads appsettings.Local.json (or an empty document), lets <paramref name="update"/> change
    /// it, and writes it back when update returns true.
    /// </summary>
    internal static void UpdateLocalSettings(string configBase, Func<JsonObject, bool> update)
    {
        var path = Path.Combine(configBase, LocalSettingsFileName);
        var local = ReadJsonObject(path) ?? new JsonObject();
        if (update(local))
            File.WriteAllText(path, local.ToJsonString(IndentedJson));
    }

    internal static void SetValue(JsonObject root, string key, string value)
    {
        var parts = key.Split(':');
        var node = root;
        foreach (var part in parts[..^1])
        {
            if (node[part] is not JsonObject child)
            {
                child = new JsonObject();
                node[part] = child;
            }

            node = child;
        }

        node[parts[^1]] = value;
    }

    private static string? GetValue(JsonObject root, string key)
    {
        JsonNode? node = root;
        foreach (var part in key.Split(':'))
            node = (node as JsonObject)?[part];
        return node is JsonValue value ? value.ToString() : null;
    }

    private static JsonObject? ReadJsonObject(string path)
    {
        if (!File.Exists(path))
            return null;
        var text = File.ReadAllText(path);
        return string.IsNullOrWhiteSpace(text)
            ? null
            : JsonNode.Parse(text, documentOptions: new JsonDocumentOptions
            {
                CommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true
            }) as JsonObject;
    }
}
