using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Status.Client;

namespace LedPanelDisplay.Services;

/// <summary>
/// HTTP access to the content server at ApiSettings:BaseUrl. Every request carries the X-Api-Key
/// and X-Client-Version headers; the body of a 401 or 403 answer goes to
/// <see cref="ApiKeyRejected"/>, which the client wires to its pairing guard.
/// </summary>
public sealed class ApiHttpClient
{
    public const string ApiKeyHeaderName = "X-Api-Key";

    /// <summary>camelCase JSON, read case-insensitively, enums as names or numbers.</summary>
    public static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly HttpClient _httpClient;
    private readonly IConfiguration _configuration;
    private readonly ILogger<ApiHttpClient>? _logger;

    public ApiHttpClient(HttpClient httpClient, IConfiguration configuration, ILogger<ApiHttpClient>? logger)
    {
        _httpClient = httpClient;
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>Receives the body of every 401 or 403 answer.</summary>
    public Action<string?>? ApiKeyRejected { get; set; }

    public Task<HttpResponseMessage> GetAsync(string relativeUrl, HttpCompletionOption completion = HttpCompletionOption.ResponseContentRead) =>
        SendAsync(new HttpRequestMessage(HttpMethod.Get, relativeUrl), completion);

    public Task<HttpResponseMessage> PostJsonAsync<T>(string relativeUrl, T body) =>
        SendAsync(new HttpRequestMessage(HttpMethod.Post, relativeUrl)
        {
            Content = JsonContent.Create(body, options: JsonOptions)
        }, HttpCompletionOption.ResponseContentRead);

    private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completion)
    {
        // The base address is read per request, so a changed setting applies without a restart.
        var baseUrl = (_configuration["ApiSettings:BaseUrl"] ?? string.Empty).Trim().TrimEnd('/') + "/";
        request.RequestUri = new Uri(new Uri(baseUrl), request.RequestUri!.OriginalString);
        request.Headers.TryAddWithoutValidation(ApiKeyHeaderName, _configuration["ApiSettings:ApiKey"] ?? string.Empty);
        ClientHostIdentity.AddClientVersionHeader(request.Headers);

        using (request)
        {
            var response = await _httpClient.SendAsync(request, completion).ConfigureAwait(false);
            if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                _logger?.LogWarning("Content server refused {Url} with {Status}: {Body}",
                    request.RequestUri, (int)response.StatusCode, body);
                ApiKeyRejected?.Invoke(body);
            }

            return response;
        }
    }
}
