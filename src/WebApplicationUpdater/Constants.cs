/*
 * Holds the default header name used to send the API key.
 */
namespace WebApplicationUpdater;

public sealed class Constants
{
      /// <summary>
      /// Header name for the API key (e.g. X-Api-Key).
      /// </summary>
      public const string XApiKeyHeader = "X-Api-Key";
}
