/*
 * Starts the updater as a separate process, for a host application through TryStart (which turns
 * LaunchData into switches) or for the updater itself when it runs inside the folder it will
 * overwrite. Both paths prefer a copy of the updater's files placed in a fresh temp folder, so the
 * files being replaced are not the ones running. TryStart then falls back to the exe in the source
 * folder, and last to a bare name. The relaunch path gives up instead of falling back.
 */
using System.Diagnostics;
using System.IO;

namespace WebApplicationUpdater;

public static class UpdateLauncher
{
    /// <summary>
    /// Matches every file in the folder whose name starts with WebApplicationUpdater, so the temp
    /// copy gets the companion files along with the exe.
    /// </summary>
    private const string UpdaterFileGlob = "WebApplicationUpdater*.*";

    public static bool TryStart(LaunchData launchData)
    {
        // Looks for the updater in the calling application's base directory.
        return TryStart(launchData, AppDomain.CurrentDomain.BaseDirectory);
    }

    public static bool TryStart(LaunchData launchData, string sourceDirectory)
    {
        ArgumentNullException.ThrowIfNull(launchData);

        // Missing required data gives false rather than an exception.
        if (string.IsNullOrWhiteSpace(launchData.Endpoint) ||
            string.IsNullOrWhiteSpace(launchData.ExtractTo) ||
            string.IsNullOrWhiteSpace(launchData.Application) ||
            string.IsNullOrWhiteSpace(sourceDirectory))
        {
            return false;
        }


        if (TryCopyUpdaterToTemp(sourceDirectory, out var updaterExePath, out var workingDir) is false)
        {
            if (!TryFindUpdaterExe(sourceDirectory, out updaterExePath))
            {
                // As a last resort the bare name is left to the operating system's executable
                // lookup.
                updaterExePath = "webapplicationupdater";
                workingDir     = sourceDirectory;
            }
            else
            {
                workingDir = sourceDirectory;
            }
        }

        var arguments = BuildArguments(launchData);

        try
        {
            // A start failure surfaces as Win32Exception and becomes false; a null process also
            // counts as failure.
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName        = updaterExePath,
                Arguments       = arguments,
                UseShellExecute = false,
                CreateNoWindow  = true,
                WorkingDirectory = workingDir
            });
            return process is not null;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return false;
        }
    }

    public static bool TryRelaunchIfRunningFromExtractTarget(string[] args)
    {
        // Only --extractto matters here; without it the updater runs in place as normal.
        var map = UpdateCommandLine.Parse(args ?? []);
        if (UpdateCommandLine.TryGet(map, "extractto", out var extractTo) is false)
        {
            return false;
        }

        if (IsRunningFromExtractTarget(extractTo) is false)
        {
            return false;
        }

        // If the copy can't be made, this returns false and the updater keeps running from the
        // target folder.
        if (TryCopyUpdaterToTemp(AppContext.BaseDirectory, out var updaterExePath,
                out _) is false)
        {
            return false;
        }

        // Passes the original arguments through, re-quoted, so the temp copy parses the same
        // switches; a true result makes App shut this instance down.
        using var process = Process.Start(new ProcessStartInfo
        {
            FileName        = updaterExePath,
            Arguments       = UpdateCommandLine.JoinArguments(args ?? []),
            UseShellExecute = false,
            CreateNoWindow  = true,
            WorkingDirectory = Environment.CurrentDirectory
        });
        return process is not null;
    }

    /// <summary>
    /// Each call creates a new run-&lt;guid&gt; folder under the temp path and copies every
    /// matching file into it, overwriting. The folder is not removed here. Returns false with empty
    /// outputs when the directory or the updater exe is missing.
    /// </summary>
    internal static bool TryCopyUpdaterToTemp(string sourceDirectory,
        out string updaterExePath,
        out string tempDirectory)
    {
        updaterExePath = string.Empty;
        tempDirectory  = string.Empty;

        if (string.IsNullOrWhiteSpace(sourceDirectory) ||
            !Directory.Exists(sourceDirectory))
        {
            return false;
        }

        if (!TryFindUpdaterExe(sourceDirectory, out var sourceExePath))
        {
            return false;
        }

        var sourceFiles = Directory.GetFiles(sourceDirectory, UpdaterFileGlob);

        if (sourceFiles.Length == 0)
        {
            return false;
        }

        tempDirectory = Path.Combine(Path.GetTempPath(),
            "WebApplicationUpdater",
            $"run-{Guid.NewGuid():N}");
        Directory.CreateDirectory(tempDirectory);

        foreach (var sourceFile in sourceFiles)
        {
            var destination = Path.Combine(tempDirectory, Path.GetFileName(sourceFile));
            File.Copy(sourceFile, destination, true);
        }

        // Reuses the exe name found in the source, so a .Tool.exe source yields a .Tool.exe copy.
        updaterExePath = Path.Combine(tempDirectory, Path.GetFileName(sourceExePath));
        return File.Exists(updaterExePath);
    }

    /// <summary>
    /// Trailing separators are trimmed so C:\App\ equals C:\App, and the prefix test adds a
    /// separator so C:\AppData is not taken as being inside C:\App. Case is ignored.
    /// </summary>
    private static bool IsRunningFromExtractTarget(string extractTo)
    {
        var baseDirectory = TrimDirectorySeparators(Path.GetFullPath(AppContext.BaseDirectory));
        var target        = TrimDirectorySeparators(Path.GetFullPath(extractTo));

        if (baseDirectory.Equals(target, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return baseDirectory.StartsWith(target + Path.DirectorySeparatorChar,
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// WebApplicationUpdater.exe wins when both names exist.
    /// </summary>
    private static bool TryFindUpdaterExe(string directory, out string exePath)
    {
        var appExe = Path.Combine(directory, "WebApplicationUpdater.exe");
        if (File.Exists(appExe))
        {
            exePath = appExe;
            return true;
        }

        var toolExe = Path.Combine(directory, "WebApplicationUpdater.Tool.exe");
        if (File.Exists(toolExe))
        {
            exePath = toolExe;
            return true;
        }

        exePath = string.Empty;
        return false;
    }

    /// <summary>
    /// The three required switches always come first, and optional ones are added only when
    /// non-blank, so an empty ApiKeyHeader lets the updater fall back to X-Api-Key. Values are
    /// quoted so spaces survive when the updater splits its command line.
    /// </summary>
    private static string BuildArguments(LaunchData launchData)
    {
        var args = new List<string>
        {
            "--endpoint", UpdateCommandLine.QuoteArgument(launchData.Endpoint),
            "--extractto", UpdateCommandLine.QuoteArgument(launchData.ExtractTo),
            "--application", UpdateCommandLine.QuoteArgument(launchData.Application),
        };

        if (string.IsNullOrWhiteSpace(launchData.AppName) is false)
        {
            args.Add("--appname");
            args.Add(UpdateCommandLine.QuoteArgument(launchData.AppName));
        }

        if (string.IsNullOrWhiteSpace(launchData.ApiKey) is false)
        {
            args.Add("--apikey");
            args.Add(UpdateCommandLine.QuoteArgument(launchData.ApiKey));
        }

        if (string.IsNullOrWhiteSpace(launchData.ApiKeyHeader) is false)
        {
            args.Add("--apikeyheader");
            args.Add(UpdateCommandLine.QuoteArgument(launchData.ApiKeyHeader));
        }

        return string.Join(" ", args);
    }

    private static string TrimDirectorySeparators(string path) =>
        path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
}
