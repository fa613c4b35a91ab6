/*
 * Holds fixed folder and file name strings as compile-time constants, so each reference shares one
 * spelling. They fall into admin JSON files, named folders, an ad play stats file, and per-item
 * file names such as scene, output and ad group files.
 */
namespace LedPanelDisplay.Models;

public static class AssetConstants
{
    /// <summary>
    /// Being const, each value is copied into every compiled caller, so changing one means
    /// rebuilding those callers.
    /// </summary>
    public const string AdminFolder = "_admin";
    public const string TenantsJson = "tenants.json";
    public const string ApiKeysJson = "apikeys.json";
    public const string WhitelistJson = "whitelist.json";
    public const string WhitelistQueueJson = "whitelist-queue.json";
    public const string PairingCodesJson = "pairing-codes.json";

    public const string FolderScenes = "scenes";
    public const string FolderOutputs = "outputs";
    public const string FolderAds = "ads";
    public const string FolderBackups = "backups";
    public const string FolderIntervals = "intervals";
    public const string FolderAdPlays = "ad-plays";

    public const string AdPlayStatsJson = "ad-play-stats.json";

    public const string ActiveSceneTxt = "active-scene.txt";
    public const string LocationsJson = "locations.json";
    public const string SceneJson = "scene.json";
    public const string OutputJson = "output.json";
    public const string AdGroupJson = "adgroup.json";
}
