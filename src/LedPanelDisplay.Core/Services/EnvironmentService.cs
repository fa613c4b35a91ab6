using Status.Client;

namespace LedPanelDisplay.Services;

/// <summary>Facts about the running client.</summary>
public static class EnvironmentService
{
    /// <summary>The running client's version; 0.0 when it cannot be read.</summary>
    public static Version ClientVersion { get; } =
        Version.TryParse(ClientHostIdentity.GetClientVersion(), out var version) ? version : new Version(0, 0);
}
