/*
 * Tests the client's settings helpers against real files in a temporary folder, reading them back
 * the way the client layers them: appsettings.json first, then appsettings.Local.json, whose
 * values win. Migration, setup checks and saves are judged by what ends up in the local file. The
 * culture and restart parsers are judged by how they normalize or reject input.
 */
using LedPanelDisplay.Configuration;
using Microsoft.Extensions.Configuration;

namespace LedPanelDisplay.Tests;

public class ClientSettingsTests
{
    private static IConfiguration Load(string folder) => new ConfigurationBuilder()
        .SetBasePath(folder)
        .AddJsonFile("appsettings.json", optional: true)
        .AddJsonFile("appsettings.Local.json", optional: true)
        .Build();

    [Fact]
    public void Migration_copies_missing_machine_settings_and_keeps_local_ones()
    {
        using var dir = new TempFolder();
        File.WriteAllText(dir.File("appsettings.json"),
            """{ "ApiSettings": { "BaseUrl": "https://old.example", "ApiKey": "real-key" }, "LocalSettings": { "LocationId": "" } }""");
        File.WriteAllText(dir.File("appsettings.Local.json"), """{ "ApiSettings": { "BaseUrl": "https://mine.example" } }""");

        ClientSetup.MigrateMachineSettingsIfNeeded(dir.Path);

        // Emptying appsettings.json after migrating leaves only the local file in play. The
        // asserts below therefore see just what migration left there: the local BaseUrl kept, the
        // ApiKey copied in, and the empty LocationId not copied.
        File.WriteAllText(dir.File("appsettings.json"), "{}");
        var config = Load(dir.Path);
        Assert.Equal("https://mine.example", config["ApiSettings:BaseUrl"]);
        Assert.Equal("real-key", config["ApiSettings:ApiKey"]);
        Assert.Null(config["LocalSettings:LocationId"]);
    }

    [Fact]
    public void Placeholder_key_is_not_migrated_and_needs_setup_until_paired()
    {
        using var dir = new TempFolder();
        // The client-appsettings.json beside the test binaries supplies the shipped defaults. The
        // test expects that, after migration, its key still leaves setup needed.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "client-appsettings.json"), dir.File("appsettings.json"));
        ClientSetup.MigrateMachineSettingsIfNeeded(dir.Path);
        Assert.True(ClientSetup.NeedsSetup(Load(dir.Path)));

        // The first call writes the URL and returns true. The second call finds it already set and
        // returns false.
        Assert.True(ClientSetup.EnsureDefaultBaseUrl(dir.Path, Load(dir.Path)));
        Assert.False(ClientSetup.EnsureDefaultBaseUrl(dir.Path, Load(dir.Path)));

        // An empty location still ends setup once a URL and key are saved.
        ClientSetup.SaveSettings(dir.Path, "https://server.example", "real-key", "");
        Assert.False(ClientSetup.NeedsSetup(Load(dir.Path)));
    }

    [Fact]
    public void A_saved_setting_survives_a_later_save_of_another()
    {
        using var dir = new TempFolder();
        ClientSetup.SaveSettings(dir.Path, "https://server.example", "key-1", "loc-7");
        ClientUiCulture.Save(dir.Path, "en");

        var config = Load(dir.Path);
        Assert.Equal("key-1", config["ApiSettings:ApiKey"]);
        Assert.Equal("loc-7", config["LocalSettings:LocationId"]);
        Assert.Equal("en-US", ClientUiCulture.FromConfiguration(config));
    }

    /// <summary>
    /// Case, surrounding spaces and an underscore separator are all accepted for Icelandic. Here
    /// en-GB and null both fall back to en-US.
    /// </summary>
    [Theory]
    [InlineData("is", "is-IS")]
    [InlineData(" IS_is ", "is-IS")]
    [InlineData("en-GB", "en-US")]
    [InlineData(null, "en-US")]
    public void Culture_normalizes_to_icelandic_or_english(string? culture, string expected) =>
        Assert.Equal(expected, ClientUiCulture.Normalize(culture));

    /// <summary>
    /// Normalize(null) gives en-US, yet an empty configuration gives is-IS, so the Icelandic
    /// default is applied in FromConfiguration and not in Normalize.
    /// </summary>
    [Fact]
    public void Unset_culture_is_icelandic() =>
        Assert.Equal("is-IS", ClientUiCulture.FromConfiguration(new ConfigurationBuilder().Build()));

    /// <summary>
    /// Blank, zero, negative and non-numeric text all yield null, meaning no restart limit. The
    /// same count string feeds both the memory parser and the handle parser.
    /// </summary>
    [Theory]
    [InlineData(" ", " ")]
    [InlineData("0", "00:00")]
    [InlineData("-5", "-01:00")]
    [InlineData("lots", "soon")]
    public void Restart_settings_that_are_not_positive_give_no_limit(string? count, string? interval)
    {
        Assert.Null(OutputRestartConfig.TryParseRestartMemoryMB(count));
        Assert.Null(OutputRestartConfig.TryParseRestartHandleCount(count));
        Assert.Null(OutputRestartConfig.TryParseRestartInterval(interval));
    }

    [Fact]
    public void Restart_settings_parse_positive_values()
    {
        Assert.Equal(TimeSpan.FromHours(6), OutputRestartConfig.TryParseRestartInterval("06:00"));
        Assert.Equal(800, OutputRestartConfig.TryParseRestartMemoryMB("800"));
        Assert.Equal(10000, OutputRestartConfig.TryParseRestartHandleCount("10000"));
    }
}
