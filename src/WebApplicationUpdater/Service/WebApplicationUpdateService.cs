/*
 * Downloads an update zip over https, unpacks it into a temporary folder, copies the contents over
 * the target folder and starts the named application. RunAsync runs these steps strictly in order
 * and reports each step change through the optional IProgress, plus byte counts during the
 * download. Locked target files are retried, and if that fails they are moved aside so the new
 * copy can take their name. The temporary zip and extraction folder are cleaned up whether the run
 * succeeds or fails, and any exception from a step reaches the caller.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;

namespace WebApplicationUpdater.Service;

/// <summary>
/// Declaration order matters: the window compares steps with &lt; and &gt;= to colour its step
/// panels.
/// </summary>
public enum UpdateStep
{
	Downloading,
	Extracting,
	Launching
}

public sealed class UpdateProgress
{
	public UpdateStep Step { get; init; }
	public long BytesReceived { get; init; }
	public long? TotalBytes { get; init; }

	/// <summary>
	/// Null when the total is unknown or zero, and capped at 100 if more bytes arrive than
	/// announced; e.g. 512 of 2048 bytes gives 25.
	/// </summary>
	public double? Percent =>
		TotalBytes is > 0
			? Math.Min(100d, BytesReceived / (double)TotalBytes.Value * 100d)
			: null;
}

internal sealed class UpdateOptions
{
	public required Uri Endpoint { get; init; }
	public required string ExtractTo { get; init; }
	public required string Application { get; init; }
	public string ApplicationName { get; init; } = string.Empty;
	public string ApiKey { get; init; } = string.Empty;
	public string ApiKeyHeader { get; init; } = Constants.XApiKeyHeader;
}

internal sealed class UpdateResult
{
	public required string DownloadedZipPath { get; init; }
	public required string ExtractedFromPath { get; init; }
	public required string StartedApplicationPath { get; init; }
}

internal sealed class WebApplicationUpdateService
{
	private readonly HttpClient _httpClient;

	/// <summary>
	/// With no client passed in, each service instance creates its own.
	/// </summary>
	public WebApplicationUpdateService(HttpClient? httpClient = null) =>
		_httpClient = httpClient ?? new HttpClient();

	public async Task<UpdateResult> RunAsync(
		UpdateOptions options,
		IProgress<UpdateProgress>? progress = null,
		CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(options);
		ValidateOptions(options);

		// A relative ExtractTo resolves against the current directory. The folder is created up
		// front so the copy step has a destination.
		var extractToFullPath = Path.GetFullPath(options.ExtractTo);
		Directory.CreateDirectory(extractToFullPath);

		var tempRoot = Path.Combine(Path.GetTempPath(), "WebApplicationUpdater");
		Directory.CreateDirectory(tempRoot);

		// GUID-based names keep concurrent or leftover runs from colliding in the shared temp
		// folder.
		var zipPath = Path.Combine(tempRoot, $"update-{Guid.NewGuid():N}.zip");
		var extractedPath = Path.Combine(tempRoot, $"extracted-{Guid.NewGuid():N}");

		Directory.CreateDirectory(extractedPath);

		string applicationPath;
		try
		{
			// An initial zero-byte report lets the UI switch to the download step before the
			// response headers arrive.
			progress?.Report(new UpdateProgress { Step = UpdateStep.Downloading, BytesReceived = 0 });
			await DownloadZipAsync(options, zipPath, progress, cancellationToken).ConfigureAwait(false);

			progress?.Report(new UpdateProgress { Step = UpdateStep.Extracting });
			// Unpacking into the temp folder first means a corrupt zip fails before anything in
			// the target is touched.
			ExtractZip(zipPath, extractedPath);
			CopyDirectoryRecursive(extractedPath, extractToFullPath);

			applicationPath = ResolveApplicationPath(extractToFullPath, options.Application);

			progress?.Report(new UpdateProgress { Step = UpdateStep.Launching });
			StartApplication(applicationPath);
		}
		finally
		{
			// Runs whether the steps succeed or throw, so temp files are removed on failure too.
			Cleanup(zipPath, extractedPath);
		}

		return new UpdateResult
		{
			DownloadedZipPath = zipPath,
			ExtractedFromPath = extractedPath,
			StartedApplicationPath = applicationPath
		};
	}

	/// <summary>
	/// Swallows its own errors so a cleanup failure never replaces the exception that ended the
	/// run.
	/// </summary>
	private static void Cleanup(string zipPath, string extractedPath)
	{
		try
		{
			File.Delete(zipPath);
		}
		catch { /* best effort */ }

		try
		{
			Directory.Delete(extractedPath, true);
		}
		catch { /* best effort */ }
	}

	private static void ValidateOptions(UpdateOptions options)
	{
		// "required" only forces an assignment, so a null can still arrive and is rejected here.
		if (options.Endpoint is null)
		{
			throw new ArgumentException("Endpoint is required.", nameof(options));
		}

		// The scheme comparison ignores case.
		if (!string.Equals(options.Endpoint.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
		{
			throw new ArgumentException("Endpoint must be https.", nameof(options));
		}

		if (string.IsNullOrWhiteSpace(options.ExtractTo))
		{
			throw new ArgumentException("ExtractTo is required.", nameof(options));
		}

		if (string.IsNullOrWhiteSpace(options.Application))
		{
			throw new ArgumentException("Application is required.", nameof(options));
		}
	}

	private async Task DownloadZipAsync(
		UpdateOptions options,
		string destinationZipPath,
		IProgress<UpdateProgress>? progress,
		CancellationToken cancellationToken)
	{
		using var request = new HttpRequestMessage(HttpMethod.Get, options.Endpoint);
		request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/zip"));

		// The header is added only for a non-blank key; TryAddWithoutValidation accepts any custom
		// header name without checking it.
		if (!string.IsNullOrWhiteSpace(options.ApiKey))
		{
			request.Headers.TryAddWithoutValidation(options.ApiKeyHeader, options.ApiKey);
		}

		// ResponseHeadersRead returns once the headers are in, so the body is streamed to disk
		// chunk by chunk rather than buffered in memory.
		using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
			.ConfigureAwait(false);
		// A non-success status throws HttpRequestException before the zip file is created.
		response.EnsureSuccessStatusCode();

		// Null when the server sends no Content-Length, which makes the UI show an indeterminate
		// bar.
		long? totalBytes = response.Content.Headers.ContentLength;
		await using var responseStream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
		await using var fileStream = File.Create(destinationZipPath);

		var buffer = new byte[81920];
		long totalReceived = 0;
		int read;

		// Reads up to 81920 bytes at a time and reports the running total after each chunk is
		// written.
		while ((read = await responseStream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
		{
			await fileStream.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
			totalReceived += read;

			progress?.Report(new UpdateProgress
			{
				Step = UpdateStep.Downloading,
				BytesReceived = totalReceived,
				TotalBytes = totalBytes
			});
		}
	}

	/// <summary>
	/// Extracts the zip with overwrite enabled (all entries).
	/// </summary>
	private static void ExtractZip(string zipPath, string extractToPath) =>
		ZipFile.ExtractToDirectory(zipPath, extractToPath, overwriteFiles: true);

	/// <summary>
	/// Walks every entry under the source, recreating directories (empty ones too) and copying
	/// files to the same relative path. Files in the target that the package lacks are left in
	/// place. An appsettings.Local.json in the package is never copied, so any copy already in the
	/// target keeps its contents.
	/// </summary>
	private static void CopyDirectoryRecursive(string sourceDir, string destinationDir)
	{
		foreach (var path in Directory.EnumerateFileSystemEntries(sourceDir, "*", SearchOption.AllDirectories))
		{
			var relative = Path.GetRelativePath(sourceDir, path);
			var dest = Path.Combine(destinationDir, relative);

			if (Directory.Exists(path))
			{
				Directory.CreateDirectory(dest);
				continue;
			}

			if (string.Equals(Path.GetFileName(path), "appsettings.Local.json", StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}

			// Creates the parent here as well, rather than relying on directories being enumerated
			// before their files.
			Directory.CreateDirectory(Path.GetDirectoryName(dest) ?? destinationDir);
			CopyFileReplacingIfInUse(path, dest);
		}
	}

	/// <summary>
	/// Tries the overwrite up to 10 times, sleeping 200 ms after each in-use failure (about 1.8 s
	/// over the first nine). If the tenth try also fails as in-use, it falls back to
	/// ReplaceByRename. Errors not classed as in-use propagate at once.
	/// </summary>
	private static void CopyFileReplacingIfInUse(string sourcePath, string destinationPath)
	{
		const int maxAttempts = 10;

		for (var attempt = 1; attempt <= maxAttempts; attempt++)
		{
			try
			{
				ClearReadOnly(destinationPath);
				File.Copy(sourcePath, destinationPath, overwrite: true);
				return;
			}
			catch (Exception ex) when (IsFileInUse(ex) && attempt < maxAttempts)
			{
				Thread.Sleep(200);
			}
			catch (Exception ex) when (IsFileInUse(ex))
			{
				ReplaceByRename(sourcePath, destinationPath);
				return;
			}
		}

		throw new IOException($"Could not replace '{destinationPath}'.");
	}

	private static void ReplaceByRename(string sourcePath, string destinationPath)
	{
		// Moves the existing file aside to "<name>.old" and copies the new file into the freed
		// name.
		var oldPath = destinationPath + ".old";

		if (File.Exists(oldPath))
		{
			try
			{
				File.Delete(oldPath);
			}
			catch (Exception)
			{
				// A stale .old that can't be deleted leads to a GUID-suffixed name instead, so
				// File.Move doesn't hit an existing file.
				oldPath = destinationPath + "." + Guid.NewGuid().ToString("N") + ".old";
			}
		}

		File.Move(destinationPath, oldPath);
		File.Copy(sourcePath, destinationPath, overwrite: true);

		// The moved-aside file may still be held open, so deleting it is best effort and it may
		// stay behind.
		try
		{
			File.Delete(oldPath);
		}
		catch (Exception)
		{ /* best effort */ }
	}

	/// <summary>
	/// File.Copy with overwrite fails on a read-only destination, so the flag is cleared first. A
	/// missing destination needs no change.
	/// </summary>
	private static void ClearReadOnly(string path)
	{
		if (!File.Exists(path))
		{
			return;
		}

		var attrs = File.GetAttributes(path);
		if ((attrs & FileAttributes.ReadOnly) != 0)
		{
			File.SetAttributes(path, attrs & ~FileAttributes.ReadOnly);
		}
	}

	/// <summary>
	/// Access-denied errors count the same as sharing violations, so they are retried too.
	/// </summary>
	private static bool IsFileInUse(Exception ex) =>
		ex is IOException or UnauthorizedAccessException;

	/// <summary>
	/// E.g. bin\App.exe with target C:\Apps\Web gives C:\Apps\Web\bin\App.exe. A rooted argument is
	/// only normalised.
	/// </summary>
	private static string ResolveApplicationPath(string extractToFullPath, string applicationArgument)
	{
		if (Path.IsPathRooted(applicationArgument))
		{
			return Path.GetFullPath(applicationArgument);
		}

		return Path.GetFullPath(Path.Combine(extractToFullPath, applicationArgument));
	}

	/// <summary>
	/// The shell starts the file from its own folder. The process handle is disposed at once, so
	/// the updater neither waits for nor tracks the app.
	/// </summary>
	private static void StartApplication(string applicationPath)
	{
		if (!File.Exists(applicationPath))
		{
			throw new FileNotFoundException("Application to start was not found.", applicationPath);
		}

		var workingDirectory = Path.GetDirectoryName(applicationPath) ?? Environment.CurrentDirectory;

		Process.Start(new ProcessStartInfo
		{
			FileName = applicationPath,
			WorkingDirectory = workingDirectory,
			UseShellExecute = true
		})?.Dispose();
	}
}
