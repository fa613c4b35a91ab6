using System.Globalization;

namespace LedPanelDisplay.Configuration;

/// <summary>
/// Limits that make the client restart the output process. Each parser gives a positive value, or
/// null when the setting is blank, unparsable or not positive (no such limit).
/// </summary>
public static class OutputRestartConfig
{
    /// <summary>A time span such as "06:00" (six hours) or "1.00:00" (a day).</summary>
    public static TimeSpan? TryParseRestartInterval(string? value) =>
        TimeSpan.TryParse(value?.Trim(), CultureInfo.InvariantCulture, out var interval) && interval > TimeSpan.Zero
            ? interval
            : null;

    public static int? TryParseRestartMemoryMB(string? value) => TryParsePositive(value);

    public static int? TryParseRestartHandleCount(string? value) => TryParsePositive(value);

    private static int? TryParsePositive(string? value) =>
        int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) && number > 0
            ? number
            : null;
}
