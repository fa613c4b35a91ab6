namespace LedPanelDisplay.Services.FillPlacement;

/// <summary>
/// Round-robin bag: visit every eligible ad once before repeating, but if the
/// next pick in the queue does not fit remaining panels, move it to the deferred
/// queue and try the next one (prioritizes actual ads inside each interval).
/// </summary>
public sealed class AdsFirstFillAdPlacementStrategy : IFillAdPlacementStrategy
{
    /// <summary>
    /// Per-ad-group rotation state; Signature records the eligible id set the queues were built
    /// from.
    /// </summary>
    private sealed class State
    {
        public string Signature { get; set; } = string.Empty;
        public Queue<string> Bag { get; } = new();
        public Queue<string> Deferred { get; } = new();
    }

    private readonly Dictionary<string, State> _stateByAdGroup = new(StringComparer.OrdinalIgnoreCase);
    private Random _rng = new();

    public string Id => "AdsFirst";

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

        // Count plus sorted ids, e.g. "2:a,b"; any add, remove or rename of a candidate changes it
        // and forces a reset of both queues.
        var signature = $"{eligibleIds.Count}:{string.Join(",", eligibleIds)}";
        var state = GetOrCreateState(adGroupId);
        if (!string.Equals(state.Signature, signature, StringComparison.Ordinal))
        {
            state.Signature = signature;
            state.Bag.Clear();
            state.Deferred.Clear();
            RefillBag(state, eligibleIds);
        }

        // Both queues drained means the previous round is done; start a fresh shuffled round.
        if (state.Bag.Count == 0 && state.Deferred.Count == 0)
            RefillBag(state, eligibleIds);

        // Deferred ads get the first chance; then the bag is tried in order.
        if (TryPickFromDeferredOnce(state, candidatesById, remainingPanels, usedThisInterval, usedThisFill, out picked))
            return true;

        // Deferred may still hold ids that never fit, so the bag is refilled independently of it.
        if (state.Bag.Count == 0)
            RefillBag(state, eligibleIds);

        if (TryPickFromBagOnce(state, candidatesById, remainingPanels, usedThisInterval, usedThisFill, out picked))
            return true;

        // No pick means nothing unused fits; queue contents are kept for the next call.
        return false;
    }

    /// <summary>
    /// Try each deferred id once (front-to-back). Rotate (re-enqueue) anything still skipped.
    /// </summary>
    private static bool TryPickFromDeferredOnce(
        State state,
        IReadOnlyDictionary<string, FillCandidate> candidatesById,
        int remainingPanels,
        HashSet<string> usedThisInterval,
        HashSet<string> usedThisFill,
        out FillCandidate? picked)
    {
        picked = null;
        // Count is captured first so ids re-enqueued during the loop are not visited twice in one
        // call.
        var n = state.Deferred.Count;
        for (var i = 0; i < n; i++)
        {
            var id = state.Deferred.Dequeue();
            // Ids no longer among the candidates are dropped from the queue rather than
            // re-enqueued.
            if (!candidatesById.TryGetValue(id, out var c) || c is null)
                continue;
            if (usedThisInterval.Contains(id) || usedThisFill.Contains(id))
            {
                state.Deferred.Enqueue(id);
                continue;
            }
            if (c.Panels <= remainingPanels)
            {
                // The picked id is not re-enqueued, so it leaves the rotation until the next
                // refill.
                picked = c;
                return true;
            }

            state.Deferred.Enqueue(id);
        }

        return false;
    }

    /// <summary>
    /// Try each bag id once (front-to-back). Unused-this-interval ids that do not fit
    /// go to Deferred; ids used in this fill or interval rotate back to the bag.
    /// </summary>
    private static bool TryPickFromBagOnce(
        State state,
        IReadOnlyDictionary<string, FillCandidate> candidatesById,
        int remainingPanels,
        HashSet<string> usedThisInterval,
        HashSet<string> usedThisFill,
        out FillCandidate? picked)
    {
        picked = null;
        var n = state.Bag.Count;
        for (var i = 0; i < n; i++)
        {
            var id = state.Bag.Dequeue();
            if (!candidatesById.TryGetValue(id, out var c) || c is null)
                continue;
            if (usedThisInterval.Contains(id) || usedThisFill.Contains(id))
            {
                state.Bag.Enqueue(id);
                continue;
            }
            if (c.Panels <= remainingPanels)
            {
                picked = c;
                return true;
            }

            // A non-fitting id moves to Deferred, where it gets first chance on later picks once
            // more panels are free; an id a refill brought back while still deferred is queued
            // there only once.
            if (!state.Deferred.Contains(id))
                state.Deferred.Enqueue(id);
        }

        return false;
    }

    private State GetOrCreateState(string adGroupId)
    {
        if (!_stateByAdGroup.TryGetValue(adGroupId, out var state))
        {
            state = new State();
            _stateByAdGroup[adGroupId] = state;
        }

        return state;
    }

    /// <summary>
    /// Fisher-Yates shuffle using the interval's Random; each refill appends every eligible id
    /// exactly once.
    /// </summary>
    private void RefillBag(State state, List<string> eligibleIds)
    {
        if (eligibleIds == null || eligibleIds.Count == 0)
            return;

        var shuffled = eligibleIds.ToList();
        for (var i = shuffled.Count - 1; i > 0; i--)
        {
            // Next(i + 1) yields 0..i inclusive, so element i may stay in place, as an unbiased
            // shuffle requires.
            var j = _rng.Next(i + 1);
            (shuffled[i], shuffled[j]) = (shuffled[j], shuffled[i]);
        }

        foreach (var id in shuffled)
            state.Bag.Enqueue(id);
    }
}
