/*
 * Starts ContentServerApp in-process on a loopback port picked by the OS. Tests get its address,
 * its data folder, and a client service provider pointed at it. Disposing stops the server and
 * deletes the folder.
 */
using ContentServer;
using LedPanelDisplay.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LedPanelDisplay.Tests;

/// <summary>
/// The content-server stand-in on a free loopback port, over a data folder this class writes:
/// one key, scene "s1" with two intervals of ad group "g1" (two ads), and two client zips.
/// </summary>
public sealed class StandInServer : IAsyncDisposable
{
    /// <summary>
    /// This is the only key written to apikeys.json, so any other key makes the server answer 401.
    /// </summary>
    public const string Key = "test-key";

    private readonly WebApplication _app;

    private StandInServer(WebApplication app, TempFolder data, string baseUrl)
    {
        _app = app;
        Data = data;
        BaseUrl = baseUrl;
    }

    public TempFolder Data { get; }
    public string BaseUrl { get; }

    public static async Task<StandInServer> StartAsync(bool activeScene = true)
    {
        var data = new TempFolder();
        Write(data.File("_admin", "apikeys.json"), $$"""[{ "key": "{{Key}}" }]""");
        Write(data.File("scenes", "s1", "scene.json"), """
            { "id": "s1", "panelWidth": 10, "panelHeight": 5, "intervalSeconds": 4,
              "outputs": [{ "panelCount": 3 }],
              "intervals": [{ "adGroupId": "g1" }, { "adGroupId": "g1", "sponsored": true }] }
            """);
        Write(data.File("ads", "g1", "adgroup.json"), """
            { "id": "g1", "ads": [{ "id": "a", "fileName": "a.png", "panels": 2 },
                                  { "id": "b", "fileName": "b.mp4", "mediaType": "Video", "panels": 1 }] }
            """);
        Write(data.File("ads", "g1", "a.png"), "image-a");
        Write(data.File("ads", "g1", "b.mp4"), "video-b");
        // The zips are empty because only their names are read. Version 1.10.0 is included so that
        // numeric and text ordering of versions give different answers.
        Write(data.File("clients", "1.9.0.zip"), "");
        Write(data.File("clients", "1.10.0.zip"), "");
        if (activeScene)
            Write(data.File("active-scene.txt"), "s1");

        // Port 0 lets the OS choose a free port. The DataPath, AutoUpdate and AutoUpdateAt
        // arguments land in the app's configuration, where the server reads them.
        var app = ContentServerApp.Build(
            ["--urls", "http://127.0.0.1:0", "--DataPath", data.Path, "--AutoUpdate", "true", "--AutoUpdateAt", "04:30"]);
        await app.StartAsync();
        // The chosen address is known only once the server has started, so it is read from the
        // server's address feature after StartAsync.
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return new StandInServer(app, data, address);
    }

    /// <summary>The client's services, registered as the client's App registers them.</summary>
    public ServiceProvider ClientServices(string assetsPath, string apiKey = Key, Action<string?>? rejected = null)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApiSettings:BaseUrl"] = BaseUrl,
            ["ApiSettings:ApiKey"] = apiKey,
            ["LocalSettings:AssetsPath"] = assetsPath
        }).Build();
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddLogging();
        // The rejection hook is set on the single ApiHttpClient registered here, so a test can
        // observe refused keys through the callback it passes in.
        services.AddSingleton(sp => new ApiHttpClient(
            new HttpClient(), sp.GetRequiredService<IConfiguration>(), sp.GetService<ILogger<ApiHttpClient>>())
        {
            ApiKeyRejected = rejected
        });
        services.AddScoped<IApiService, ApiService>();
        services.AddSingleton<ISyncService, SyncService>();
        return services.BuildServiceProvider();
    }

    private static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// The app is disposed before the folder it serves is deleted.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await _app.DisposeAsync();
        Data.Dispose();
    }
}
