using System;
using System.Linq;
using System.Text.RegularExpressions;
using NodaTime;
using NodaTime.TimeZones;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{
	/// <summary>
	/// Instances of this class can resolve date related expressions.
	/// </summary>
	/// <remarks>
	/// This class resolves date related expressions. Only a single expression
	/// will be resolved. All other text will be discarded by this class.
	/// 
	/// This AfterExpansionParser resolves the following expressions:
	///		NOW - Returns Now.
	///		TODAY - Returns Today.
	///		DATE('date', 'format') - Returns 'date'. The returned 'date' must an acceptable date
	///															format from the DateTime class. The optional 'format' parameter is a 
	///															standard string date format that identifies the format in which the 
	///															returned date should be rendered when accessed.
	///		NOWTZ('country code') - Returns Now in the time zone of the country.
	///		NOWTZ('country code', 'format') - Returns Now in the time zone of the country, rendered in 'format'.
	///		'format' must be a valid C# DateTime string format.
	///	This AfterExpansionParser also supports formatting the tokens. Use the following expressions for formatting the tokens:
	///		NOW()
	///		NOW('format')
	///		TODAY()
	///		TODAY('format')
	///	'format' must be a valid C# DateTime string format.
	/// </remarks>
	public class DateFormatParser : AfterExpansionParser
	{
		/// <summary>
		/// Gets the regular expression expression used by this AfterExpansionParser.
		/// </summary>
		protected override string Regex
		{
			// Alternatives are ordered so the DATE pattern comes first; NOWTZ patterns come after
			// NOW(...) alternatives, but since each alternative requires the closing token right
			// after, NOW\(.*\) can still match a NOWTZ text only if greedy wildcards allow it, so
			// the tokens must stay distinct.
			get
			{
				return "(" + Parser.OpeningToken + @"DATE\(\s*'.*'\s*(?:,\s*'.*'\s*)?\)" + Parser.ClosingToken + ")|(" +
					Parser.OpeningToken + "NOW" + Parser.ClosingToken + ")|(" + Parser.OpeningToken + "TODAY" + Parser.ClosingToken + ")|(" +
					Parser.OpeningToken + @"NOW\(.*\)" + Parser.ClosingToken + ")|(" + Parser.OpeningToken + @"TODAY\(.*\)" +
					Parser.ClosingToken + ")|(" + Parser.OpeningToken + @"NOWTZ\(\s*'.*'\s*,\s*'.*'\s*\)" + Parser.ClosingToken + ")|(" +
					Parser.OpeningToken + @"NOWTZ\(\s*'.*'\)" + Parser.ClosingToken + ")";
			}
		}

		/// <summary>
		/// Parses the expression and returns the result.
		/// </summary>
		/// <param name="expression">Expression to be parsed.</param>
		/// <param name="vault">Vault context.</param>
		/// <returns>Result of the parsed expression.</returns>
		/// <exception cref="ArgumentException">
		/// If the <paramref name="expression" /> is not a valid AfterExpansionParser for this class.
		/// </exception>
		public override string ParseExpression(Config.AutoPropertyRule rule, string expression, MFilesAPI.Vault vault = null)
		{
			// Validate the string.
			if (!ContainsExpression(expression))
				throw new ArgumentException("String " + expression + " is not a valid DateParser expression.");

			// Tokens are stripped here so the StartsWith checks below see the bare keyword.
			expression = RemoveTokens(expression);

			// Handle NOWTZ
			if (expression.StartsWith("NOWTZ"))
				return ParseNOWTZExpression(ref expression);

			// Handle NOW
			if (expression.StartsWith("NOW"))
			{
				// A bare NOW, NOW() and NOW('') all yield an empty format and fall back to the
				// default rendering.
				string format = GetFormat(expression, "NOW");

				if (string.IsNullOrWhiteSpace(format))
					return DateTime.Now.ToString();
				else
					return DateTime.Now.ToString(format);
			}

			// Handle TODAY
			if (expression.StartsWith("TODAY"))
			{
				// TODAY without a format renders only the short date, unlike NOW, which includes
				// the time.
				string format = GetFormat(expression, "TODAY");

				if (string.IsNullOrWhiteSpace(format))
					return DateTime.Today.ToShortDateString();
				else
					return DateTime.Today.ToString(format);
			}

			// Handle DATE
			if (expression.StartsWith("DATE"))
				return ParseDateExpression(expression);

			// Reached only if the regex matched but no keyword prefix did, such as text that is
			// not at the start after token removal.
			throw new ArgumentException("String " + expression + " is not a valid DateParser expression.");
		}

		/// <summary>
		/// Returns an empty string when the date cannot be parsed, rather than throwing, unlike
		/// NOWTZ.
		/// </summary>
		private static string ParseDateExpression(string result)
		{
			if (string.IsNullOrWhiteSpace(result))
				return result;

			// Strips "DATE(" and the closing parenthesis; for "DATE('1/2/2019')" the length
			// removed is 5 from the front and 1 from the end.
			result = result.Substring("DATE(".Length,
				result.Length - "DATE()".Length).Trim();

			string[] args = GetFunctionParameters(result, true)?.ToArray() ?? new string[0];
			if (args.Length < 1)
				return string.Empty;

			// Expression format:
			//	DATE('10/08/2019', 'd/M/yyyy')
			// Attempt to parse the date.
			if (DateTime.TryParse(args[0], out DateTime date))
			{
				// With one argument the culture's default DateTime rendering is used.
				if (args.Length < 2)
					return date.ToString(); // Return the date using locale settings.
				else
					return date.ToString(args[1]); // Return the date using specified format.
			}

			// Could not parse the date.
			return string.Empty;
		}

		/// <summary>
		/// Country codes are compared case-sensitively against tz database zone locations, so "us"
		/// does not match "US".
		/// </summary>
		private static string ParseNOWTZExpression(ref string result)
		{
			if (string.IsNullOrWhiteSpace(result))
				return result;

			// This check must stay ahead of the NOW branch in the caller, because "NOWTZ" also
			// starts with "NOW".
			result = result.Substring("NOWTZ(".Length,
				result.Length - "NOWTZ()".Length).Trim();

			string[] args = GetFunctionParameters(result, true)?.ToArray() ?? new string[0];
			if (args.Length < 1)
				throw new ArgumentException("NOWTZ: No arguments passed.");

			// A country with several zones resolves to the first listed location, so the zone
			// picked for it is whichever the database lists first.
			TzdbZoneLocation location = TzdbDateTimeZoneSource.Default.ZoneLocations
				.FirstOrDefault(l => l.CountryCode == args[0]);

			if (location == null)
				throw new ArgumentException("NOWTZ: Country code " + args[0] + " is not valid.");

			DateTimeZone zone = DateTimeZoneProviders.Tzdb[location.ZoneId];

			// Starting from UTC keeps the result independent of the server's local time zone.
			Instant now = Instant.FromDateTimeUtc(DateTime.UtcNow);
			var zonedNow = now.InZone(zone);

			// ToDateTimeUnspecified drops the offset, so the string shows the zone's wall-clock
			// time without any zone marker.
			if (args.Length > 1)
				return zonedNow.ToDateTimeUnspecified().ToString(args[1]);
			else
				return zonedNow.ToDateTimeUnspecified().ToString();
		}

		/// <summary>
		/// For "NOW('HH:mm')" the token is removed, then the parentheses, then the quotes, giving
		/// "HH:mm".
		/// </summary>
		private static string GetFormat(string input, string token)
		{
			if (string.IsNullOrWhiteSpace(input))
				return input;

			// Remove the token from the string.
			string format = input.Substring(token.Length,
				input.Length - token.Length).Trim();

			// Parentheses are only removed as a matched outer pair; a lone "(" is left in the
			// format.
			if (format.StartsWith("(") && format.EndsWith(")"))
				format = format.Substring(1, format.Length - 2).Trim();

			// If the format string is in singlequotes remove them.
			if (format.StartsWith("'") && format.EndsWith("'"))
				format = format.Substring(1, format.Length - 2).Trim();

			return format;
		}
	}
}
