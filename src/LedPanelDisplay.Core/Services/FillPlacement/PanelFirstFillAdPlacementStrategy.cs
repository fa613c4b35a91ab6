/*
 * Chooses the next fill ad for an ad group by size. Among the ads that fit the remaining panels,
 * it picks at random from the largest sizes and favours ads not yet picked in the group's current
 * rotation. For each group it keeps an unseen set, which is reset whenever the group's set of
 * candidate ids changes and refilled once it empties. BeginInterval supplies the random generator
 * used for the choice.
 */
namespace LedPanelDisplay.Services.FillPlacement;

/// <summary>
/// Picks randomly among the largest ads that fit the remaining panels,
/// preferring ads not yet shown in the current rotation.
/// </summary>
public sealed class PanelFirstFillAdPlacementStrategy : IFillAdPlacementStrategy
{
    /// <summary>
    /// For each ad group, the ids not yet picked in the current rotation, with keys compared
    /// case-insensitively.
    /// </summary>
    private readonly Dictionary<string, HashSet<string>> _unseenByAdGroup =
        new(StringComparer.OrdinalIgnoreCase);

    private readonly Dictionary<string, string> _unseenSignatureByAdGroup =
        new(StringComparer.OrdinalIgnoreCase);

    private Random _rng = new();

    public string Id => "PanelFirst";

    public void BeginInterval(Random rng)
    {
        _rng = rng ?? new Random();
    }

    public bool TryPickNext(
        string adGroupId,
        IReadOnlyDictionary<string, FillCandidate> candidatesById,
        int remainingPanels,
        HashSet<string> usedThisInterval,
        HashSet<string> usedThisFill,
        out FillCandidate? picked)
    {
        picked = null;
        if (remainingPanels <= 0 || string.IsNullOrWhiteSpace(adGroupId))
            return false;
        if (candidatesById == null || candidatesById.Count == 0)
            return false;

        var eligibleIds = candidatesById.Keys
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (eligibleIds.Count == 0)
            return false;

        // The signature is the count plus the sorted ids, so adding, removing or renaming a
        // candidate restarts the rotation, while the same set in a different dictionary order does
        // not.
        var signature = $"{eligibleIds.Count}:{string.Join(",", eligibleIds)}";
        if (!_unseenSignatureByAdGroup.TryGetValue(adGroupId, out var previousSignature) ||
            !string.Equals(previousSignature, signature, StringComparison.Ordinal))
        {
            _unseenByAdGroup[adGroupId] = new HashSet<string>(eligibleIds, StringComparer.OrdinalIgnoreCase);
            _unseenSignatureByAdGroup[adGroupId] = signature;
        }

        // An empty set starts a new rotation without the ads already used this interval, so they
        // are not favoured again straight away.
        if (!_unseenByAdGroup.TryGetValue(adGroupId, out var unseen) || unseen.Count == 0)
        {
            unseen = new HashSet<string>(eligibleIds, StringComparer.OrdinalIgnoreCase);
            foreach (var used in usedThisInterval)
                unseen.Remove(used);
            _unseenByAdGroup[adGroupId] = unseen;
        }

        // Only candidates that were NOT already used this interval or earlier in this fill pass.
        // Fallback only retries ads already used this interval, never same-fill duplicates.
        var fitCandidates = candidatesById.Values
            .Where(x => x != null && x.Panels > 0 && x.Panels <= remainingPanels
                && !usedThisInterval.Contains(x.Ad.Id)
                && !usedThisFill.Contains(x.Ad.Id))
            .ToList();
        if (fitCandidates.Count == 0)
        {
            // This fallback lets an ad already used this interval repeat, but never one already
            // placed in this fill.
            fitCandidates = candidatesById.Values
                .Where(x => x != null && x.Panels > 0 && x.Panels <= remainingPanels
                    && !usedThisFill.Contains(x.Ad.Id))
                .ToList();
        }

        if (fitCandidates.Count == 0)
            return false;

        var unseenFit = fitCandidates.Where(x => unseen.Contains(x.Ad.Id)).ToList();
        var picksPool = unseenFit.Count > 0 ? unseenFit : fitCandidates;
        var maxPanels = picksPool.Max(x => x.Panels);
        // For sizes 4, 2 and 1, maxPanels is 4 and minPanels 3, so the tier holds only the 4; the
        // loop then lowers minPanels to 2, the tier becomes the 4 and the 2, and the loop stops
        // with two choices.
        var minPanels = Math.Max(1, maxPanels - 1); // Largest and next-smaller panel counts.
        var topTier = picksPool.Where(x => x.Panels >= minPanels).ToList();
        while (topTier.Count < 2 && minPanels > 1 && picksPool.Count > 1)
        {
            minPanels--;
            topTier = picksPool.Where(x => x.Panels >= minPanels).ToList();
        }

        picked = topTier[_rng.Next(topTier.Count)];

        if (!string.IsNullOrWhiteSpace(picked.Ad.Id))
        {
            unseen.Remove(picked.Ad.Id);
            if (unseen.Count == 0)
            {
                // When the rotation runs out, it restarts from every eligible id except those used
                // this interval.
                unseen.UnionWith(eligibleIds);
                foreach (var used in usedThisInterval)
                    unseen.Remove(used);
            }
        }

        return true;
    }
}
