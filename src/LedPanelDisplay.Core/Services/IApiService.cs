/*
 * Declares the calls the display client makes to its server: it fetches scenes, ad groups, ad
 * files and client packages, and reports heartbeats and ad plays.
 */
using System.IO;
using LedPanelDisplay.Models;

namespace LedPanelDisplay.Services;

public interface IApiService
{
    Task<SceneConfig?> GetClientSceneAsync(string? locationId = null);
    Task<Stream?> GetAdFileAsync(string adGroupId, string adId);
    Task<List<AdGroup>?> GetAllAdGroupsAsync();
    Task<AdGroup?> GetAdGroupAsync(string adGroupId);
    Task<ClientPackageInfo?> GetLatestClientPackageAsync();
    Task<LocationHeartbeatResult> SendHeartbeatAsync(string locationId, string hostName, string clientVersion);
    Task<bool> SendAdPlaysAsync(IReadOnlyList<AdPlayEvent> plays);
}
