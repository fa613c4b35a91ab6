/*
 * Runs the web application updater against an in-memory HTTP handler that serves a generated zip.
 * The tests check that the download carries the API key, that extraction keeps an existing
 * appsettings.Local.json, and that the packaged script gets launched. They also check that an http
 * endpoint is refused before any request is sent. Updater arguments are joined, split again by a
 * real child process, and must come back unchanged and parse into the expected map.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Text;
using WebApplicationUpdater;
using WebApplicationUpdater.Service;

namespace LedPanelDisplay.Tests;

public class UpdaterTests
{
    /// <summary>Answers every request with the zip, and keeps the requests.</summary>
    private sealed class ZipHandler(byte[] zip) : HttpMessageHandler
    {
        /// <summary>
        /// Records each request so tests can count calls and read headers; an empty list shows
        /// nothing was sent.
        /// </summary>
        public List<HttpRequestMessage> Requests { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request);
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(zip) });
        }
    }

    /// <summary>A client zip whose "application" is a script that writes started.txt where it runs.</summary>
    private static byte[] ClientZip()
    {
        using var buffer = new MemoryStream();
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
        {
            var app = zip.CreateEntry("app.sh");
            // Unix mode 100755 (regular file, rwxr-xr-x) goes in the upper 16 bits of the external
            // attributes so the extracted script can be executed.
            app.ExternalAttributes = Convert.ToInt32("100755", 8) << 16;
            using (var writer = new StreamWriter(app.Open()))
                writer.Write("#!/bin/sh\necho started > started.txt\n");
            using (var writer = new StreamWriter(zip.CreateEntry("appsettings.Local.json").Open()))
                writer.Write("{ \"from\": \"update\" }");
            using (var writer = new StreamWriter(zip.CreateEntry("data/readme.txt").Open()))
                writer.Write("new");
        }

        // The archive is disposed before the buffer is read, so its central directory has been
        // written.
        return buffer.ToArray();
    }

    [Fact]
    public async Task An_update_is_fetched_with_the_key_extracted_and_started_keeping_local_settings()
    {
        using var target = new TempFolder();
        // A machine-local settings file that exists before the update must survive extraction
        // unchanged.
        File.WriteAllText(target.File("appsettings.Local.json"), "{ \"from\": \"machine\" }");
        var handler = new ZipHandler(ClientZip());
        var updater = new WebApplicationUpdateService(new HttpClient(handler));

        await updater.RunAsync(new UpdateOptions
        {
            Endpoint = new Uri("https://server.test/api/web/clientversion/download?v=2.0.0"),
            ExtractTo = target.Path,
            Application = "app.sh",
            ApiKey = "key-1"
        });

        Assert.Equal("key-1", Assert.Single(Assert.Single(handler.Requests).Headers.GetValues(Constants.XApiKeyHeader)));
        Assert.Equal("new", File.ReadAllText(target.File("data", "readme.txt")));
        Assert.Equal("{ \"from\": \"machine\" }", File.ReadAllText(target.File("appsettings.Local.json")));
        var started = Stopwatch.StartNew();
        // The script runs in a separate process, so the test polls for up to ten seconds for its
        // output file.
        while (!File.Exists(target.File("started.txt")) && started.Elapsed < TimeSpan.FromSeconds(10))
            await Task.Delay(50);
        Assert.True(File.Exists(target.File("started.txt")));
    }

    [Fact]
    public async Task An_http_endpoint_is_refused()
    {
        using var target = new TempFolder();
        var handler = new ZipHandler(ClientZip());

        await Assert.ThrowsAsync<ArgumentException>(() => new WebApplicationUpdateService(new HttpClient(handler)).RunAsync(new UpdateOptions
        {
            Endpoint = new Uri("http://server.test/download"),
            ExtractTo = target.Path,
            Application = "app.sh"
        }));
        // No request was made, so the scheme check happens before downloading.
        Assert.Empty(handler.Requests);
    }

    [Fact]
    public void Arguments_survive_quoting_and_a_process_command_line_and_help_is_seen()
    {
        // Covers a URL with a query, a path with spaces and a trailing backslash, embedded quotes,
        // and an empty value.
        string[] args = ["--endpoint", "https://server.test/d?v=1", "--extractto", @"C:\Program Files\Led Panel\", "--appname", "say \"hi\"", "--apikey", ""];

        // The platform splits the joined line into the child's argv, as it does for the relaunched updater.
        var printf = new ProcessStartInfo("printf", UpdateCommandLine.JoinArguments(["%s\\0", .. args])) { RedirectStandardOutput = true };
        using var process = Process.Start(printf)!;
        // printf writes each argument followed by a NUL, so splitting on NUL leaves one empty
        // trailing piece, which the range drops.
        var argv = process.StandardOutput.ReadToEnd().Split('\0')[..^1];
        process.WaitForExit();

        Assert.Equal(args, argv);
        var map = UpdateCommandLine.Parse(argv);
        Assert.Equal(@"C:\Program Files\Led Panel\", map["extractto"]);
        Assert.Equal("say \"hi\"", map["appname"]);
        // An empty value is not reported as present.
        Assert.False(UpdateCommandLine.TryGet(map, "apikey", out _));
        Assert.False(map.ContainsKey("help"));
        // Both -? and --? set help to true.
        Assert.Equal("true", UpdateCommandLine.Parse(["--endpoint", "x", "-?", "--?"])["help"]);
    }
}
