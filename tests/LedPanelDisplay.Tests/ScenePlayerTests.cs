/*
 * Drives ScenePlayer over a hand-written assets folder and OfflineApi. It checks how each
 * interval's ads are laid onto two panel rows, how the scene and sponsored flags load from disk,
 * and how refused plays are saved and uploaded later. Each test writes its own folder through
 * WriteAssets and loads the player before it plans any interval.
 */
using LedPanelDisplay.Services;
using Microsoft.Extensions.Logging.Abstractions;

namespace LedPanelDisplay.Tests;

public class ScenePlayerTests
{
    /// <summary>
    /// Scene "s" in the assets folder: a near row of 6 panels scanning left to right, a far row of
    /// 5 scanning right to left, and intervals of ad group "g" (ads of 3, 2 and 1 panels; the ad
    /// "gone" has no file).
    /// </summary>
    private static TempFolder WriteAssets()
    {
        var assets = new TempFolder();
        Directory.CreateDirectory(assets.File("scenes", "s"));
        Directory.CreateDirectory(assets.File("ads", "g"));
        // The trailing newline means the test also shows that the scene id is read trimmed.
        File.WriteAllText(assets.File("active-scene.txt"), "s\n");
        File.WriteAllText(assets.File("scenes", "s", "scene.json"), """
            { "id": "s", "panelWidth": 8, "panelHeight": 4, "intervalSeconds": 5,
              "outputs": [{ "side": "Near", "panelCount": 6 },
                          { "side": "Far", "top": 4, "panelCount": 5, "scanOrder": "RightToLeft" }],
              "intervals": [{ "adGroupId": "g" }, { "adGroupId": "g", "sponsored": true }, { "adGroupId": "g" }] }
            """);
        File.WriteAllText(assets.File("ads", "g", "adgroup.json"), """
            { "id": "g", "ads": [{ "id": "a", "fileName": "a.png", "panels": 3 }, { "id": "b", "fileName": "b.png", "panels": 2 },
                                 { "id": "c", "fileName": "c.png", "panels": 1 }, { "id": "gone", "fileName": "gone.png", "panels": 1 }] }
            """);
        // Only a, b and c get files. The ad named gone is listed but has no file, so planning must
        // leave it out.
        foreach (var name in new[] { "a", "b", "c" })
            File.WriteAllText(assets.File("ads", "g", name + ".png"), name);
        return assets;
    }

    private static async Task<ScenePlayer> LoadAsync(TempFolder assets, OfflineApi api, string strategy = "PanelFirst")
    {
        var player = new ScenePlayer(api, OutputServices.Placement(strategy), assets.Path, NullLogger.Instance);
        Assert.True(await player.LoadAsync());
        return player;
    }

    [Theory]
    [InlineData("PanelFirst")]
    [InlineData("AdsFirst")]
    public async Task An_interval_fills_each_output_in_scan_order_with_no_ad_twice_in_one_output(string strategy)
    {
        using var assets = WriteAssets();
        var player = await LoadAsync(assets, new OfflineApi(), strategy);

        // Twenty rounds cycle through the three intervals, repeating each several times so that
        // varying choices are all checked.
        for (var round = 0; round < 20; round++)
        {
            var plan = player.PlanInterval(round % 3);
            var near = plan.Placements.Where(p => p.Output.Side == Models.CourtSide.Near).ToList();
            var far = plan.Placements.Where(p => p.Output.Side == Models.CourtSide.Far).ToList();

            // Left to right: runs follow each other from panel 0.
            Assert.Equal(near.Select(p => p.FirstPanel), near.Select(p => near.TakeWhile(q => q != p).Sum(q => q.PanelCount)));
            // For example, near-row runs of 3, 2 and 1 panels start at 0, 3 and 5 and together
            // cover all 6 panels.
            Assert.Equal(6, near.Sum(p => p.PanelCount));
            // Right to left: the first run ends at the right end, the next ends where it starts.
            Assert.Equal(far.Select(p => p.FirstPanel + p.PanelCount), far.Select(p => 5 - far.TakeWhile(q => q != p).Sum(q => q.PanelCount)));
            // On the far row, runs of 3 and 2 would start at panels 2 and 0. The first run ends at
            // panel 5, and the next ends where the first starts. No ad id may repeat within either
            // row.
            Assert.All(new[] { near, far }, row => Assert.Equal(row.Count, row.Select(p => p.Ad.Id).Distinct().Count()));
            Assert.DoesNotContain(plan.Placements, p => p.Ad.Id == "gone");
            Assert.All(plan.Placements, p => Assert.True(File.Exists(p.FilePath)));
        }
    }

    [Fact]
    public async Task Scene_and_ad_groups_come_from_the_assets_folder_and_sponsored_flags_follow_the_intervals()
    {
        using var assets = WriteAssets();
        var player = await LoadAsync(assets, new OfflineApi());

        Assert.Equal("s", player.Scene!.Id);
        // The list has one flag per interval, in order, and only the scene's second interval is
        // sponsored.
        Assert.Equal([false, true, false], player.SponsoredSlots);
        Assert.True(player.PlanInterval(1).Interval.Sponsored);
        Assert.NotEmpty(player.PlanInterval(1).Placements);
    }

    [Fact]
    public async Task No_scene_in_the_assets_folder_loads_nothing()
    {
        using var assets = new TempFolder();
        var player = new ScenePlayer(new OfflineApi(), OutputServices.Placement(), assets.Path, NullLogger.Instance);

        // An empty folder has no active-scene.txt, so loading fails and leaves no sponsored slots.
        Assert.False(await player.LoadAsync());
        Assert.Empty(player.SponsoredSlots);
    }

    [Fact]
    public async Task Plays_the_api_refuses_are_saved_and_the_uploader_sends_them_later()
    {
        using var assets = WriteAssets();
        var api = new OfflineApi();
        var player = await LoadAsync(assets, api);
        var plan = player.PlanInterval(0);
        var startedAt = new DateTime(2026, 12, 14, 12, 0, 0, DateTimeKind.Utc);

        // OfflineApi refuses at first, so recording writes the plays to one JSON file under
        // ad-plays.
        await player.RecordAdPlaysAsync(player.BuildAdPlays(plan, startedAt, 5));

        Assert.Single(Directory.GetFiles(assets.File("ad-plays"), "*.json"));
        api.AcceptPlays = true;
        // Once the API accepts, the uploader sends the saved plays in placement order and deletes
        // the file. Each play carries scene s, group g, the interval start and the 5-second
        // duration.
        await AdPlayUploader.UploadPendingAsync(assets.Path, api, NullLogger.Instance);
        Assert.Empty(Directory.GetFiles(assets.File("ad-plays")));
        Assert.Equal(plan.Placements.Select(p => p.Ad.Id), api.SentPlays.Select(p => p.AdId));
        Assert.All(api.SentPlays, p => Assert.Equal(("s", "g", startedAt, 5.0), (p.SceneId, p.AdGroupId, p.PlayedAtUtc, p.DurationSeconds)));
    }
}
