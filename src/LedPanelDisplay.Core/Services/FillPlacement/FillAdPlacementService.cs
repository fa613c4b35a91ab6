/*
 * Selects one fill placement strategy at construction and forwards every interval start and every
 * pick to it. The id comes from the LocalSettings:FillPlacementStrategy configuration key,
 * defaulting to PanelFirst when the key is absent. It is matched case-insensitively against the
 * registered strategies' Id. A blank or unknown id falls back to the first registered strategy,
 * and having none registered throws. Because the choice is fixed here, a changed setting takes
 * effect only in a newly constructed service.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace LedPanelDisplay.Services.FillPlacement;

/// <summary>
/// Dispatches fill-placement decisions to the strategy selected by
/// <c>LocalSettings:FillPlacementStrategy</c> in appsettings.json, falling back
/// to the first registered strategy for unknown ids.
/// </summary>
public sealed class FillAdPlacementService : IFillAdPlacementService
{
    private readonly ILogger<FillAdPlacementService> _logger;
    private readonly IReadOnlyList<IFillAdPlacementStrategy> _strategies;
    private readonly IFillAdPlacementStrategy _activeStrategy;

    public FillAdPlacementService(
        IConfiguration configuration,
        IEnumerable<IFillAdPlacementStrategy> strategies,
        ILogger<FillAdPlacementService> logger)
    {
        _logger = logger;
        _strategies = strategies?.ToList() ?? new List<IFillAdPlacementStrategy>();

        // A value of "adsfirst" matches a strategy whose Id is "AdsFirst", while an id no strategy
        // has resolves to null and drops to the fallback below.
        var configured = configuration?["LocalSettings:FillPlacementStrategy"] ?? "PanelFirst";
        _activeStrategy = ResolveStrategy(configured)
            ?? _strategies.FirstOrDefault()
            ?? throw new InvalidOperationException("No fill placement strategies are registered.");

        if (_logger.IsEnabled(LogLevel.Information))
        {
            _logger.LogInformation(
                "Fill placement strategy: {StrategyId}",
                _activeStrategy.Id);
        }
    }

    public string ActiveStrategyId => _activeStrategy.Id;

    /// <summary>
    /// The strategy keeps this generator for the random choices in its later picks.
    /// </summary>
    public void BeginInterval(Random rng) => _activeStrategy.BeginInterval(rng);

    public bool TryPickNext(
        string adGroupId,
        IReadOnlyDictionary<string, FillCandidate> candidatesById,
        int remainingPanels,
        HashSet<string> usedThisInterval,
        HashSet<string> usedThisFill,
        out FillCandidate? picked) =>
        _activeStrategy.TryPickNext(
            adGroupId,
            candidatesById,
            remainingPanels,
            usedThisInterval,
            usedThisFill,
            out picked);

    /// <summary>
    /// Returns null for a blank id or one that no strategy has, so the caller's fallback chain
    /// decides.
    /// </summary>
    private IFillAdPlacementStrategy? ResolveStrategy(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return null;
        return _strategies.FirstOrDefault(s =>
            string.Equals(s.Id, id, StringComparison.OrdinalIgnoreCase));
    }
}
