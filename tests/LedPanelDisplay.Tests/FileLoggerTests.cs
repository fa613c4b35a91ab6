/*
 * Checks that one FileLoggerProvider writes loggers of two categories into one file, drops entries
 * below its minimum level, and includes exception text.
 */
using LedPanelDisplay.Logging;
using Microsoft.Extensions.Logging;

namespace LedPanelDisplay.Tests;

public class FileLoggerTests
{
    [Fact]
    public void Loggers_of_two_categories_share_one_file_and_leave_out_entries_below_the_minimum()
    {
        using var dir = new TempFolder();
        var path = dir.File("logs", "client.log");

        using (var provider = new FileLoggerProvider(path, LogLevel.Warning))
        {
            var sync = provider.CreateLogger("Sync");
            var app = provider.CreateLogger("App");
            sync.LogInformation("hidden entry");
            sync.LogWarning("sync warning");
            app.LogError(new InvalidOperationException("boom"), "app error");
        }

        // The file is read only after the using block has disposed the provider.
        var lines = File.ReadAllText(path);
        Assert.DoesNotContain("hidden entry", lines);
        Assert.Contains("[WARNING] Sync: sync warning", lines);
        Assert.Contains("[ERROR] App: app error", lines);
        Assert.Contains("System.InvalidOperationException: boom", lines);
    }
}
