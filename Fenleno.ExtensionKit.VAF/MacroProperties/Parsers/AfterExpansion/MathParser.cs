/*
 * Evaluates a macro made of the opening token, an operator name, parenthesised arguments and the
 * closing token, and returns the result as text rounded to two decimal places. ParseExpression
 * checks the text with ContainsExpression and splits it with the Regex pattern. It maps group 1 to
 * an Operator, passes group 2 through ParseFunctionParams and then to Function, which turns the
 * arguments into decimals and dispatches on the operator. Bad syntax or an unknown operator throws
 * ArgumentException, while missing or non-numeric arguments give an empty string.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.VAF.Common.Functions.Numeric;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.AfterExpansion
{
    public class MathParser : AfterExpansionParser
    {
        /// <summary>
        /// Group 1 is matched against these member names case-insensitively, so "sum" and "SUM"
        /// both select Sum. The numbers only matter when an Operator is cast from an int before
        /// Function is called.
        /// </summary>
        public enum Operator
        {
            Sum = 0,
            Sub = 1,
            Mul = 2,
            Div = 3,
            Avg = 4,
            Min = 5,
            Max = 6,
            Percent = 7
        }

        /// <summary>
        /// ParseExpression reads group 1 as the operator name and group 2 as the argument text.
        /// Because (.*) is greedy, group 2 runs to the last ')' before the closing token.
        /// </summary>
        protected override string Regex => Parser.OpeningToken + AnyOfOperatorsRegex<Operator>() + @"\((.*)\)" + Parser.ClosingToken;

        public override string ParseExpression(string expression)
        {
            // Blank input is turned into null so that it fails the validity check below and
            // throws, instead of producing an empty result.
            if (string.IsNullOrWhiteSpace(expression))
            {
                expression = null;
            }

            var trimmedExpr = expression?.Trim();
            if (trimmedExpr == null || (!ContainsExpression(trimmedExpr)))
            {
                throw new ArgumentException("String " + expression + " is not a valid " + nameof(MathParser) +
                                            " expression.");
            }

            var parameters = new Regex(Regex ?? string.Empty).Match(trimmedExpr)
                .Groups;
            // The count includes group 0, so 3 means the pattern produced exactly the operator
            // group and the argument group.
            if (parameters.Count != 3)
            {
                throw new ArgumentException("String " + expression + " is not a valid " + nameof(MathParser) +
                                            " expression.");
            }

            if (!Enum.TryParse(parameters[1].Value, true, out Operator op))
            {
                throw new ArgumentException("String " + parameters[1].Value + " is not a valid " +
                                            nameof(MathParser) +
                                            " operator.");
            }

            var funcParams = ParseFunctionParams(parameters[2].Value);
            // An empty argument list is not an error; the macro just expands to an empty string.
            if (funcParams == null || funcParams.Any() == false)
            {
                return string.Empty;
            }

            var result = Function(op, funcParams);

            // Math.Round on a decimal uses banker's rounding by default, so 2.345 becomes 2.34 and
            // 2.355 becomes 2.36. ToString formats with the current culture's separator. A null
            // from Function, for example from a non-numeric argument, becomes an empty string.
            return result == null ? string.Empty : Math.Round(result.Value, 2).ToString();
        }

        public decimal? Function(Operator op, System.Collections.Generic.IEnumerable<string> strParams)
        {
            // Blank entries are dropped first. If any remaining entry is not a decimal, such as
            // "x" in [1, x], the whole call returns null rather than skipping that entry.
            var parameters = strParams?.Where(p => !string.IsNullOrWhiteSpace(p))
                .ToList() ?? new System.Collections.Generic.List<string>();
            if (parameters.Any(p => !decimal.TryParse(p, out _)))
            {
                return null;
            }

            var decParams = parameters.Select(p => string.IsNullOrWhiteSpace(p)
                    ? (decimal?) null
                    : decimal.Parse(p))
                .ToList();

            switch (op)
            {
                case Operator.Sum:
                    return new Sum().Calculate(decParams);
                case Operator.Sub:
                    return new Subtract().Calculate(decParams);
                case Operator.Mul:
                    return new Multiply().Calculate(decParams);
                case Operator.Div:
                    return new Divide().Calculate(decParams);
                case Operator.Avg:
                    return new Average().Calculate(decParams);
                case Operator.Min:
                    return Min(decParams);
                case Operator.Max:
                    return Max(decParams);
                case Operator.Percent:
                    return new Percent().Calculate(decParams);
            }

            // Reached only when op is not a defined member, for example a value cast from an int
            // outside 0 to 7.
            throw new ArgumentException($"{op} is not a supported {nameof(MathParser)} operator.");
        }

        /// <summary>
        /// Null entries are skipped, so [3, null, 7, 5] gives 7. When no values remain the result
        /// is null, which ParseExpression turns into an empty string.
        /// </summary>
        private static decimal? Max(System.Collections.Generic.IEnumerable<decimal?> parameters)
        {
            var parameterList = parameters?.Where(p => p.HasValue)
                .Select(p => p.Value)
                .ToList() ?? new System.Collections.Generic.List<decimal>();

            return parameterList.Any() == false ? (decimal?) null : parameterList.Max();
        }

        /// <summary>
        /// Same filtering as Max: [3, 7, 5] gives 3, and an empty list gives null.
        /// </summary>
        private static decimal? Min(System.Collections.Generic.IEnumerable<decimal?> parameters)
        {
            var parameterList = parameters?.Where(p => p.HasValue)
                .Select(p => p.Value)
                .ToList() ?? new System.Collections.Generic.List<decimal>();

            return parameterList.Any() == false ? (decimal?) null : parameterList.Min();
        }
    }
}
