/*
 * Tests the fill placement strategies through OutputServices.Placement. It checks which strategy a
 * setting selects, that AdsFirst rotates through every ad before repeating and defers an ad too
 * large for the space, and that PanelFirst prefers large fitting ads and never reuses one within a
 * fill. Most tests make one pick per fresh interval through PickAlone with empty used sets, so
 * only the service's own rotation state carries over between picks.
 */
using LedPanelDisplay.Models;
using LedPanelDisplay.Services.FillPlacement;

namespace LedPanelDisplay.Tests;

public class FillPlacementTests
{
    /// <summary>
    /// Builds candidates keyed by ad id, giving each ad's panel count both to the Ad and to the
    /// candidate.
    /// </summary>
    private static Dictionary<string, FillCandidate> Candidates(params (string Id, int Panels)[] ads) =>
        ads.ToDictionary(a => a.Id, a => new FillCandidate(new Ad { Id = a.Id, Panels = a.Panels }, a.Panels));

    /// <summary>One pick in an interval of its own.</summary>
    private static string? PickAlone(IFillAdPlacementService placement, Dictionary<string, FillCandidate> candidates, int remainingPanels)
    {
        // A fresh, unseeded Random each time, so the tests assert only what holds for every random
        // order.
        placement.BeginInterval(new Random());
        placement.TryPickNext("g", candidates, remainingPanels, [], [], out var picked);
        return picked?.Ad.Id;
    }

    /// <summary>
    /// Matching ignores case ("adsfirst"), and both null and an unknown name such as "Biggest" give
    /// PanelFirst.
    /// </summary>
    [Theory]
    [InlineData("adsfirst", "AdsFirst")]
    [InlineData("PanelFirst", "PanelFirst")]
    [InlineData(null, "PanelFirst")]
    [InlineData("Biggest", "PanelFirst")]
    public void The_setting_chooses_the_strategy_and_an_unknown_one_falls_back_to_the_first(string? configured, string expected) =>
        Assert.Equal(expected, OutputServices.Placement(configured).ActiveStrategyId);

    [Fact]
    public void AdsFirst_shows_every_ad_once_before_repeating()
    {
        var placement = OutputServices.Placement("AdsFirst");
        var candidates = Candidates(("a", 1), ("b", 1), ("c", 1));

        // Six single-panel picks: each half of three must hold a, b and c exactly once, in any
        // order.
        var picks = Enumerable.Range(0, 6).Select(_ => PickAlone(placement, candidates, 1)).ToList();

        Assert.Equal(["a", "b", "c"], picks.Take(3).Order());
        Assert.Equal(["a", "b", "c"], picks.Skip(3).Order());
    }

    [Fact]
    public void AdsFirst_defers_an_ad_that_does_not_fit_until_it_does()
    {
        var placement = OutputServices.Placement("AdsFirst");
        var candidates = Candidates(("big", 3), ("s1", 1), ("s2", 1));

        // With one panel free, big (3 panels) cannot fit, so both picks are small ads.
        var small = new[] { PickAlone(placement, candidates, 1), PickAlone(placement, candidates, 1) };

        Assert.Equal(["s1", "s2"], small.Order());
        // Once three panels are free, the deferred big ad comes first.
        Assert.Equal("big", PickAlone(placement, candidates, 3));
    }

    [Fact]
    public void AdsFirst_defers_an_ad_only_once_however_often_the_bag_is_refilled()
    {
        var placement = OutputServices.Placement("AdsFirst");
        var candidates = Candidates(("big", 3), ("small", 1));
        // Twelve picks with one panel free pass big over again and again; it must still be held
        // back only once.
        for (var i = 0; i < 12; i++)
            PickAlone(placement, candidates, 1);

        // One deferred copy of "big" goes first; the rotation then reaches "small" again.
        var picks = Enumerable.Range(0, 4).Select(_ => PickAlone(placement, candidates, 3)).ToList();

        Assert.Equal("big", picks[0]);
        // Had big been deferred once per skip, all four picks would be big and small would never
        // appear.
        Assert.Contains("small", picks);
    }

    [Fact]
    public void PanelFirst_picks_among_the_largest_ads_that_fit()
    {
        var candidates = Candidates(("p5", 5), ("p4", 4), ("p3", 3), ("p1", 1));

        // A fresh service each time, so the rotation's preference for unseen ads plays no part.
        for (var i = 0; i < 30; i++)
            Assert.Contains(PickAlone(OutputServices.Placement("PanelFirst"), candidates, 4), new[] { "p4", "p3" });
    }

    [Fact]
    public void PanelFirst_never_repeats_an_ad_within_one_fill()
    {
        var placement = OutputServices.Placement("PanelFirst");
        var candidates = Candidates(("a", 2), ("b", 2), ("c", 1));
        placement.BeginInterval(new Random());
        HashSet<string> usedThisInterval = [], usedThisFill = [];
        var remaining = 6;

        // Picks until nothing fits, adding each pick to both used sets and taking its panels off
        // the six.
        while (placement.TryPickNext("g", candidates, remaining, usedThisInterval, usedThisFill, out var picked))
        {
            Assert.True(usedThisFill.Add(picked!.Ad.Id));
            usedThisInterval.Add(picked.Ad.Id);
            remaining -= picked.Panels;
        }

        // a and b take four panels and c takes one, leaving one panel that no unused ad fits.
        Assert.Equal(1, remaining);
    }
}
