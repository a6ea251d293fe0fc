/*
 * Evaluates a conditional macro of the form 'a' op 'b' ? 'x' : 'y' between the opening and closing
 * tokens, and returns the chosen branch with its spaces and single quotes removed. ParseExpression
 * first validates the whole text. It then runs five patterns that each wrap one segment in
 * lookbehind and lookahead, so every match value is just that segment: left operand, operator,
 * right operand, true branch or false branch. ConditionSatisfied compares the operands through
 * Compare, which tries bool, long, decimal and DateTime parsing before falling back to string
 * comparison. Malformed input throws ArgumentException.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.AfterExpansion
{
    public class TernaryOperatorParser : AfterExpansionParser
    {
        /// <summary>
        /// Regex alternation tries its options left to right, so the two-character operators are
        /// listed before the single characters they begin with.
        /// </summary>
        protected string[] Operators => new[]
        {
            "!=",
            ">=",
            "<=",
            ">",
            "<",
            "="
        };

        /// <summary>
        /// Each operator gets its own group inside one outer group, as in ((!=)|(&gt;=)|...|(=)).
        /// None of these characters needs escaping in a regex.
        /// </summary>
        private string OperatorsRegex => "(" + string.Join("|", Operators.Select(op => "(" + op + ")")) + ")";

        /// <summary>
        /// A single-quoted operand with optional surrounding whitespace. The greedy .* stretches to
        /// the last quote that still lets the rest of the pattern match.
        /// </summary>
        protected string ElementRegex => @"(\s)*'.*'(\s)*";

        /// <summary>
        /// The complete form. Each part pattern below repeats it but leaves only one segment
        /// outside the lookarounds.
        /// </summary>
        protected override string Regex => Parser.OpeningToken + ElementRegex + OperatorsRegex + ElementRegex + @"\?" +
                                           ElementRegex + ":" + ElementRegex + Parser.ClosingToken;

        /// <summary>
        /// Lookbehind and lookahead consume nothing, so the Match value is only the left operand
        /// with its quotes and spaces. .NET supports the variable-length lookbehind these part
        /// patterns rely on.
        /// </summary>
        protected string CondFirstPartRegex => PositiveLookBehind(Parser.OpeningToken) + ElementRegex +
                                               PositiveLookAhead(OperatorsRegex + ElementRegex + @"\?" + ElementRegex +
                                                                 ":" + ElementRegex +
                                                                 Parser.ClosingToken);

        protected string CondOperatorRegex => PositiveLookBehind(Parser.OpeningToken + ElementRegex) + OperatorsRegex +
                                              PositiveLookAhead(ElementRegex + @"\?" + ElementRegex + ":" +
                                                                ElementRegex + Parser.ClosingToken);

        protected string CondSecondPartRegex => PositiveLookBehind(Parser.OpeningToken + ElementRegex + OperatorsRegex) +
                                                ElementRegex +
                                                PositiveLookAhead(@"\?" + ElementRegex + ":" + ElementRegex + Parser.ClosingToken);

        protected string TrueExpressionRegex => PositiveLookBehind(Parser.OpeningToken + ElementRegex + OperatorsRegex + ElementRegex + @"\?") +
                                                ElementRegex +
                                                PositiveLookAhead(":" + ElementRegex + Parser.ClosingToken);

        protected string FalseExpressionRegex => PositiveLookBehind(
                                                     Parser.OpeningToken + ElementRegex + OperatorsRegex + ElementRegex + @"\?" + ElementRegex +
                                                     ":") +
                                                 ElementRegex + PositiveLookAhead(Parser.ClosingToken);

        public override string ParseExpression(string expression)
        {
            // Blank input becomes null so the check below rejects it.
            if (string.IsNullOrWhiteSpace(expression))
            {
                expression = null;
            }

            var trimmedExpr = expression?.Trim();
            if (trimmedExpr == null || (!ContainsExpression(trimmedExpr)))
            {
                throw new ArgumentException("String " + expression + " is not a valid " + nameof(TernaryOperatorParser) +
                                            " expression.");
            }

            // Each match pulls out one segment. All five are required, so a missing branch or
            // operator throws instead of falling back to a default.
            var conditionFirst = System.Text.RegularExpressions.Regex.Match(expression, CondFirstPartRegex);
            var conditionOp = System.Text.RegularExpressions.Regex.Match(expression, CondOperatorRegex);
            var conditionSecond = System.Text.RegularExpressions.Regex.Match(expression, CondSecondPartRegex);
            var trueExpression = System.Text.RegularExpressions.Regex.Match(expression, TrueExpressionRegex);
            var falseExpression = System.Text.RegularExpressions.Regex.Match(expression, FalseExpressionRegex);
            if (!conditionFirst.Success || conditionOp.Success == false || conditionSecond.Success == false ||
                trueExpression.Success == false || falseExpression.Success == false)
            {
                throw new ArgumentException("String " + expression + " is not a valid " + nameof(TernaryOperatorParser) +
                                            " expression.");
            }

            // Trim('\'') strips every leading and trailing single quote, so the quotes never reach
            // the caller.
            return ConditionSatisfied(conditionFirst.Value, conditionSecond.Value, conditionOp.Value)
                ? trueExpression.Value.Trim().Trim('\'')
                : falseExpression.Value.Trim().Trim('\'');
        }

        /// <summary>
        /// Operands are stripped the same way as the branches, so " '5' " compares as 5. The final
        /// throw is reachable only if op is not one of the six listed operators.
        /// </summary>
        private static bool ConditionSatisfied(string first, string second, string op)
        {
            int result;

            op = op.Trim();
            first = first.Trim().Trim('\'');
            second = second.Trim().Trim('\'');

            // One three-way result serves every operator. For example, Compare("10", "9") is
            // positive, so ">", ">=" and "!=" are true.
            result = Compare(first, second);

            if (op == "!=")
            {
                return result != 0;
            }

            if (op == ">=")
            {
                return result >= 0;
            }

            if (op == "<=")
            {
                return result <= 0;
            }

            if (op == ">")
            {
                return result > 0;
            }

            if (op == "<")
            {
                return result < 0;
            }

            if (op == "=")
            {
                return result == 0;
            }

            throw new ArgumentException("Invalid operator: " + op);
        }

        /// <summary>
        /// A type is chosen only when both values parse as it. "10" against "9" compares as numbers
        /// (10 &gt; 9), whereas as text "10" would sort first. "True" equals "true" because bool
        /// parsing ignores case. "1.5" against "2" fails the long parse and is compared as
        /// decimals.
        /// </summary>
        private static int Compare(string val1, string val2)
        {
            int result;

            if (BoolOperand.Compare(val1, val2, out result))
            {
                return result;
            }

            if (NumericOperand.Compare(val1, val2, out result))
            {
                return result;
            }

            if (DecimalOperand.Compare(val1, val2, out result))
            {
                return result;
            }

            if (DateTimeOperand.Compare(val1, val2, out result))
            {
                return result;
            }

            // Mixed or unparsed operands, such as "5" and "abc", are compared with the
            // culture-sensitive string comparison.
            return val1.CompareTo(val2);
        }

        /// <summary>
        /// Each operand helper returns false unless both strings parse. In that case result stays
        /// -1 and the caller moves on to the next type.
        /// </summary>
        private static class NumericOperand
        {
            public static bool Compare(string val1, string val2, out int result)
            {
                result = -1;

                // number2 needs a starting value because && may skip the second TryParse, and the
                // compiler would otherwise treat it as unassigned.
                long number1, number2 = 0;

                var parsedSuccess = long.TryParse(val1, out number1) && long.TryParse(val2, out number2);
                if (parsedSuccess)
                {
                    result = number1.CompareTo(number2);
                }

                return parsedSuccess;
            }
        }

        private static class DecimalOperand
        {
            public static bool Compare(string val1, string val2, out int result)
            {
                result = -1;

                decimal number1, number2 = decimal.Zero;

                // Catches fractions and integers beyond the range of long; parsing follows the
                // current culture's number format.
                var parsedSuccess = decimal.TryParse(val1, out number1) && decimal.TryParse(val2, out number2);
                if (parsedSuccess)
                {
                    result = number1.CompareTo(number2);
                }

                return parsedSuccess;
            }
        }

        private static class BoolOperand
        {
            public static bool Compare(string val1, string val2, out int result)
            {
                result = -1;

                bool bool1, bool2 = false;

                var parsedSuccess = bool.TryParse(val1, out bool1) && bool.TryParse(val2, out bool2);
                if (parsedSuccess)
                {
                    // bool.CompareTo orders false before true, so "false" < "true".
                    result = bool1.CompareTo(bool2);
                }

                return parsedSuccess;
            }
        }

        private static class DateTimeOperand
        {
            public static bool Compare(string val1, string val2, out int result)
            {
                result = -1;

                DateTime date1, date2 = default(DateTime);

                // DateTime.TryParse follows the current culture, so whether a day-first or
                // month-first date parses depends on that culture.
                var parsedSuccess = DateTime.TryParse(val1, out date1) && DateTime.TryParse(val2, out date2);
                if (parsedSuccess)
                {
                    result = date1.CompareTo(date2);
                }

                return parsedSuccess;
            }
        }
    }
}
