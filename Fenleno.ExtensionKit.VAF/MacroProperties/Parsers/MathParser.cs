/*
 * Evaluates a macro expression made of one arithmetic operator name and a parenthesised parameter
 * list, and returns the result as text rounded to two decimal places. ParseExpression validates
 * the text, uses Regex to pull out the operator name and the raw parameter text, and passes that
 * text to ParseFunctionParams. Function converts every parameter to decimal and dispatches to one
 * private aggregate per operator. Each aggregate returns null on an empty sequence, and
 * ParseExpression turns any null result into an empty string.
 */
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers
{
	public class MathParser : AfterExpansionParser
	{
		/// <summary>
		/// The member names are the operator keywords used in expressions; Enum.TryParse ignores
		/// case, so "sum" and "SUM" both select Sum.
		/// </summary>
		public enum Operators
		{
			Sum,
			Sub,
			Mul,
			Div,
			Avg,
			Min,
			Max
		}

		/// <summary>
		/// Group 1 must hold the operator name and group 2 the text inside the parentheses; the
		/// greedy (.*) runs to the last closing parenthesis before ClosingToken.
		/// </summary>
		protected override string Regex => $"{OpeningToken}{AnyOfOperatorsRegex<Operators>()}\\((.*)\\){ClosingToken}";

		public override string ParseExpression(string expression)
		{
			expression = expression?.Trim();

			if (string.IsNullOrWhiteSpace(expression) || !ContainsExpression(expression))
				throw new ArgumentException($"String {expression} is not a valid MathParser experssion.");

			var match = new Regex(Regex).Match(expression);
			var groupCollection = match?.Groups;

			// Exactly three groups are expected: the whole match, the operator and the parameter
			// text.
			if (groupCollection == null || groupCollection.Count != 3)
				throw new ArgumentException($"String {expression} is not a valid MathParser experssion.");

			if (!Enum.TryParse(groupCollection[1].Value, true, out Operators op))
				throw new ArgumentException($"String {groupCollection[1].Value} is not a valid MathParser operator.");

			var strParams = ParseFunctionParams(groupCollection[2].Value);

			if (strParams == null || strParams.Count() == 0)
				return string.Empty;

			var result = Function(op, strParams);

			if (!result.HasValue) return string.Empty;

			// decimal.Round uses banker's rounding, so 2.345 becomes 2.34 and 2.355 becomes 2.36;
			// ToString follows the current culture.
			var roundedResult = decimal.Round(result.Value, 2);
			return roundedResult.ToString();
		}

		public decimal? Function(Operators op, IEnumerable<string> strParams)
		{
			decimal? result = null;

			// decimal.TryParse uses the current culture, so the accepted decimal separator depends
			// on it.
			var parsableParameters = strParams.Where(p => decimal.TryParse(p, out decimal d));

			var parameters = parsableParameters?.Select(p => decimal.Parse(p));

			// If any parameter fails to parse, the two counts differ and the call yields null; for
			// example "1" and "x" leave one value for two inputs.
			if (strParams?.Count() != parameters?.Count())
				return result;

			switch (op)
			{
				case Operators.Sum:
					return Sum(parameters);
				case Operators.Sub:
					return Sub(parameters);
				case Operators.Mul:
					return Mul(parameters);
				case Operators.Div:
					return Div(parameters);
				case Operators.Avg:
					return Avg(parameters);
				case Operators.Min:
					return Min(parameters);
				case Operators.Max:
					return Max(parameters);
				default:
					throw new ArgumentException($"{op} is not a supported MathParser operator.");
			}
		}

		private static decimal? Max(IEnumerable<decimal> parameters)
		{
			if (parameters == null || parameters.Any() == false)
				return null;

			return parameters.Max();
		}

		private static decimal? Min(IEnumerable<decimal> parameters)
		{
			if (parameters == null || parameters.Any() == false)
				return null;

			return parameters.Min();
		}

		private static decimal? Avg(IEnumerable<decimal> parameters)
		{
			if (parameters == null || parameters.Any() == false)
				return null;

			return parameters.Average();
		}

		/// <summary>
		/// Divides the first value by each later one in turn: 100, 4, 5 gives 25 and then 5. Any
		/// later zero makes the whole result null instead of throwing.
		/// </summary>
		private static decimal? Div(IEnumerable<decimal> parameters)
		{
			decimal? result;

			if (parameters == null || parameters.Any() == false)
				result = null;
			else
			{
				result = parameters.FirstOrDefault();

				foreach (var parameter in parameters.Skip(1))
				{
					if (parameter == decimal.Zero)
					{
						result = null;
						break;
					}

					result = result / parameter;
				}
			}

			return result;
		}

		/// <summary>
		/// Starts from one and multiplies in every value, so a single parameter returns itself.
		/// </summary>
		private static decimal? Mul(IEnumerable<decimal> parameters)
		{
			decimal result;

			if (parameters == null || parameters.Any() == false)
				return null;
			else
			{
				result = decimal.One;

				foreach (var parameter in parameters)
				{
					result *= parameter;
				}
			}

			return result;
		}

		private static decimal? Sum(IEnumerable<decimal> parameters)
		{
			if (parameters == null || parameters.Any() == false)
				return null;

			return parameters.Sum();
		}

		/// <summary>
		/// Subtracts each later value from the first: 10, 3, 2 gives 5.
		/// </summary>
		private static decimal? Sub(IEnumerable<decimal> parameters)
		{
			decimal result;

			if (parameters == null || parameters.Any() == false)
				return null;
			else
			{
				result = parameters.FirstOrDefault();

				foreach (var parameter in parameters.Skip(1))
				{
					result -= parameter;
				}
			}

			return result;

		}
	}
}
