/*
 * Converts between argument arrays and switches. Parse turns "--name value" pairs into a
 * case-insensitive map read by the window and the launcher. QuoteArgument and JoinArguments build
 * one command-line string that the started process splits back into the same values.
 */
using System.Text;

namespace WebApplicationUpdater;

internal static class UpdateCommandLine
{
	/// <summary>
	/// Tokens not starting with "--" are skipped, and --help, --h and --? all become "help". A
	/// switch followed by another switch, or by nothing, maps to empty, and later duplicates
	/// overwrite earlier ones; e.g. --appname --apikey k gives appname empty and apikey "k".
	/// </summary>
	public static Dictionary<string, string> Parse(string[] args)
	{
		var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		for (var i = 0; i < args.Length; i++)
		{
			var arg = args[i];
			if (!arg.StartsWith("--", StringComparison.Ordinal))
			{
				continue;
			}

			var key = arg[2..];
			if (string.Equals(key, "help", StringComparison.OrdinalIgnoreCase) ||
			    string.Equals(key, "h", StringComparison.OrdinalIgnoreCase) ||
			    string.Equals(key, "?", StringComparison.OrdinalIgnoreCase))
			{
				map["help"] = "true";
				continue;
			}

			if (i + 1 >= args.Length)
			{
				map[key] = string.Empty;
				continue;
			}

			var next = args[i + 1];
			if (next.StartsWith("--", StringComparison.Ordinal))
			{
				map[key] = string.Empty;
				continue;
			}

			map[key] = next;
			// Skips the consumed value so it isn't read as a token.
			i++;
		}

		return map;
	}

	/// <summary>
	/// Blank values count as absent, so callers only receive non-blank text.
	/// </summary>
	public static bool TryGet(Dictionary<string, string> map, string name, out string value)
	{
		value = string.Empty;
		if (map.TryGetValue(name, out var found) && !string.IsNullOrWhiteSpace(found))
		{
			value = found;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Backslashes are literal unless they come before a quote. A run of them before a quote is
	/// doubled plus one to escape the quote, and a trailing run is doubled before the closing
	/// quote; e.g. a"b becomes "a\"b" and C:\my dir\ becomes "C:\my dir\\". An empty argument
	/// becomes "".
	/// </summary>
	public static string QuoteArgument(string arg)
	{
		if (arg.Length > 0 && arg.IndexOfAny([' ', '\t', '"']) < 0)
		{
			return arg;
		}

		var quoted = new StringBuilder("\"");
		var backslashes = 0;
		foreach (var c in arg)
		{
			if (c == '\\')
			{
				backslashes++;
				continue;
			}

			quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
			backslashes = 0;
			quoted.Append(c);
		}

		quoted.Append('\\', backslashes * 2);
		return quoted.Append('"').ToString();
	}

	public static string JoinArguments(IEnumerable<string> args) =>
		string.Join(" ", args.Select(QuoteArgument));
}
