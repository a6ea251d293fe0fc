/*
 * Computes the distance between two dates written as DATEDIFF('first','second','unit') inside the
 * parser tokens, and returns it as a whole-number string. ParseExpression finds the three quoted
 * arguments with separate patterns and parses both dates. It then either counts working days
 * against the rule's non-working calendar or hands off to DateDiff, which uses YearsDiff and
 * MonthsDiff or plain TimeSpan arithmetic. Argument order never matters, so results are
 * non-negative.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{
    public class DateDiffParser : AfterExpansionParser
    {
        /// <summary>
        /// Fallback vault for non-working-day matching when ParseExpression is called without one.
        /// </summary>
        private readonly Vault _vault;

        public DateDiffParser(Vault vault)
        {
            _vault = vault;
        }

        protected string ElementRegex => @"(\s)*'.*'(\s)*";

        protected override string Regex => Parser.OpeningToken + @"DATEDIFF\(" + ElementRegex + "," + ElementRegex + "," + ElementRegex + @"\)" + Parser.ClosingToken;

        /// <summary>
        /// Each of these three patterns reuses the full DATEDIFF shape as context around one
        /// argument position, so the code below treats each match value as that single argument,
        /// quotes included.
        /// </summary>
        protected string FirstDateRegex => PositiveLookBehind(Parser.OpeningToken + @"DATEDIFF\(") + ElementRegex + PositiveLookAhead("," + ElementRegex + "," + ElementRegex + @"\)" + Parser.ClosingToken);

        protected string SecondDateRegex => PositiveLookBehind(Parser.OpeningToken + @"DATEDIFF\(" + ElementRegex + ",") + ElementRegex + PositiveLookAhead("," + ElementRegex + @"\)" + Parser.ClosingToken);

        protected string UnitRegex => PositiveLookBehind(Parser.OpeningToken + @"DATEDIFF\(" + ElementRegex + "," + ElementRegex + ",") + ElementRegex + PositiveLookAhead(@"\)" + Parser.ClosingToken);

        public override string ParseExpression(AutoPropertyRule rule, string expression, Vault vault = null)
        {
            if ((expression?.Trim()) is string expr)
                if (ContainsExpression(expr))
                {
                    var firstDateMatch = System.Text.RegularExpressions.Regex.Match(expression, FirstDateRegex);
                    var secondDateMatch = System.Text.RegularExpressions.Regex.Match(expression, SecondDateRegex);
                    var unitMatch = System.Text.RegularExpressions.Regex.Match(expression, UnitRegex);

                    // All three arguments must be found; a missing one counts as a malformed
                    // expression, not an empty result.
                    if ((!firstDateMatch.Success) || (secondDateMatch?.Success == false) || (unitMatch?.Success == false))
                        throw new ArgumentException($"String {expression} is not a valid DateDiffParser experssion.");

                    var rawFirstDate = firstDateMatch?.Value?.Trim(new[] { '\'' });

                    // An empty quoted date such as '' yields an empty result instead of an error.
                    if (string.IsNullOrWhiteSpace(rawFirstDate))
                        return string.Empty;

                    var rawSecondDate = secondDateMatch?.Value?.Trim(new[] { '\'' });

                    if (string.IsNullOrWhiteSpace(rawSecondDate))
                        return string.Empty;

                    DateTime firstDate;
                    try
                    {
                        // ParseDate strips quotes and spaces and calls DateTime.Parse, so accepted
                        // formats follow the current culture; a failure is rethrown as
                        // ArgumentException with the original as its inner exception.
                        firstDate = ParseDate(firstDateMatch.Value);
                    }
                    catch (Exception ex)
                    {
                        throw new ArgumentException($"String '{firstDateMatch}' is not a valid date.", ex);
                    }

                    DateTime secondDate;
                    try
                    {
                        secondDate = ParseDate(secondDateMatch.Value);
                    }
                    catch (Exception ex)
                    {
                        throw new ArgumentException($"String '{secondDateMatch.Value}' is not a valid date.", ex);
                    }

                    // With the rule's calendar, DAYS counts only the days that match no non-working day.
                    if (rule?.ExcludeNonWorking == true && rule.NonWorkingDays?.Any(d => d != null) == true && unitMatch.Value.ToUpper().Trim(new[] { '\'', ' ' }) == "DAYS")
                    {
                        var start = (firstDate < secondDate ? firstDate : secondDate).Date;
                        int days = Math.Abs((secondDate.Date - firstDate.Date).Days);
                        // Checks each day after the earlier date up to and including the later
                        // one, so the start day is never counted. A day is dropped when any
                        // non-null entry's DateMatches is true for it, and the passed vault is
                        // used before the constructor's. Friday to the next Monday gives days 3;
                        // with weekends non-working the result is 1.
                        return Enumerable.Range(1, days).Count(i => !rule.NonWorkingDays.Any(d => d != null && d.DateMatches(vault ?? _vault, start.AddDays(i)))).ToString();
                    }

                    int diff = DateDiff(firstDate, secondDate, unitMatch.Value);

                    return diff.ToString();
                }
            throw new ArgumentException($"String {expression} is not a valid DateDiff Parser experssion.");
        }

        public int DateDiff(DateTime dt1, DateTime dt2, string unit)
        {
            // Unit matching ignores case and surrounding quotes and spaces; a null or unknown unit
            // falls through to the exception.
            if (unit?.ToUpper() is string unitUp)
            {
                switch (unitUp.Trim(new[] { '\'', ' ' }))
                {
                    case "YEARS":
                        return YearsDiff(dt1, dt2);
                    case "MONTHS":
                        return MonthsDiff(dt1, dt2);
                    case "WEEKS":
                        // WEEKS, DAYS and HOURS take the absolute TimeSpan and truncate toward
                        // zero, so 10 days and 5 hours gives 1 week, 10 days or 245 hours.
                        return (int)Math.Abs((dt1 - dt2).TotalDays / 7);
                    case "DAYS":
                        return (int)Math.Abs((dt1 - dt2).TotalDays);
                    case "HOURS":
                        return (int)Math.Abs((dt1 - dt2).TotalHours);
                    default:
                        break;
                }
            }

            throw new ArgumentException($"String {unit} is not a valid DateDiff unit.");
        }

        /// <summary>
        /// Counts completed years: the year gap minus one, plus one once the end reaches the
        /// start's month and day. From March 15 to three years later on March 10 gives 2; on March
        /// 15 it gives 3.
        /// </summary>
        protected int YearsDiff(DateTime start, DateTime end)
        {
            if (end < start)
                return YearsDiff(end, start);

            int result = end.Year - start.Year - 1;

            if (end.Month > start.Month)
            {
                result++;
            }
            else
            {
                if (end.Month == start.Month)
                {
                    if (end.Day >= start.Day)
                        result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Whole years times 12, plus the month gap, minus one when the end day is before the start
        /// day. From May 20 to May 10 of the next year: YearsDiff is 0, equal months with an
        /// earlier day add 12, and the day check subtracts 1, giving 11.
        /// </summary>
        protected int MonthsDiff(DateTime start, DateTime end)
        {
            if (end < start)
                return MonthsDiff(end, start);

            int result = YearsDiff(start, end) * 12;

            if (start.Month < end.Month)
                result += end.Month - start.Month;
            else
            {
                if (start.Month > end.Month || end.Day < start.Day)
                    result += 12 + end.Month - start.Month;
            }

            if (end.Day < start.Day)
                result--;
            
            return result;
        }

        protected DateTime ParseDate(string input)
        {
            input = input?.Trim(new[] { '\'', ' ' }) ?? "";

            return DateTime.Parse(input);
        }
    }
}
