using System.Text.RegularExpressions;

namespace Fenleno.ExtensionKit.DocumentAi.IML;

public class ParsedTerm
{
	public string ServiceName { get; }
	public string ModelId { get; }
	public string Term { get; }

	public ParsedTerm(string serviceName, string modelId, string term)
	{
		ServiceName = serviceName;
		ModelId = modelId;
		Term = term;
	}
}

public static class TermParser
{
	/// <summary>
	/// Matches "[service model] term". The service name has no spaces, the model runs to the first
	/// ']' and may contain spaces, and the term is everything after it. For example, "[Svc my
	/// model] Total" gives service "Svc", model "my model" and term "Total".
	/// </summary>
	private static readonly Regex TermRegexPattern = new Regex(
		@"^\[(\S+)\s+([^\]]+)\]\s*(.+)$",
		RegexOptions.Compiled
	);

	/// <summary>
	/// Attempts to parse the input string into a ParsedTerm object. 
	/// </summary>
	/// <param name="input">Value to parse.</param>
	/// <param name="result">Parsed value (null if failed).</param>
	/// <returns>Flag indicating whether parsing was successful or not.</returns>
	public static bool TryParse(string? input, out ParsedTerm? result)
	{
		result = null;

		if (string.IsNullOrWhiteSpace(input))
		{
			return false;
		}

		// The input is trimmed before matching, so leading or trailing whitespace does not make
		// parsing fail.
		Match match = TermRegexPattern.Match(input.Trim());

		if (!match.Success)
		{
			return false;
		}

		string serviceName = match.Groups[1].Value;
		string modelId = match.Groups[2].Value;
		string term = match.Groups[3].Value;

		result = new ParsedTerm(serviceName, modelId, term);
		return true;
	}

	/// <summary>
	/// Parses the input string into a ParsedTerm object. Returns null if parsing fails.
	/// </summary>
	/// <param name="input">Value to parse.</param>
	/// <returns>Parsed value or null.</returns>
	public static ParsedTerm? ParseOrNull(string? input)
	{
		// A null result here means the input was empty or did not match the pattern.
		return TryParse(input, out ParsedTerm? result) ? result : null;
	}
}
