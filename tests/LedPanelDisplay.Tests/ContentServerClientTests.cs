/*
 * Runs the client's real sync and API services over HTTP against StandInServer, then checks what
 * lands in the client's assets folder and what the server records. Each test starts its own server
 * and temporary assets folder, so no state is shared between them. A provider built with the key
 * "revoked", which the server's key list lacks, plays a client whose key is refused.
 */
using System.Text.Json;
using LedPanelDisplay.Models;
using LedPanelDisplay.Resources;
using LedPanelDisplay.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace LedPanelDisplay.Tests;

public class ContentServerClientTests
{
    [Fact]
    public async Task Sync_downloads_the_scene_and_its_ads_and_a_second_sync_skips_them()
    {
        await using var server = await StandInServer.StartAsync();
        using var assets = new TempFolder();
        using var services = server.ClientServices(assets.Path);
        var sync = services.GetRequiredService<ISyncService>();
        var progress = new List<SyncProgressEventArgs>();
        sync.Progress += (_, e) => progress.Add(e);

        // The server holds one scene and one ad group of two ads. A fresh folder therefore yields
        // one scene processed, two downloads, and a progress report reaching 2 of 2.
        var first = await sync.SyncAsync();

        Assert.True(first.Success, first.ErrorMessage);
        Assert.Equal((1, 2, 0), (first.ScenesProcessed, first.AdsDownloaded, first.AdsSkipped));
        Assert.Equal("s1", File.ReadAllText(assets.File("active-scene.txt")));
        Assert.Equal("video-b", File.ReadAllText(assets.File("ads", "g1", "b.mp4")));
        var scene = JsonSerializer.Deserialize<SceneConfig>(File.ReadAllText(assets.File("scenes", "s1", "scene.json")), ApiHttpClient.JsonOptions)!;
        Assert.True(scene.Intervals[1].Sponsored);
        var group = JsonSerializer.Deserialize<AdGroup>(File.ReadAllText(assets.File("ads", "g1", "adgroup.json")), ApiHttpClient.JsonOptions)!;
        Assert.Equal(MediaType.Video, group.Ads[1].MediaType);
        Assert.Contains(progress, p => p.Total == 2 && p.Current == 2);

        // Both ad files now exist locally, so the second pass downloads nothing and skips both.
        var second = await sync.SyncAsync();
        Assert.Equal((0, 2), (second.AdsDownloaded, second.AdsSkipped));
    }

    [Fact]
    public async Task No_active_scene_clears_the_local_one_with_a_warning()
    {
        // The server has no active-scene.txt and the client has no LocationId setting, so the
        // scene request gets 204.
        await using var server = await StandInServer.StartAsync(activeScene: false);
        using var assets = new TempFolder();
        File.WriteAllText(assets.File("active-scene.txt"), "old");
        using var services = server.ClientServices(assets.Path);

        var result = await services.GetRequiredService<ISyncService>().SyncAsync();

        Assert.True(result.Success);
        // The warning may come from either the Icelandic or the neutral resources, depending on
        // the UI culture the test runs under.
        Assert.Contains(result.WarningMessage, new[] { Ui.IS.SyncNoActiveSceneWarning, Ui.Neutral.SyncNoActiveSceneWarning });
        Assert.False(File.Exists(assets.File("active-scene.txt")));
    }

    [Fact]
    public async Task An_unknown_key_reaches_the_rejection_hook_and_the_sync_fails()
    {
        await using var server = await StandInServer.StartAsync();
        using var assets = new TempFolder();
        var rejections = new List<string?>();
        using var services = server.ClientServices(assets.Path, apiKey: "revoked", rejected: rejections.Add);

        var result = await services.GetRequiredService<ISyncService>().SyncAsync();

        Assert.False(result.Success);
        Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
        // The server's 401 body text reaches the hook exactly once, and nothing is written under
        // scenes.
        Assert.Equal("Valid API key required", Assert.Single(rejections));
        Assert.False(Directory.Exists(assets.File("scenes")));
    }

    [Fact]
    public async Task Heartbeat_returns_the_servers_auto_update_settings_and_unreachable_when_refused()
    {
        await using var server = await StandInServer.StartAsync();
        using var assets = new TempFolder();
        using var services = server.ClientServices(assets.Path);
        using var refused = server.ClientServices(assets.Path, apiKey: "revoked");

        var beat = await services.GetRequiredService<IApiService>().SendHeartbeatAsync("court-1", "pc", "1.0.0");
        var refusedBeat = await refused.GetRequiredService<IApiService>().SendHeartbeatAsync("court-1", "pc", "1.0.0");

        // The server was started with AutoUpdate true and AutoUpdateAt 04:30, and the heartbeat
        // passes both back.
        Assert.Equal((true, true, "04:30"), (beat.Reachable, beat.AutoUpdate, beat.AutoUpdateAt));
        Assert.False(refusedBeat.Reachable);
    }

    [Fact]
    public async Task Pending_plays_stay_while_refused_and_are_removed_once_uploaded()
    {
        await using var server = await StandInServer.StartAsync();
        using var assets = new TempFolder();
        Directory.CreateDirectory(assets.File("ad-plays"));
        File.WriteAllText(assets.File("ad-plays", "1.json"), """[{ "adId": "a" }, { "adId": "b" }]""");
        File.WriteAllText(assets.File("ad-plays", "2.json"), """[{ "adId": "a" }]""");
        using var refused = server.ClientServices(assets.Path, apiKey: "revoked");
        using var services = server.ClientServices(assets.Path);

        // While the key is refused, both pending files stay. The accepted upload then sends all
        // three plays and deletes the files, so the server counts a twice and b once.
        await AdPlayUploader.UploadPendingAsync(assets.Path, refused.GetRequiredService<IApiService>(), NullLogger.Instance);
        Assert.Equal(2, Directory.GetFiles(assets.File("ad-plays")).Length);
        await AdPlayUploader.UploadPendingAsync(assets.Path, services.GetRequiredService<IApiService>(), NullLogger.Instance);

        Assert.Empty(Directory.GetFiles(assets.File("ad-plays")));
        var stats = JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(server.Data.File("ad-play-stats.json")))!;
        Assert.Equal(2, stats["a"]);
        Assert.Equal(1, stats["b"]);
    }

    [Fact]
    public async Task The_latest_client_version_is_the_highest_zip()
    {
        await using var server = await StandInServer.StartAsync();
        using var assets = new TempFolder();
        using var services = server.ClientServices(assets.Path);

        var latest = await services.GetRequiredService<IApiService>().GetLatestClientPackageAsync();

        // 1.10.0 wins because the server compares parsed versions. Plain text order would have
        // picked 1.9.0.
        Assert.Equal("1.10.0", latest?.Version);
    }
}
