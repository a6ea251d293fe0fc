using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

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
	///		MINDATE([date1 [, date2] [, date3] ...]), MAXDATE([date1 [, date2] [, date3] ...])	- Function will parse the list of dates and return MINDATE or MAXDATE.
	/// </remarks>
	public class DateParser : AfterExpansionParser
	{
		/// <summary>
		/// Gets the regular expression expression used by this AfterExpansionParser.
		/// </summary>
		protected override string Regex
		{
			// Group 1 captures the operator name and group 2 the raw parameter list;
			// ParseExpression relies on exactly these two groups.
			get
			{
				// Get all operators as regex alternates.
				return Parser.OpeningToken + AnyOfOperatorsRegex<Operator>()
					 + @"\((.*)\)" + Parser.ClosingToken;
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

			// Extract the operator and parameter list.
			GroupCollection groups = new Regex(Regex ?? string.Empty, RegexOptions.None,
				TimeSpan.FromMilliseconds(100)).Match(expression).Groups;

			// We need three Groups:
			//	Group 1 = Entire expression
			//	Group 2 = Operator
			//	Group 3 = Parameter list
			if (groups.Count != 3)
				throw new ArgumentException("String " + expression + " is not a valid DateParser expression.");

			// Extract the function and parameters.
			if (!Enum.TryParse(groups[1].Value, true, out Operator op))
				throw new ArgumentException("String " + groups[1].Value + " is not a valid DateParser operator.");
			// An empty parameter list returns an empty string instead of throwing.
			string[] strParams = ParseFunctionParams(groups[2].Value);
			if (strParams == null || !strParams.Any())
				return string.Empty;

			return Function(op, strParams);
		}


		/// <summary>
		/// Processes enumerated operators.
		/// </summary>
		/// <param name="op">Operator parsed from the expression.</param>
		/// <param name="strParams">Parameters parsed from the expression.</param>
		/// <returns>Properly formated results.</returns>
		public string Function(Operator op, IEnumerable<string> strParams)
		{
			// Clean up parameters.
			var parameters = strParams?.Where(p => !string.IsNullOrWhiteSpace(p)).ToList() ?? new List<string>();
			// Every non-blank parameter must parse, so one bad date fails the whole call instead
			// of being skipped.
			if (parameters.Any(p => !DateTime.TryParse(p, out DateTime _)))
				throw new ArgumentException("There exist parameters that are not valid DateTime values.");
			// Blank values were already removed above, so the null branch here does not occur.
			List<DateTime?> dates = parameters.Select(p => string.IsNullOrWhiteSpace(p) ? null : (DateTime?)DateTime.Parse(p)).ToList();

			// Calculate the value based on operator.
			DateTime? value;
			// Operator names are matched case-insensitively, so "MINDATE" maps to MinDate.
			switch (op)
			{
				case Operator.MinDate:
					value = MinDate(dates);
					break;
				case Operator.MaxDate:
					value = MaxDate(dates);
					break;
				default:
					throw new ArgumentException(string.Format(
						"{0} is not a supported DateParser operator.", op));
			}

			// Output the result. Use string format if possible.
			string result;
			// Dates at midnight are rendered as a short date, for example "1/2/2019"; any time
			// part keeps the full rendering.
			if (value.HasValue && (value.Value.TimeOfDay != TimeSpan.Zero
				|| value.Value.ToString().Contains("T") || value.Value.ToString().Contains("@")))
				result = value.Value.ToString();
			else if (value.HasValue)
				result = value.Value.ToShortDateString();
			else
				return null;

			// Done.
			return result;
		}

		/// <summary>
		/// Null entries are ignored; with no remaining dates the result is null, and the caller
		/// returns null.
		/// </summary>
		private static DateTime? MaxDate(IEnumerable<DateTime?> parameters)
		{
			List<DateTime> nonNullDates = parameters?.Where(p => p.HasValue).Select(p => p.Value).ToList() ?? new List<DateTime>();
			if (nonNullDates.Any())
				return nonNullDates.Max();
			else
				return null;
		}

		private static DateTime? MinDate(IEnumerable<DateTime?> parameters)
		{
			List<DateTime> nonNullDates = parameters?.Where(p => p.HasValue).Select(p => p.Value).ToList() ?? new List<DateTime>();
			if (nonNullDates.Any())
				return nonNullDates.Min();
			else
				return null;
		}

		/// <summary>
		/// Enumerates the supported DateParser AfterExpansion operators.
		/// </summary>
		public enum Operator
		{
			/// <summary>
			/// MINDATE(date, ...) function. Returns a single date that is the lowest or earliest date
			/// of the supplied dates.
			/// </summary>
			MinDate = 0,

			/// <summary>
			/// MAXDATE(date, ...) function. Returns a single date that is the highest or latest date
			/// of the supplied dates.
			/// </summary>
			MaxDate = 1
		}
	}
}
