/*
 * Evaluates a conditional macro of the form 'a' op 'b' ? 'x' : 'y' between OpeningToken and
 * ClosingToken, and returns the chosen branch with its surrounding whitespace and single quotes
 * removed. Regex describes the whole construct. Five further patterns each isolate one element by
 * placing it between PositiveLookBehind and PositiveLookAhead parts built from the rest of the
 * grammar. ParseExpression runs all five, requires every one to succeed, and passes both operands
 * and the operator to ConditionSatisfied. Compare tries boolean, integer, decimal and date/time
 * readings in that order before falling back to a string comparison.
 */
using System;
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers
{
	using System.Text.RegularExpressions;

	using Fenleno.VAF.Helpers.Extensions;

	public class TernaryOperatorParser : AfterExpansionParser
	{
		/// <summary>
		/// Every operator is a literal with no regex metacharacters, so each one can be grouped and
		/// joined without escaping.
		/// </summary>
		protected string[] Operators => new[] { "!=", ">=", "<=", ">", "<", "=" };

		/// <summary>
		/// Yields one capturing group around the alternation, such as ((!=)|(&gt;=)|...|(=)); each
		/// operator also adds its own inner group.
		/// </summary>
		private string OperatorsRegex => $"({string.Join("|", this.Operators.Select(op => $"({op})"))})";

		/// <summary>
		/// Matches one operand or branch: single-quoted text with optional whitespace on either
		/// side. The .* is greedy and may itself span quotes.
		/// </summary>
		protected string ElementRegex => @"(\s)*'.*'(\s)*";

		/// <summary>
		/// The order is element, operator, element, ?, element, :, element. The five patterns below
		/// reuse these same pieces as context.
		/// </summary>
		protected override string Regex => $@"{OpeningToken}{this.ElementRegex}{this.OperatorsRegex}{this.ElementRegex}\?{this.ElementRegex}:{this.ElementRegex}{ClosingToken}";

		/// <summary>
		/// Matches the left operand. It must be followed by an operator and the rest of the
		/// construct up to ClosingToken.
		/// </summary>
		protected string CondFirstPartRegex => $@"{this.PositiveLookBehind(OpeningToken)}{this.ElementRegex}{this.PositiveLookAhead($@"{this.OperatorsRegex}{this.ElementRegex}{(@"\?")}{this.ElementRegex}:{this.ElementRegex}{ClosingToken}")}";

		protected string CondOperatorRegex => $@"{this.PositiveLookBehind($@"{OpeningToken}{this.ElementRegex}")}{this.OperatorsRegex}{this.PositiveLookAhead($@"{this.ElementRegex}{(@"\?")}{this.ElementRegex}:{this.ElementRegex}{ClosingToken}")}";

		/// <summary>
		/// Matches the right operand. The context before it is the opening token, the left operand
		/// and the operator.
		/// </summary>
		protected string CondSecondPartRegex => $@"{this.PositiveLookBehind($@"{OpeningToken}{this.ElementRegex}{this.OperatorsRegex}")}{this.ElementRegex}{this.PositiveLookAhead($@"{(@"\?")}{this.ElementRegex}:{this.ElementRegex}{ClosingToken}")}";

		protected string TrueExpressionRegex => $@"{this.PositiveLookBehind($@"{OpeningToken}{this.ElementRegex}{this.OperatorsRegex}{this.ElementRegex}{(@"\?")}")}{this.ElementRegex}{this.PositiveLookAhead($@":{this.ElementRegex}{ClosingToken}")}";

		/// <summary>
		/// Matches the false branch. Everything up to the colon is context, and ClosingToken must
		/// follow.
		/// </summary>
		protected string FalseExpressionRegex => $@"{this.PositiveLookBehind($@"{OpeningToken}{this.ElementRegex}{this.OperatorsRegex}{this.ElementRegex}\?{this.ElementRegex}:")}{this.ElementRegex}{this.PositiveLookAhead(ClosingToken)}";

		public override string ParseExpression(string expression)
		{
			expression = expression?.Trim();

			if (string.IsNullOrWhiteSpace(expression) || !ContainsExpression(expression))
				throw new ArgumentException($"String {expression} is not a valid TernaryOperatorParser experssion.");

			// Each pattern is matched on its own against the whole trimmed expression, and only
			// the first match of each is used.
			var condFirstPartMatch = System.Text.RegularExpressions.Regex.Match(expression, this.CondFirstPartRegex);
			var condOperatorMatch = System.Text.RegularExpressions.Regex.Match(expression, this.CondOperatorRegex);
			var condSecondPartMatch = System.Text.RegularExpressions.Regex.Match(expression, this.CondSecondPartRegex);
			var trueExpressionMatch = System.Text.RegularExpressions.Regex.Match(expression, this.TrueExpressionRegex);
			var falseExpressionMatch = System.Text.RegularExpressions.Regex.Match(expression, this.FalseExpressionRegex);

			if (!condFirstPartMatch.Success || !condOperatorMatch.Success || !condSecondPartMatch.Success || !trueExpressionMatch.Success || !falseExpressionMatch.Success)
				throw new ArgumentException($"String {expression} is not a valid TernaryOperatorParser experssion.");

			// Example: with operands '10' and '9' and the operator >, the integer comparison gives
			// 10 > 9, so a true branch of 'yes' comes back as yes.
			return ConditionSatisfied(condFirstPartMatch.Value, condSecondPartMatch.Value, condOperatorMatch.Value) ? trueExpressionMatch.Value.Trim().Trim('\'') : falseExpressionMatch.Value.Trim().Trim('\'');
		}

		private static bool ConditionSatisfied(string first, string second, string op)
		{
			int comparisonResult;
			op = op.Trim();

			first = first.Trim().Trim('\'');
			second = second.Trim().Trim('\'');
			comparisonResult = Compare(first, second);

			// Maps the sign of the three-way comparison onto each operator string.
			if (op == "!=")
				return comparisonResult != 0;
			else if (op == ">=")
				return comparisonResult >= 0;
			else if (op == "<=")
				return comparisonResult <= 0;
			else if (op == ">")
				return comparisonResult > 0;
			else if (op == "<")
				return comparisonResult < 0;
			else if (op == "=")
				return comparisonResult == 0;
			else
				throw new ArgumentException($"Invalid operator: " + op);
		}

		/// <summary>
		/// Returns numeric, boolean or date/time comparison result if the string values are such, or lexicographical result of string compare otherwise
		/// </summary>
		private static int Compare(string val1, string val2)
		{
			int comparisonResult;

			// The order matters. '10' and '9' compare as integers rather than as strings, where
			// "10" would sort first. Bool is tried first, and bool.TryParse ignores case, so
			// 'True' = 'true' holds.
			if (BoolOperand.Compare(val1, val2, out comparisonResult))
				return comparisonResult;
			if (NumericOperand.Compare(val1, val2, out comparisonResult))
				return comparisonResult;
			if (DecimalOperand.Compare(val1, val2, out comparisonResult))
				return comparisonResult;
			if (DateTimeOperand.Compare(val1, val2, out comparisonResult))
				return comparisonResult;

			// The fallback, string.CompareTo, is a culture-sensitive comparison.
			return val1.CompareTo(val2);
		}

		/// <summary>
		/// Each helper succeeds only if both values parse as its type. Otherwise result keeps -1,
		/// which Compare ignores before moving to the next helper.
		/// </summary>
		private static class NumericOperand
		{
			public static bool Compare(string val1, string val2, out int result)
			{
				const int defaultResult = -1;
				long longVal1 = 0, longVal2 = 0;

				result = defaultResult;

				var parsed = long.TryParse(val1, out longVal1)
					&& long.TryParse(val2, out longVal2);

				if (parsed)
					result = longVal1.CompareTo(longVal2);

				return parsed;
			}
		}

		/// <summary>
		/// Covers values with a fractional part, such as '1.5' against '2', which long parsing
		/// rejects.
		/// </summary>
		private static class DecimalOperand
		{
			public static bool Compare(string val1, string val2, out int result)
			{
				const int defaultResult = -1;
				decimal decimalVal1 = 0, decimalVal2 = 0;

				result = defaultResult;

				var parsed = decimal.TryParse(val1, out decimalVal1)
					&& decimal.TryParse(val2, out decimalVal2);

				if (parsed)
					result = decimalVal1.CompareTo(decimalVal2);

				return parsed;
			}
		}

		private static class BoolOperand
		{
			public static bool Compare(string val1, string val2, out int result)
			{
				const int defaultResult = -1;
				bool boolVal1 = false, boolVal2 = false;

				result = defaultResult;

				var parsed = bool.TryParse(val1, out boolVal1)
					&& bool.TryParse(val2, out boolVal2);

				if (parsed)
					result = boolVal1.CompareTo(boolVal2);

				return parsed;
			}
		}

		/// <summary>
		/// Reached only when the pair parses neither as bool nor as a number. DateTime.TryParse
		/// uses the current culture's formats.
		/// </summary>
		private static class DateTimeOperand
		{
			public static bool Compare(string val1, string val2, out int result)
			{
				const int defaultResult = -1;
				DateTime dateTimeVal1 = default(DateTime), dateTimeVal2 = default(DateTime);

				result = defaultResult;

				var parsed = DateTime.TryParse(val1, out dateTimeVal1)
					&& DateTime.TryParse(val2, out dateTimeVal2);

				if (parsed)
					result = dateTimeVal1.CompareTo(dateTimeVal2);

				return parsed;
			}
		}
	}
}
