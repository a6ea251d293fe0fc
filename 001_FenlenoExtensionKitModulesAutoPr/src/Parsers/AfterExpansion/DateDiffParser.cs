// DATEDIFF parser of part 001 (AutoPropertiesParsers creates it with the vault), on this folder's AfterExpansionParser
// (007 MacroProperties/Parsers/DateDiffParser.cs is the older copy); with the rule's ExcludeNonWorking, DAYS counts
// only working days.
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Calendar;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{
    /// <summary>
    /// Resolves &lt;&lt;DATEDIFF('first','second','YEARS|MONTHS|WEEKS|DAYS|HOURS')&gt;&gt;: the whole-unit distance
    /// between the dates, whatever their order.
    /// </summary>
    public class DateDiffParser : AfterExpansionParser
    {
        private readonly Vault _vault;

        protected string FunctionName => "DATEDIFF";

        protected override string Regex => Parser.OpeningToken + FunctionName + "\\(.*\\)" + Parser.ClosingToken;

        public DateDiffParser(Vault vault)
        {
            _vault = vault;
        }

        public override string ParseExpression(AutoPropertyRule rule, string expression, Vault vault = null)
        {
            string[] funcParams = GetThreeFunctionParameters(expression, FunctionName, "DateDiff");

            // An empty first or second date yields an empty result instead of an exception.
            if (string.IsNullOrWhiteSpace(funcParams[0]) || string.IsNullOrWhiteSpace(funcParams[1]))
                return string.Empty;
            if (!DateTime.TryParse(funcParams[0].Trim(), out var first))
                throw new ArgumentException($"String '{funcParams[0]}' is not a valid date.");
            if (!DateTime.TryParse(funcParams[1].Trim(), out var second))
                throw new ArgumentException($"String '{funcParams[1]}' is not a valid date.");

            var nonWorking = rule?.ExcludeNonWorking == true ? rule.NonWorkingDays?.Where(d => d != null).ToList() : null;
            return DateDiff(first, second, funcParams[2], nonWorking, vault ?? _vault).ToString();
        }

        public int DateDiff(DateTime dt1, DateTime dt2, string unit, IList<NonWorkingDay> nonWorkingDays = null, Vault vault = null)
        {
            switch (unit?.Trim(new[] { '\'', ' ' }).ToUpperInvariant())
            {
                case "YEARS": return YearsDiff(dt1, dt2);
                case "MONTHS": return MonthsDiff(dt1, dt2);
                case "WEEKS": return (int)Math.Abs((dt1 - dt2).TotalDays / 7);
                case "DAYS":
                    if (nonWorkingDays == null || !nonWorkingDays.Any())
                        return (int)Math.Abs((dt1 - dt2).TotalDays);
                    var start = (dt1 < dt2 ? dt1 : dt2).Date;
                    var end = (dt1 < dt2 ? dt2 : dt1).Date;
                    int count = 0;
                    for (var d = start.AddDays(1); d <= end; d = d.AddDays(1))
                        if (!nonWorkingDays.Any(n => n.DateMatches(vault, d)))
                            count++;
                    return count;
                case "HOURS": return (int)Math.Abs((dt1 - dt2).TotalHours);
                default: throw new ArgumentException($"String {unit} is not a valid DateDiff unit.");
            }
        }

        /// <summary>
        /// Completed years. Example: 2020-03-15 to 2023-03-14 gives 2, to 2023-03-15 gives 3.
        /// </summary>
        protected int YearsDiff(DateTime start, DateTime end)
        {
            if (end < start) return YearsDiff(end, start);
            int result = end.Year - start.Year - 1;
            if (end.Month > start.Month || (end.Month == start.Month && end.Day >= start.Day))
                result++;
            return result;
        }

        /// <summary>
        /// Completed months. Example: 2020-05-20 to 2021-05-10 gives 11.
        /// </summary>
        protected int MonthsDiff(DateTime start, DateTime end)
        {
            if (end < start) return MonthsDiff(end, start);
            int months = (end.Year - start.Year) * 12 + end.Month - start.Month;
            if (end.Day < start.Day) months--;
            return months;
        }
    }
}
