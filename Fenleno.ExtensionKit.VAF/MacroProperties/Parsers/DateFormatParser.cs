/*
 * Expands the NOW, TODAY and DATE macros into formatted date text. After the token check,
 * RemoveTokens is expected to leave the keyword first, and the branches pick the macro by that
 * prefix. Any text inside the parentheses is taken as a .NET format mask and used to format the
 * current time, today's date or a parsed date.
 */
using System;
using System.Text.RegularExpressions;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers
{
    public class DateFormatParser : AfterExpansionParser
    {
        public DateFormatParser() : base()
        {
        }

        /// <summary>
        /// Five accepted forms: DATE with two quoted arguments, and NOW or TODAY either bare or
        /// followed by a parenthesised mask.
        /// </summary>
        protected override string Regex => @"(" + Parser.OpeningToken + @"DATE\('.*','.*'\)" + Parser.ClosingToken + @")|"
            + "(" + Parser.OpeningToken + @"NOW" + Parser.ClosingToken + @")|(" + Parser.OpeningToken + @"TODAY" + Parser.ClosingToken + @")|"
            + "(" + Parser.OpeningToken + @"NOW\(.*\)" + Parser.ClosingToken + @")|"
            + "(" + Parser.OpeningToken + @"TODAY\(.*\)" + Parser.ClosingToken + ")";

        public override string ParseExpression(string expression)
        {
            if ((expression?.Trim()) is string expr)
                if (ContainsExpression(expr))
                {
                    expr = RemoveTokens(expr);

                    if (expr.StartsWith("NOW"))
                    {
                        var formatMask = expr.Substring("NOW".Length)?.Trim().TrimStart(new[] { '(' }).TrimEnd(new[] { ')' });

                        // Without a mask, NOW uses the culture's default date-and-time text while
                        // TODAY uses the short date only.
                        if (string.IsNullOrWhiteSpace(formatMask))
                            return DateTime.Now.ToString();

                        return DateTime.Now.ToString(formatMask);
                    }

                    if (expr.StartsWith("TODAY"))
                    {
                        var formatMask = expr.Substring("TODAY".Length)?.Trim().TrimStart(new[] { '(' }).TrimEnd(new[] { ')' });

                        if (string.IsNullOrWhiteSpace(formatMask))
                            return DateTime.Today.ToShortDateString();

                        return DateTime.Today.ToString(formatMask);
                    }

                    if (expr.StartsWith("DATE"))
                    {
                        var formatString = expr?.Substring("DATE".Length)?.TrimStart(new[] { '(' })?.TrimEnd(new[] { ')' })?.Trim();

                        if (string.IsNullOrWhiteSpace(formatString))
                            return string.Empty;

                        // Splitting on commas requires exactly two parts, so a date or mask that
                        // contains a comma yields an empty result rather than an error.
                        var split = formatString.Split(new[] { ',' });

                        if (split.Length != 2)
                            return string.Empty;

                        var dateStr = split[0].Trim(new[] { '\'' });
                        var maskStr = split[1].Trim(new[] { '\'' });

                        // An unparseable date also gives an empty string, but the mask goes
                        // straight to DateTime.ToString, so a malformed mask can throw
                        // FormatException.
                        if (DateTime.TryParse(dateStr, out DateTime dateTime))
                            return dateTime.ToString(maskStr);

                        return string.Empty;
                    }

                    throw new ArgumentException($"String {expression} is not a valid DateParser experssion.");
                }
            throw new ArgumentException($"String {expression} is not a valid DateParser experssion.");
        }
    }
}
