using System.IO;
using System.Text.Json;
using LedPanelDisplay.Models;
using Microsoft.Extensions.Logging;

namespace LedPanelDisplay.Services;

/// <summary>
/// Sends the ad plays the output saved under ad-plays/ because it could not send them itself, and
/// deletes each file the server accepted. A failure is logged and the files stay for the next
/// heartbeat.
/// </summary>
public static class AdPlayUploader
{
    public static async Task UploadPendingAsync(string assetsPath, IApiService api, ILogger logger)
    {
        var folder = Path.Combine(assetsPath, AssetConstants.FolderAdPlays);
        if (!Directory.Exists(folder))
            return;

        foreach (var file in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
        {
            try
            {
                var plays = JsonSerializer.Deserialize<List<AdPlayEvent>>(
                    await File.ReadAllTextAsync(file), ApiHttpClient.JsonOptions) ?? [];
                if (plays.Count > 0 && !await api.SendAdPlaysAsync(plays))
                {
                    logger.LogWarning("Server did not accept pending ad plays; {File} is kept for the next heartbeat", file);
                    return;
                }

                File.Delete(file);
            }
            catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
            {
                logger.LogWarning(ex, "Could not upload pending ad plays from {File}", file);
            }
        }
    }
}
