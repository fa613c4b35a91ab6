using LedPanelDisplay.Models;

namespace LedPanelDisplay.Services.FillPlacement;

/// <summary>Ad candidate for fill placement: ad metadata plus cached panel footprint.</summary>
public sealed class FillCandidate
{
    /// <summary>
    /// Panels is the footprint compared against remaining panels; strategies treat zero or less as
    /// never fitting or never picked.
    /// </summary>
    public FillCandidate(Ad ad, int panels)
    {
        Ad = ad;
        Panels = panels;
    }

    public Ad Ad { get; }
    public int Panels { get; }
}

/// <summary>
/// Picks the next ad to fill in a single schedule interval. Strategies encapsulate
/// per-ad-group state across intervals (e.g. round-robin bag order or
/// "unseen first" randomness) and decide whether an ad that doesn't fit
/// remaining panels should be deferred to a later pick (AdsFirst) or
/// immediately replaced by a smaller ad (PanelFirst).
/// </summary>
public interface IFillAdPlacementStrategy
{
    /// <summary>Stable id from appsettings.json (LocalSettings:FillPlacementStrategy).</summary>
    string Id { get; }

    /// <summary>Called once per scheduling interval before fill picks begin.</summary>
    void BeginInterval(Random rng);

    /// <summary>
    /// Return true when an ad that fits in <paramref name="remainingPanels"/> was picked.
    /// Strategies may keep internal state per ad group.
    /// </summary>
    bool TryPickNext(
        string adGroupId,
        IReadOnlyDictionary<string, FillCandidate> candidatesById,
        int remainingPanels,
        HashSet<string> usedThisInterval,
        HashSet<string> usedThisFill,
        out FillCandidate? picked);
}

/// <summary>Exposes the strategy selected in <c>appsettings.json</c> to orchestration code.</summary>
public interface IFillAdPlacementService
{
    /// <summary>Active strategy id after resolution (config + fallback).</summary>
    string ActiveStrategyId { get; }

    /// <summary>
    /// Must be called before picks of each interval; strategies keep the given Random for all picks
    /// until the next call.
    /// </summary>
    void BeginInterval(Random rng);

    /// <summary>
    /// Returns false with picked null when nothing fits; callers should then stop filling the
    /// interval.
    /// </summary>
    bool TryPickNext(
        string adGroupId,
        IReadOnlyDictionary<string, FillCandidate> candidatesById,
        int remainingPanels,
        HashSet<string> usedThisInterval,
        HashSet<string> usedThisFill,
        out FillCandidate? picked);
}
