/*
 * Parses and formats the daily update time of day as text. It accepts "hh:mm", "h:mm" or
 * "hh:mm:ss" and falls back to 03:00 for blank or unparsable input. Normalize goes through
 * TryParse and then Format, so "3:05:40" becomes "03:05".
 */
using System;
using System.Globalization;

namespace Status.Client;

public static class ClientUpdateAt
{
    public const string Default = "03:00";

    public static string Normalize(string? value)
    {
        if (TryParse(value, out var time))
        {
            return Format(time);
        }

        return Default;
    }

    public static TimeSpan Parse(string? value)
    {
        if (TryParse(value, out var time))
        {
            return time;
        }

        return TimeSpan.FromHours(3);
    }

    public static bool TryParse(string? value, out TimeSpan time)
    {
        // Set before any check, so on failure the out value already holds the 03:00 default.
        time = TimeSpan.FromHours(3);

        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var text = value.Trim();
        // Formats are tried in order and the first match wins.
        foreach (var format in new[] { @"hh\:mm", @"h\:mm", @"hh\:mm\:ss" })
        {
            if (TimeSpan.TryParseExact(text, format, CultureInfo.InvariantCulture, out var parsed)
                && parsed >= TimeSpan.Zero
                && parsed < TimeSpan.FromDays(1))
            {
                time = parsed;
                return true;
            }
        }

        return false;
    }

    public static string Format(TimeSpan time)
        => time.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
}
