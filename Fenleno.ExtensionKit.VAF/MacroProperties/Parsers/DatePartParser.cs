/*
 * Expands YEAR, MONTH, DAY, HOUR, MINUTE or SECOND, bare or with a parenthesised date, into that
 * date component as a number. The pattern is built from the Operators enum, and the branches
 * select by keyword prefix. TryParseDate supplies the date: the current time when no argument is
 * given, or null, and so an empty result, when the argument cannot be parsed.
 */
using System;
using System.Text.RegularExpressions;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers
{
    public class DatePartParser : AfterExpansionParser
    {
        public DatePartParser() : base()
        {
        }

        /// <summary>
        /// Either a bare operator name, or an operator name followed by a parenthesised argument.
        /// </summary>
        protected override string Regex => @"(" + Parser.OpeningToken + AnyOfOperatorsRegex<Operators>() + Parser.ClosingToken + ")|"
            + "(" + Parser.OpeningToken + AnyOfOperatorsRegex<Operators>() + @"(\(.*\))" + Parser.ClosingToken + ")";

        public override string ParseExpression(string expression)
        {
            if ((expression?.Trim()) is string expr)
                if (ContainsExpression(expr))
                {
                    expr = RemoveTokens(expr);

                    if (expr.StartsWith("YEAR"))
                    {
                        return TryParseDate(expr.Substring("YEAR".Length))?.Year.ToString() ?? string.Empty;
                    }

                    if (expr.StartsWith("MONTH"))
                    {
                        return TryParseDate(expr.Substring("MONTH".Length))?.Month.ToString() ?? string.Empty;
                    }

                    if (expr.StartsWith("DAY"))
                    {
                        return TryParseDate(expr.Substring("DAY".Length))?.Day.ToString() ?? string.Empty;
                    }

                    if (expr.StartsWith("HOUR"))
                    {
                        return TryParseDate(expr.Substring("HOUR".Length))?.Hour.ToString() ?? string.Empty;
                    }

                    if (expr.StartsWith("MINUTE"))
                    {
                        return TryParseDate(expr.Substring("MINUTE".Length))?.Minute.ToString() ?? string.Empty;
                    }

                    if (expr.StartsWith("SECOND"))
                    {
                        return TryParseDate(expr.Substring("SECOND".Length))?.Second.ToString() ?? string.Empty;
                    }

                    throw new ArgumentException($"String {expression} is not a valid DatePartParser experssion.");
                }
            throw new ArgumentException($"String {expression} is not a valid DatePartParser experssion.");
        }

        private static DateTime? TryParseDate(string dateStr)
        {
            // An empty argument means now, so a bare YEAR expands to the current year.
            if (string.IsNullOrWhiteSpace(dateStr))
                return DateTime.Now;

            // Strips every leading '(' and trailing ')' and parses using the current culture's
            // rules.
            if (DateTime.TryParse(dateStr.TrimStart(new[] { '(' }).TrimEnd(new[] { ')' }), out DateTime dateTime))
                return dateTime;

            return null;
        }

        /// <summary>
        /// The regex is generated from these names, so a new member also needs a branch in
        /// ParseExpression, or its expressions reach the exception.
        /// </summary>
        public enum Operators
        {
            YEAR,
            MONTH,
            DAY,
            HOUR,
            MINUTE,
            SECOND,
        }
    }
}
