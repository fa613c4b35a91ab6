/*
 * Supplies values that identify the client host: the trimmed machine name, an assembly version
 * string, and one MAC address picked from the active network interfaces. The version comes from
 * the entry assembly, or else from this assembly, or else is empty. AddClientVersionHeader
 * attaches that version to outgoing HTTP request headers at most once.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Reflection;

namespace Status.Client;

public static class ClientHostIdentity
{
    public const string ClientVersionHeaderName = "X-Client-Version";

    public static string GetMachineName() => Environment.MachineName.Trim();

    /// <summary>
    /// The entry assembly or its version can be null, so each step falls back in turn and ends at
    /// an empty string.
    /// </summary>
    public static string GetClientVersion() =>
        Assembly.GetEntryAssembly()?.GetName().Version?.ToString()
        ?? Assembly.GetExecutingAssembly().GetName().Version?.ToString()
        ?? string.Empty;

    public static void AddClientVersionHeader(HttpRequestHeaders headers)
    {
        var version = GetClientVersion();
        // An empty version leaves the headers untouched, so no blank header value is sent.
        if (headers == null || string.IsNullOrWhiteSpace(version))
        {
            return;
        }

        // A value already present is kept, so repeated calls never add a second value.
        if (!headers.Contains(ClientVersionHeaderName))
        {
            headers.TryAddWithoutValidation(ClientVersionHeaderName, version);
        }
    }

    public static string? GetPrimaryMacAddress()
    {
        try
        {
            // Candidates are up, non-loopback and non-tunnel interfaces, fastest first, with ties
            // ordered by Id so the choice is the same on every call.
            var interfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .OrderByDescending(n => n.Speed)
                .ThenBy(n => n.Id, StringComparer.OrdinalIgnoreCase)
                .ToArray();

            foreach (var nic in interfaces)
            {
                var bytes = nic.GetPhysicalAddress()?.GetAddressBytes();
                if (bytes == null || bytes.Length == 0)
                {
                    continue;
                }

                if (bytes.All(b => b == 0))
                {
                    continue;
                }

                // Uppercase hex joined by colons, e.g. bytes 00 1A 2B 3C 4D 5E give
                // "00:1A:2B:3C:4D:5E".
                return string.Join(':', bytes.Select(b => b.ToString("X2")));
            }
        }
        catch
        {
            // Any failure while enumerating interfaces gives null instead of an exception.
            return null;
        }

        return null;
    }
}
