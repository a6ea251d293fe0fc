/*
 * Evaluates a quoted ternary comparison of the form 'a' op 'b' ? 'c' : 'd' between the parser's
 * tokens and returns the chosen branch without its quotes. ParseExpression checks the text with
 * ContainsExpression, then runs five patterns that each isolate one part by requiring the rest of
 * the form around it. ConditionSatisfied maps the operator onto a three-way comparison from
 * Compare. Compare uses the first type, in the order bool, long, decimal, DateTime, that both
 * operands parse as.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{
    public class TernaryOperatorParser : AfterExpansionParser
    {
        protected string[] Operators => new string[] { "!=", ">=", "<=", ">", "<", "=" };


        /// <summary>
        /// Each operator gets its own group and all are joined with a bar, giving
        /// ((!=)|(&gt;=)|(&lt;=)|(&gt;)|(&lt;)|(=)); none of these characters need escaping.
        /// </summary>
        private string OperatorsRegex =>
            "(" + string.Join("|", Operators.Select(op => "(" + op + ")")) + ")";

        /// <summary>
        /// One quoted operand with optional whitespace around it; the greedy .* lets backtracking
        /// decide which quote ends the operand.
        /// </summary>
        protected string ElementRegex => @"(\s)*'.*'(\s)*";


        protected override string Regex =>
            Parser.OpeningToken + ElementRegex + OperatorsRegex +
               ElementRegex + @"\?" + ElementRegex + ":" + ElementRegex + Parser.ClosingToken;

        /// <summary>
        /// The five part patterns share one layout: the text before the wanted part goes into
        /// PositiveLookBehind and the text after it into PositiveLookAhead. The match Value is then
        /// the part alone, still carrying quotes and whitespace that are trimmed later.
        /// </summary>
        protected string CondFirstPartRegex =>
            PositiveLookBehind(Parser.OpeningToken) + ElementRegex +
                PositiveLookAhead(OperatorsRegex + ElementRegex + @"\?" + ElementRegex + ":" +
                    ElementRegex + Parser.ClosingToken);

        protected string CondOperatorRegex =>
            PositiveLookBehind(Parser.OpeningToken + ElementRegex) + OperatorsRegex +
                PositiveLookAhead(ElementRegex + @"\?" + ElementRegex + ":" +
                    ElementRegex + Parser.ClosingToken);

        protected string CondSecondPartRegex =>
            PositiveLookBehind(Parser.OpeningToken + ElementRegex + OperatorsRegex)
                + ElementRegex + PositiveLookAhead(@"\?" + ElementRegex + ":" + ElementRegex +
                    Parser.ClosingToken);

        protected string TrueExpressionRegex =>
            PositiveLookBehind(Parser.OpeningToken + ElementRegex + OperatorsRegex +
                ElementRegex + @"\?") + ElementRegex + PositiveLookAhead(":" + ElementRegex +
                    Parser.ClosingToken);

        protected string FalseExpressionRegex =>
            PositiveLookBehind(Parser.OpeningToken + ElementRegex + OperatorsRegex +
                ElementRegex + @"\?" + ElementRegex + ":") + ElementRegex +
                PositiveLookAhead(Parser.ClosingToken);

        /// <summary>
        /// rule and vault are not used; the result depends only on the expression text.
        /// </summary>
        public override string ParseExpression(AutoPropertyRule rule, string expression, MFilesAPI.Vault vault = null)
        {
            var exp = expression?.Trim();
            if (exp == null || !ContainsExpression(exp))
            {
                throw new ArgumentException(
                    "String " + expression + " is not a valid TernaryOperatorParser expression.");
            }

            var cond1 = System.Text.RegularExpressions.Regex.Match(expression, CondFirstPartRegex);
            var op = System.Text.RegularExpressions.Regex.Match(expression, CondOperatorRegex);
            var cond2 = System.Text.RegularExpressions.Regex.Match(expression, CondSecondPartRegex);

            var trueExpr = System.Text.RegularExpressions.Regex.Match(expression, TrueExpressionRegex);
            var falseExpr = System.Text.RegularExpressions.Regex.Match(expression, FalseExpressionRegex);

            if (!cond1.Success || !op.Success || !cond2.Success || !trueExpr.Success || !falseExpr.Success)
            {
                throw new ArgumentException(
                    "String " + expression + " is not a valid TernaryOperatorParser expression.");
            }

            // Example: for '5' >= '10' ? 'big' : 'small', both operands parse as long and 5
            // compared with 10 gives -1. So >= is false and small is returned, whereas a string
            // comparison would put 5 after 10.
            return ConditionSatisfied(cond1.Value, cond2.Value, op.Value)
                ? trueExpr.Value.Trim().Trim('\'')
                : falseExpr.Value.Trim().Trim('\'');
        }


        /// <summary>
        /// The operator reaching this method comes from OperatorsRegex, so the final throw only
        /// triggers for text outside those six operators.
        /// </summary>
        private static bool ConditionSatisfied(string first, string second, string op)
        {
            // Try parsing other possible types, determine the result of comparison when finding proper type
            var trimmedOp = op.Trim();
            var result = 0;

            first = first.Trim().Trim('\'');
            second = second.Trim().Trim('\'');

            result = Compare(first, second);

            if (trimmedOp == "!=")
            {
                return result != 0;
            }

            // Depending on operator result value, determine result
            if (trimmedOp == ">=") { return result >= 0; }
            if (trimmedOp == "<=") { return result <= 0; }
            if (trimmedOp == ">") { return result > 0; }
            if (trimmedOp == "<") { return result < 0; }
            if (trimmedOp == "=")  { return result == 0; }

            throw new ArgumentException("Invalid operator: " + trimmedOp);
        }

        /// <summary>
        /// A pair where only one side parses as a type moves on to the next type. For example, True
        /// and false compare as booleans (1), and 2 against 1.5 fails long and compares as decimal
        /// (1). Text fitting no type falls back to String.CompareTo, which uses the current
        /// culture.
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

            // decimal.TryParse and DateTime.TryParse use the current culture, so decimal
            // separators and date formats follow the process settings.
            if (DecimalOperand.Compare(val1, val2, out result))
            {
                return result;
            }

            if (DateTimeOperand.Compare(val1, val2, out result))
            {
                return result;
            }

            return val1.CompareTo(val2);
        }


        /// <summary>
        /// A private wrapper type to handle comparison semantics lifted from the <see cref="long"/> type.
        /// </summary>
        private static class NumericOperand
        {
            public static bool Compare(string val1, string val2, out int result)
            {
                // The -1 written on failure is never read, because Compare uses result only when
                // the method returns true.
                result = -1;

                if (!long.TryParse(val1, out var val1Value) || !long.TryParse(val2, out var val2Value))
                    return false;

                result = val1Value.CompareTo(val2Value);

                return true;
            }
        }

        /// <summary>
        /// A private wrapper type to handle comparison semantics lifted from the <see cref="decimal"/> type.
        /// </summary>
        private static class DecimalOperand
        {
            public static bool Compare(string val1, string val2, out int result)
            {
                result = -1;

                if (!decimal.TryParse(val1, out var val1Value) || !decimal.TryParse(val2, out var val2Value))
                    return false;

                result = val1Value.CompareTo(val2Value);

                return true;
            }
        }

        /// <summary>
        /// A private wrapper type to handle comparison semantics lifted from the <see cref="bool"/>
        /// type.
        /// </summary>
        private static class BoolOperand
        {
            public static bool Compare(string val1, string val2, out int result)
            {
                result = -1;

                if (!bool.TryParse(val1, out var val1Value) || !bool.TryParse(val2, out var val2Value))
                    return false;

                result = val1Value.CompareTo(val2Value);

                return true;
            }
        }

        /// <summary>
        /// A private wrapper type to handle comparison semantics lifted from the <see cref="DateTime"/> type.
        /// </summary>
        private static class DateTimeOperand
        {
            public static bool Compare(string val1, string val2, out int result)
            {
                result = -1;

                if (!DateTime.TryParse(val1, out var val1Value) || !DateTime.TryParse(val2, out var val2Value))
                    return false;

                result = val1Value.CompareTo(val2Value);

                return true;
            }
        }
    }
}
