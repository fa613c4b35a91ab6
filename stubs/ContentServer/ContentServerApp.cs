// STAND-IN for the content server, so that the client can be tried and tested without the real
// one. It serves the client API of shared/design.md from a data folder laid out with
// AssetConstants' names (setting DataPath) and listens where --urls says (127.0.0.1).
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using LedPanelDisplay.Models;

namespace ContentServer;

public static class ContentServerApp
{
    private const string ClientsFolder = "clients";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
        WriteIndented = true
    };

    /// <summary>Guards the read-change-write of the data files that requests update.</summary>
    private static readonly Lock DataLock = new();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));
        var app = builder.Build();
        var data = Path.GetFullPath(app.Configuration["DataPath"] ?? "sample-data", app.Environment.ContentRootPath);
        string DataFile(params string[] parts) => Path.Combine([data, .. parts]);
        AdGroup? FindAdGroup(string id) => Read<AdGroup>(DataFile(AssetConstants.FolderAds, id, AssetConstants.AdGroupJson));

        // Every call but pairing needs a key from _admin/apikeys.json.
        app.Use(async (context, next) =>
        {
            var path = context.Request.Path;
            if (path.StartsWithSegments("/api") && !path.StartsWithSegments("/api/client/pair"))
            {
                var key = context.Request.Headers["X-Api-Key"].ToString();
                var keys = Read<List<ApiKeyEntry>>(DataFile(AssetConstants.AdminFolder, AssetConstants.ApiKeysJson)) ?? [];
                if (string.IsNullOrWhiteSpace(key) || !keys.Any(k => k.Key == key))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    await context.Response.WriteAsync("Valid API key required");
                    return;
                }
            }

            await next();
        });

        // A pairing code is redeemed once, into a new key for the code's location.
        app.MapPost("/api/client/pair", (ClientPairingRedeemRequest request) =>
        {
            lock (DataLock)
            {
                var codesPath = DataFile(AssetConstants.AdminFolder, AssetConstants.PairingCodesJson);
                var codes = Read<List<PairingCode>>(codesPath) ?? [];
                var code = codes.FirstOrDefault(c => c.Code == request.Code?.Trim());
                if (code == null)
                    return Results.NotFound();
                codes.Remove(code);
                Write(codesPath, codes);

                var keysPath = DataFile(AssetConstants.AdminFolder, AssetConstants.ApiKeysJson);
                var keys = Read<List<ApiKeyEntry>>(keysPath) ?? [];
                var key = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
                keys.Add(new ApiKeyEntry(key, code.LocationId, request.MachineName));
                Write(keysPath, keys);
                return Results.Ok(new ClientPairingResult { ApiKey = key, LocationId = code.LocationId });
            }
        });

        // The location's scene from locations.json, else the active scene; 204 when there is none.
        app.MapGet("/api/client/scene", (string? locationId) =>
        {
            var sceneId = string.IsNullOrWhiteSpace(locationId)
                ? null
                : Read<SceneLocationsDocument>(DataFile(AssetConstants.LocationsJson))?.Locations
                    .FirstOrDefault(l => l.Id == locationId.Trim())?.SceneId;
            if (string.IsNullOrWhiteSpace(sceneId) && File.Exists(DataFile(AssetConstants.ActiveSceneTxt)))
                sceneId = File.ReadAllText(DataFile(AssetConstants.ActiveSceneTxt)).Trim();
            var scene = string.IsNullOrWhiteSpace(sceneId)
                ? null
                : Read<SceneConfig>(DataFile(AssetConstants.FolderScenes, sceneId, AssetConstants.SceneJson));
            return scene == null ? Results.NoContent() : Results.Ok(scene);
        });

        app.MapGet("/api/client/adgroups", () =>
            Directory.Exists(DataFile(AssetConstants.FolderAds))
                ? Directory.GetDirectories(DataFile(AssetConstants.FolderAds))
                    .Select(folder => FindAdGroup(Path.GetFileName(folder)))
                    .OfType<AdGroup>()
                    .ToList()
                : []);

        app.MapGet("/api/client/adgroups/{adGroupId}", (string adGroupId) =>
            FindAdGroup(adGroupId) is { } group ? Results.Ok(group) : Results.NotFound());

        app.MapGet("/api/client/adgroups/{adGroupId}/ads/{adId}/file", (string adGroupId, string adId) =>
        {
            var ad = FindAdGroup(adGroupId)?.Ads.FirstOrDefault(a => a.Id == adId);
            var path = ad == null ? null : DataFile(AssetConstants.FolderAds, adGroupId, ad.FileName);
            return path != null && File.Exists(path) ? Results.File(path) : Results.NotFound();
        });

        // The highest <version>.zip in the clients folder.
        app.MapGet("/api/client/clientversion/latest", () =>
        {
            var latest = Directory.Exists(DataFile(ClientsFolder))
                ? Directory.GetFiles(DataFile(ClientsFolder), "*.zip")
                    .Select(Path.GetFileNameWithoutExtension)
                    .Where(name => Version.TryParse(name, out _))
                    .MaxBy(name => Version.Parse(name!))
                : null;
            return latest == null ? Results.NoContent() : Results.Ok(new ClientPackageInfo { Version = latest });
        });

        app.MapGet("/api/web/clientversion/download", (string? v) =>
        {
            var path = DataFile(ClientsFolder, $"{v}.zip");
            return !string.IsNullOrWhiteSpace(v) && File.Exists(path) ? Results.File(path, "application/zip") : Results.NotFound();
        });

        // The auto-update answer comes from this server's own settings.
        app.MapPost("/api/client/heartbeat", (HeartbeatRequest beat) =>
        {
            app.Logger.LogInformation("Heartbeat from {Host} at location {Location}, client {Version}",
                beat.HostName, beat.LocationId, beat.ClientVersion);
            return Results.Ok(new
            {
                autoUpdate = app.Configuration.GetValue("AutoUpdate", false),
                autoUpdateAt = app.Configuration["AutoUpdateAt"]
            });
        });

        // Plays are added to the per-ad counts in ad-play-stats.json.
        app.MapPost("/api/client/adplays", (List<AdPlayEvent> plays) =>
        {
            lock (DataLock)
            {
                var statsPath = DataFile(AssetConstants.AdPlayStatsJson);
                var stats = Read<Dictionary<string, int>>(statsPath) ?? [];
                foreach (var play in plays)
                    stats[play.AdId] = stats.GetValueOrDefault(play.AdId) + 1;
                Write(statsPath, stats);
            }

            return Results.Ok();
        });

        return app;
    }

    private static T? Read<T>(string path) =>
        File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Json) : default;

    private static void Write<T>(string path, T value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(value, Json));
    }

    private sealed record PairingCode(string Code, string? LocationId);

    private sealed record ApiKeyEntry(string Key, string? LocationId, string? MachineName);

    private sealed record HeartbeatRequest(string? LocationId, string? HostName, string? ClientVersion);
}
