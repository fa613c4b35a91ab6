/*
 * Carries the settings a host application fills in before calling UpdateLauncher.TryStart.
 * TryStart requires Endpoint, ExtractTo and Application to be non-blank and turns each non-blank
 * value into a command-line switch for the updater process.
 */
namespace WebApplicationUpdater;

public sealed class LaunchData
{
      /// <summary>
      /// Shown in the updater's window title; left off the command line when blank.
      /// </summary>
      public string AppName { get; set; } = string.Empty;

      /// <summary>
      /// Provider URL for the update zip (e.g. version endpoint).
      /// </summary>
      public string Endpoint { get; set; } = string.Empty;

      /// <summary>
      /// Folder to extract the update zip file to.
      /// </summary>
      public string ExtractTo { get; set; } = string.Empty;

      /// <summary>
      /// Name of the application to start after the update has been extracted.
      /// </summary>
      public string Application { get; set; } = string.Empty;

      /// <summary>
      /// The API key needed to authenticate the request.
      /// </summary>
      public string ApiKey { get; set; } = string.Empty;

      /// <summary>
      /// The header name to send the API key in (default: X-Api-Key).
      /// </summary>
      public string ApiKeyHeader { get; set; } = string.Empty;
}
