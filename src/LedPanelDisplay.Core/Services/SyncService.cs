/*
 * Brings the local asset folder in line with the server for one run. It resolves the assets path,
 * asks for the scene, gathers the ad groups named by the scene's intervals and downloads each ad
 * file that is missing. Only after all downloads does it write each group's JSON, then the scene
 * JSON, and last active-scene.txt. Because the pointer file comes last, anything that follows it
 * finds the scene and group files already in place. Progress is reported before fetching and after
 * every ad. Any exception ends the run with Success false and the exception message, leaving files
 * already written on disk.
 */
using System.IO;
using System.Text.Json;
using LedPanelDisplay.Models;
using LedPanelDisplay.Resources;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace LedPanelDisplay.Services;

/// <summary>
/// Fetches the scene for LocalSettings:LocationId (the active scene when it is blank), downloads
/// the ads of the ad groups its intervals name into ads/&lt;adGroupId&gt;/, then writes
/// scenes/&lt;id&gt;/scene.json and active-scene.txt, the files the output plays from.
/// </summary>
public sealed class SyncService : ISyncService
{
    private readonly IApiService _api;
    private readonly IConfiguration _configuration;
    private readonly ILogger<SyncService> _logger;

    public SyncService(IApiService api, IConfiguration configuration, ILogger<SyncService> logger)
    {
        _api = api;
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>
    /// Raised synchronously from inside SyncAsync, on whatever thread is running it at that point
    /// after its awaits.
    /// </summary>
    public event EventHandler<SyncProgressEventArgs>? Progress;

    public async Task<SyncResult> SyncAsync()
    {
        var result = new SyncResult();
        try
        {
            var assetsPath = ResolveAssetsPath(_configuration);
            var locationId = _configuration["LocalSettings:LocationId"]?.Trim();
            Report(string.IsNullOrEmpty(locationId) ? Ui.SyncFetchingActive : Ui.SyncFetchingLocation(locationId), 0, 0);
            // An empty setting passes null, so the server picks the active scene rather than
            // filtering by an empty id.
            var scene = await _api.GetClientSceneAsync(string.IsNullOrEmpty(locationId) ? null : locationId);
            // No scene means nothing should play. Removing active-scene.txt leaves no pointer to
            // an old scene, and the run still counts as a success with a warning.
            if (scene == null)
            {
                var activeScenePath = Path.Combine(assetsPath, AssetConstants.ActiveSceneTxt);
                if (File.Exists(activeScenePath))
                    File.Delete(activeScenePath);
                Report(Ui.SyncNoActiveScene, 0, 0);
                result.Success = true;
                result.WarningMessage = Ui.SyncNoActiveSceneWarning;
                result.LastSyncTime = DateTime.UtcNow;
                return result;
            }

            var groups = new List<AdGroup>();
            // Ids are deduplicated case-insensitively, so intervals naming g1, G1 and g2 fetch two
            // groups. A group missing on the server is logged and skipped rather than failing the
            // sync.
            foreach (var adGroupId in AdGroupIds(scene))
            {
                var group = await _api.GetAdGroupAsync(adGroupId);
                if (group == null)
                    _logger.LogWarning("Ad group {AdGroupId} of scene {SceneId} is not on the server", adGroupId, scene.Id);
                else
                    groups.Add(group);
            }

            // total counts every ad of every found group, so processed reaches total whether an ad
            // was skipped, downloaded or had no file. For example, groups of 3 and 2 ads report
            // 0/5, then 1/5 through 5/5.
            var total = groups.Sum(g => g.Ads.Count);
            var processed = 0;
            Report(Ui.SyncAdsProgress(processed, total), processed, total);
            foreach (var group in groups)
            {
                var groupFolder = Path.Combine(assetsPath, AssetConstants.FolderAds, group.Id);
                Directory.CreateDirectory(groupFolder);
                foreach (var ad in group.Ads)
                {
                    var target = Path.Combine(groupFolder, ad.FileName);
                    // Presence alone decides: an existing file with that name counts as skipped,
                    // and its contents are never compared.
                    if (File.Exists(target))
                    {
                        result.AdsSkipped++;
                    }
                    else if (await DownloadAsync(group.Id, ad, target))
                    {
                        result.AdsDownloaded++;
                    }

                    processed++;
                    Report(Ui.SyncAdsProgress(processed, total), processed, total);
                }

                // The group JSON is rewritten on every run, even when every ad was skipped.
                WriteJsonAtomic(Path.Combine(groupFolder, AssetConstants.AdGroupJson), group);
            }

            WriteJsonAtomic(Path.Combine(assetsPath, AssetConstants.FolderScenes, scene.Id, AssetConstants.SceneJson), scene);
            // Written last, after the scene JSON it points to.
            WriteTextAtomic(Path.Combine(assetsPath, AssetConstants.ActiveSceneTxt), scene.Id);
            result.ScenesProcessed = 1;
            result.Success = true;
            result.LastSyncTime = DateTime.UtcNow;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Sync failed");
            result.Success = false;
            result.ErrorMessage = ex.Message;
        }

        return result;
    }

    /// <summary>
    /// LocalSettings:AssetsPath ("assets" when unset); a relative path is taken from the install
    /// folder, as the client's MainWindow resolves it for the output.
    /// </summary>
    private static string ResolveAssetsPath(IConfiguration configuration)
    {
        // Only an absent key falls back to "assets". A rooted path is kept as it is, while a
        // relative one such as "assets" becomes <install folder>\assets.
        var assetsSetting = configuration["LocalSettings:AssetsPath"] ?? "assets";
        return Path.IsPathRooted(assetsSetting)
            ? assetsSetting
            : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assetsSetting);
    }

    /// <summary>The ad groups a scene's intervals name, each once.</summary>
    internal static IEnumerable<string> AdGroupIds(SceneConfig scene) =>
        scene.Intervals.Select(i => i.AdGroupId)
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Distinct(StringComparer.OrdinalIgnoreCase);

    /// <summary>Writes through a temporary name and a rename, so no reader sees half a file.</summary>
    internal static void WriteTextAtomic(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // A unique suffix stops two writers of the same path from sharing a temporary file. With
        // overwrite, the move replaces the old file in one step.
        var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        File.WriteAllText(temporary, text);
        File.Move(temporary, path, overwrite: true);
    }

    /// <summary>
    /// Serialises with ApiHttpClient.JsonOptions, the same options GetJsonAsync reads with.
    /// </summary>
    internal static void WriteJsonAtomic<T>(string path, T value) =>
        WriteTextAtomic(path, JsonSerializer.Serialize(value, ApiHttpClient.JsonOptions));

    private async Task<bool> DownloadAsync(string adGroupId, Ad ad, string target)
    {
        // await using disposes the stream on every exit, including when the copy fails.
        await using var stream = await _api.GetAdFileAsync(adGroupId, ad.Id);
        if (stream == null)
        {
            _logger.LogWarning("Ad {AdId} of group {AdGroupId} has no file on the server", ad.Id, adGroupId);
            return false;
        }

        // The .download name means a partial copy never stands at the target name, which SyncAsync
        // would otherwise treat as present and skip on the next run.
        var temporary = target + ".download";
        // The inner await using closes the file before the move runs.
        await using (var file = File.Create(temporary))
            await stream.CopyToAsync(file);
        File.Move(temporary, target, overwrite: true);
        return true;
    }

    private void Report(string message, int current, int total) =>
        Progress?.Invoke(this, new SyncProgressEventArgs(message, current, total));
}
