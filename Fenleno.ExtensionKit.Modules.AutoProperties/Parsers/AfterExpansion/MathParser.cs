using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
using Fenleno.ExtensionKit.Common.Functions.Numeric;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{

    /// <summary>
    /// Parser used to use math functions in the form [MATH(operator(params))]
    /// </summary>
    public class MathParser : AfterExpansionParser
    {

        #region Enums

        /// <summary>
        /// Supported operators
        /// </summary>
        public enum Operator
        {
            /// <summary>
            /// Addition
            /// </summary>
            Sum,

            /// <summary>
            /// Subtraction
            /// </summary>
            Sub,

            /// <summary>
            /// Multiplication
            /// </summary>
            Mul,

            /// <summary>
            /// Division
            /// </summary>
            Div,

            /// <summary>
            /// Average
            /// </summary>
            Avg,

            /// <summary>
            /// Minimum number
            /// </summary>
            Min,

            /// <summary>
            /// Maximum number
            /// </summary>
            Max,

            /// <summary>
            /// Percentage
            /// </summary>
            Percent
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get operator regex
        /// </summary>
        protected override string Regex
        {
            get
            {
                // Group 1 is the operator name and group 2 is the raw parameter text inside the
                // outermost parentheses.
                return OpeningToken + AnyOfOperatorsRegex<Operator>() + "\\((.*)\\)" + ClosingToken;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Use parser for specified operator in specified parameter
        /// </summary>
        /// <param name="rule">Rule</param>
        /// <param name="expression">Expression to parse</param>
        /// <param name="vault">M-Files vault reference</param>
        public override string ParseExpression(AutoPropertyRule rule, string expression, MFilesAPI.Vault vault = null)
        {
            // Verify and use expression
            var str = expression == null ? null : expression.Trim();
            if (str == null || !ContainsExpression(str)) throw new ArgumentException($"String {expression} is not a valid MathParser expression.");
            // There are exactly two capturing groups plus group 0, so a pattern with a different
            // number of groups is rejected just below.
            var groups = new Regex(Regex ?? string.Empty).Match(str).Groups;
            if (groups.Count != 3) throw new ArgumentException($"String {expression} is not a valid MathParser expression.");

            // Get operator
            if (!Enum.TryParse(groups[1].Value, true, out Operator op))
                throw new ArgumentException($"String {groups[1].Value} is not a valid MathParser operator.");

            // Get parameters
            var strParams = ParseFunctionParams(groups[2].Value);
            // Having no parameters yields an empty string rather than an exception.
            if (strParams == null || !strParams.Any()) return string.Empty;

            // Perform function
            var result = Function(op, strParams);

            // Return empty if null result
            if (!result.HasValue) return string.Empty;

            // Return numeric result rounded to two decimal places
            var rounded = decimal.Round(result.Value, 2);
            // decimal.Round rounds half to even and never adds trailing zeros. For example 2.345
            // becomes 2.34, 2.355 becomes 2.36, and 3 stays "3". The text uses the current
            // culture's decimal separator.
            return rounded.ToString();
        }

        /// <summary>
        /// Compute result of math function
        /// </summary>
        /// <param name="op">Operator</param>
        /// <param name="strParams">Parameters</param>
        public decimal? Function(Operator op, IEnumerable<string> strParams)
        {
            // Convert string parameters into list of decimals
            var filteredParams = (strParams ?? new List<string>())
                .Where(p => !string.IsNullOrWhiteSpace(p)).ToList() ?? new List<string>();
            // Blank parameters have already been dropped. A single non-numeric one makes the whole
            // result null, which the caller turns into an empty string, so "1;x;2" gives no result
            // at all. Parsing follows the current culture.
            if (filteredParams.Any(p => !decimal.TryParse(p, out var _)))
                return null;
            // Every remaining entry is known to parse at this point, so each item in the list has
            // a value.
            var parameters = filteredParams
                .Select(p => string.IsNullOrWhiteSpace(p) ? (decimal?)null : decimal.Parse(p))
                .ToList();

            // Return function result
            switch (op)
            {
                // Addition
                case Operator.Sum:
                    return new Sum().Calculate(parameters);

                // Subtraction
                case Operator.Sub:
                    return new Subtract().Calculate(parameters);

                // Multiplication
                case Operator.Mul:
                    return new Multiply().Calculate(parameters);

                // Division
                case Operator.Div:
                    return new Divide().Calculate(parameters);

                // Average
                case Operator.Avg:
                    return new Average().Calculate(parameters);

                // Minimum
                case Operator.Min:
                    // Min and Max are computed here rather than by a calculator class. Null
                    // entries are skipped.
                    return Min(parameters);

                // Maximum
                case Operator.Max:
                    return Max(parameters);

                // Percent
                case Operator.Percent:
                    return new Percent().Calculate(parameters);

                // Unsupported operator
                default:
                    throw new ArgumentException($"{op} is not a supported MathParser operator.");
            }
        }

        /// <summary>
        /// Get maximum element
        /// </summary>
        /// <param name="parameters">Parameter</param>
        private static decimal? Max(IEnumerable<decimal?> parameters)
        {
            var list = (parameters ?? new List<decimal?>()).Where(p => p.HasValue).Select(p => p.Value)
                .ToList() ?? new List<decimal>();
            // When no non-null values remain, the result is null, which the caller turns into an
            // empty string.
            return !list.Any() ? (decimal?)null : list.Max();
        }

        /// <summary>
        /// Get minimum element
        /// </summary>
        /// <param name="parameters">Parameter</param>
        private static decimal? Min(IEnumerable<decimal?> parameters)
        {
            var list = (parameters ?? new List<decimal?>()).Where(p => p.HasValue).Select(p => p.Value)
                .ToList() ?? new List<decimal>();
            return !list.Any() ? (decimal?)null : list.Min();
        }

        #endregion

    }

}
