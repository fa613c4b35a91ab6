/*
 * Builds the output-side services the ScenePlayer tests need. One is a fill-placement service set
 * up with a strategy name held in in-memory configuration. The other is an API with no server
 * behind it, whose only adjustable behaviour is whether it accepts ad plays.
 */
using LedPanelDisplay.Models;
using LedPanelDisplay.Services;
using LedPanelDisplay.Services.FillPlacement;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace LedPanelDisplay.Tests;

/// <summary>The output's services, registered as LedPanelOutput's App registers them.</summary>
public static class OutputServices
{
    public static IFillAdPlacementService Placement(string? strategy = "PanelFirst")
    {
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["LocalSettings:FillPlacementStrategy"] = strategy })
            .Build());
        services.AddLogging();
        // Both strategies are registered under one interface. Only the strategy setting above
        // differs between calls of this method.
        services.AddSingleton<IFillAdPlacementStrategy, PanelFirstFillAdPlacementStrategy>();
        services.AddSingleton<IFillAdPlacementStrategy, AdsFirstFillAdPlacementStrategy>();
        services.AddSingleton<IFillAdPlacementService, FillAdPlacementService>();
        return services.BuildServiceProvider().GetRequiredService<IFillAdPlacementService>();
    }
}

/// <summary>An API that gives nothing, as the output's own API does; it takes plays when told to.</summary>
public sealed class OfflineApi : IApiService
{
    public bool AcceptPlays { get; set; }
    public List<AdPlayEvent> SentPlays { get; } = [];

    /// <summary>
    /// Every fetch answers null, so callers see no content and must rely on what is already on
    /// disk.
    /// </summary>
    public Task<SceneConfig?> GetClientSceneAsync(string? locationId = null) => Task.FromResult<SceneConfig?>(null);
    public Task<Stream?> GetAdFileAsync(string adGroupId, string adId) => Task.FromResult<Stream?>(null);
    public Task<List<AdGroup>?> GetAllAdGroupsAsync() => Task.FromResult<List<AdGroup>?>(null);
    public Task<AdGroup?> GetAdGroupAsync(string adGroupId) => Task.FromResult<AdGroup?>(null);
    public Task<ClientPackageInfo?> GetLatestClientPackageAsync() => Task.FromResult<ClientPackageInfo?>(null);

    public Task<LocationHeartbeatResult> SendHeartbeatAsync(string locationId, string hostName, string clientVersion) =>
        Task.FromResult(new LocationHeartbeatResult());

    /// <summary>
    /// Plays are kept in SentPlays only while AcceptPlays is true, and the returned flag tells the
    /// caller whether they were taken. With false, ScenePlayerTests expects the plays to be saved
    /// to disk instead.
    /// </summary>
    public Task<bool> SendAdPlaysAsync(IReadOnlyList<AdPlayEvent> plays)
    {
        if (AcceptPlays)
            SentPlays.AddRange(plays);
        return Task.FromResult(AcceptPlays);
    }
}
