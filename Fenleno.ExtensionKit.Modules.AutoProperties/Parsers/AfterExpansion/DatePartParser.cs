using System;
using System.Text.RegularExpressions;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{
	/// <summary>
	/// Instances of this class can resolve date part related expressions.
	/// </summary>
	/// <remarks>
	/// This class resolves date part related expressions. Only a single expression
	/// will be resolved. All other text will be discarded by this class.
	/// 
	/// This AfterExpansionParser resolves the following expressions:
	///		YEAR([date]) - Returns the year of the date.
	///		MONTH([date]) - Returns the month of the date.
	///		DAY([date]) - Returns the day of the date.
	///		HOUR([date]) - Returns the hour of the date.
	///		MINUTE([date]) - Returns the minute of the date.
	///		SECOND([date]) - Returns the second of the date.
	///	[date] is optional.  ([] denotes optional elements).
	///	The value(s) will be parsed using the DateTime class.
	///	
	/// This AfterExpansionParser also supports skipping the tokens. Use the following expressions for skipping the tokens:
	///		YEAR
	///		MONTH
	///		DAY
	///		HOUR
	///		MINUTE
	///		SECOND
	///	These expressions will be replaced with the equivalent Now year, month, day, hour, minute and second values.
	/// </remarks>
	public class DatePartParser : AfterExpansionParser
	{
		/// <summary>
		/// Gets the regular expression expression used by this AfterExpansionParser.
		/// </summary>
		protected override string Regex
		{
			// The bare keyword alternative is listed first so YEAR without parentheses resolves to
			// the current date part.
			get
			{
				// Get all operators as regex alternates.
				return "(" + Parser.OpeningToken + AnyOfOperatorsRegex<Operators>() + Parser.ClosingToken
					+ ")|(" + Parser.OpeningToken + AnyOfOperatorsRegex<Operators>() + @"(\(.*\))" + Parser.ClosingToken + ")";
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
				throw new ArgumentException("String " + expression + " is not a valid DatePartParser expression.");

			// After this, the remaining text after the keyword is either empty or the
			// parenthesised date.
			expression = RemoveTokens(expression);

			// YEAR
			if (expression.StartsWith("YEAR"))
				return TryParseDate(expression.Substring("YEAR".Length))?.Year.ToString() ?? string.Empty;

			// MONTH
			if (expression.StartsWith("MONTH"))
				return TryParseDate(expression.Substring("MONTH".Length))?.Month.ToString() ?? string.Empty;

			// DAY
			if (expression.StartsWith("DAY"))
				return TryParseDate(expression.Substring("DAY".Length))?.Day.ToString() ?? string.Empty;

			// HOUR
			if (expression.StartsWith("HOUR"))
				return TryParseDate(expression.Substring("HOUR".Length))?.Hour.ToString() ?? string.Empty;

			// MINUTE
			if (expression.StartsWith("MINUTE"))
				return TryParseDate(expression.Substring("MINUTE".Length))?.Minute.ToString() ?? string.Empty;

			// SECOND
			if (expression.StartsWith("SECOND"))
				return TryParseDate(expression.Substring("SECOND".Length))?.Second.ToString() ?? string.Empty;

			// Checks run in order, so a keyword that is a prefix of another must be tested after
			// the longer one.
			throw new ArgumentException("String " + expression + " is not a valid DatePartParser expression.");
		}

		/// <summary>
		/// A missing or blank date means now; an unparseable date gives null, which callers turn
		/// into an empty string.
		/// </summary>
		private static DateTime? TryParseDate(string dateStr)
		{
			if (string.IsNullOrWhiteSpace(dateStr))
				return DateTime.Now;
			// Trims every leading "(" and trailing ")", so "((2019-01-02))" still parses.
			if (DateTime.TryParse(dateStr.TrimStart('(').TrimEnd(')'), out DateTime result))
				return result;
			return null;
		}

		/// <summary>
		/// Enumerates the supported DatePartParser AfterExpansion operators.
		/// </summary>
		public enum Operators
		{
			/// <summary>
			/// YEAR(date) function. Returns a year.
			/// </summary>
			YEAR = 0,

			/// <summary>
			/// MONTH(date) function. Returns a month.
			/// </summary>
			MONTH = 1,

			/// <summary>
			/// DAY(date) function. Returns a day.
			/// </summary>
			DAY = 2,

			/// <summary>
			/// HOUR(date) function. Returns a hour.
			/// </summary>
			HOUR = 3,

			/// <summary>
			/// MINUTE(date) function. Returns a minute.
			/// </summary>
			MINUTE = 4,

			/// <summary>
			/// SECOND(date) function. Returns a seconds.
			/// </summary>
			SECOND = 5
		}
	}
}
