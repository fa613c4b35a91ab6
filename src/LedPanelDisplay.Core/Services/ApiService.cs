/*
 * Wraps the content server's client endpoints. Scene, ad group and package reads all go through
 * GetJsonAsync, which turns 404 and 204 into null and throws on any other non-success status. Ad
 * files come back as an open stream, read from the headers onward. The heartbeat and ad-play posts
 * never throw: they log the problem and report failure as a return value, so a caller on a timer
 * keeps running while the server is down.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using LedPanelDisplay.Models;
using Microsoft.Extensions.Logging;

namespace LedPanelDisplay.Services;

/// <summary>
/// The content server's client API over <see cref="ApiHttpClient"/>. 404 and 204 give null;
/// any other failure throws, so a caller can tell "not there" from "could not ask".
/// </summary>
public sealed class ApiService : IApiService
{
    private readonly ApiHttpClient _client;
    private readonly ILogger<ApiService> _logger;

    public ApiService(ApiHttpClient client, ILogger<ApiService> logger)
    {
        _client = client;
        _logger = logger;
    }

    /// <summary>
    /// A blank or whitespace location asks for the active scene. Otherwise the trimmed id is
    /// escaped into the query, so " shop 1 " becomes locationId=shop%201.
    /// </summary>
    public Task<SceneConfig?> GetClientSceneAsync(string? locationId = null) =>
        GetJsonAsync<SceneConfig>(string.IsNullOrWhiteSpace(locationId)
            ? "api/client/scene"
            : $"api/client/scene?locationId={Uri.EscapeDataString(locationId.Trim())}");

    /// <summary>
    /// On success the response is left undisposed, because the returned stream reads from its
    /// content; the caller owns that stream.
    /// </summary>
    public async Task<Stream?> GetAdFileAsync(string adGroupId, string adId)
    {
        // ResponseHeadersRead returns as soon as the headers arrive, so a large file is not
        // buffered in memory before the caller copies it.
        var response = await _client.GetAsync(
            $"api/client/adgroups/{Uri.EscapeDataString(adGroupId)}/ads/{Uri.EscapeDataString(adId)}/file",
            HttpCompletionOption.ResponseHeadersRead);
        // Only this path disposes the response here, because no stream will be handed out.
        if (IsNotThere(response))
        {
            response.Dispose();
            return null;
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStreamAsync();
    }

    public Task<List<AdGroup>?> GetAllAdGroupsAsync() => GetJsonAsync<List<AdGroup>>("api/client/adgroups");

    public Task<AdGroup?> GetAdGroupAsync(string adGroupId) =>
        GetJsonAsync<AdGroup>($"api/client/adgroups/{Uri.EscapeDataString(adGroupId)}");

    public Task<ClientPackageInfo?> GetLatestClientPackageAsync() =>
        GetJsonAsync<ClientPackageInfo>("api/client/clientversion/latest");

    /// <summary>Reachable is false when the server cannot be reached or refuses the beat.</summary>
    public async Task<LocationHeartbeatResult> SendHeartbeatAsync(string locationId, string hostName, string clientVersion)
    {
        try
        {
            // Any exception, from a refused connection to unreadable JSON, lands in the catch
            // below and reads as unreachable.
            using var response = await _client.PostJsonAsync("api/client/heartbeat",
                new { locationId, hostName, clientVersion });
            if (!response.IsSuccessStatusCode)
                return new LocationHeartbeatResult { Reachable = false };

            var answer = await response.Content.ReadFromJsonAsync<LocationHeartbeatResult>(ApiHttpClient.JsonOptions);
            // A success status counts as reachable even when the body deserialises to null; both
            // auto-update fields then stay null.
            return new LocationHeartbeatResult
            {
                Reachable = true,
                AutoUpdate = answer?.AutoUpdate,
                AutoUpdateAt = answer?.AutoUpdateAt
            };
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Heartbeat could not reach the content server");
            return new LocationHeartbeatResult { Reachable = false };
        }
    }

    public async Task<bool> SendAdPlaysAsync(IReadOnlyList<AdPlayEvent> plays)
    {
        try
        {
            // A non-success status and an exception both return false, so the caller cannot tell
            // them apart.
            using var response = await _client.PostJsonAsync("api/client/adplays", plays);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Ad plays could not be sent");
            return false;
        }
    }

    private async Task<T?> GetJsonAsync<T>(string relativeUrl) where T : class
    {
        // The response is disposed when the method returns, after the body has been read into T.
        using var response = await _client.GetAsync(relativeUrl);
        if (IsNotThere(response))
            return null;

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>(ApiHttpClient.JsonOptions);
    }

    /// <summary>
    /// 204 counts as absent along with 404, so an endpoint with nothing to send yields null rather
    /// than a failed deserialisation.
    /// </summary>
    private static bool IsNotThere(HttpResponseMessage response) =>
        response.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.NoContent;
}
