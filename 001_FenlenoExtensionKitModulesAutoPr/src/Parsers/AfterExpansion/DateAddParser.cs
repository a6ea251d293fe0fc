// DATEADD parser of part 001 (AutoPropertiesParsers creates it with the vault), on this folder's AfterExpansionParser
// (007 MacroProperties/Parsers/AfterExpansion/DateAddParser.cs is the older copy); with the rule's ExcludeNonWorking,
// DAYS and WEEKS skip the rule's non-working days (NonWorkingDay.DateMatches needs the vault).
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Calendar;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{
    /// <summary>
    /// Resolves &lt;&lt;DATEADD('date','value','YEARS|MONTHS|WEEKS|DAYS|HOURS')&gt;&gt;.
    /// </summary>
    public class DateAddParser : AfterExpansionParser
    {
        private readonly Vault _vault;

        protected string FunctionName => "DATEADD";

        protected override string Regex => Parser.OpeningToken + FunctionName + "\\(.*\\)" + Parser.ClosingToken;

        public DateAddParser(Vault vault)
        {
            _vault = vault;
        }

        public override string ParseExpression(AutoPropertyRule rule, string expression, Vault vault = null)
        {
            string[] funcParams = GetThreeFunctionParameters(expression, FunctionName, "DateAdd");

            string dateString = funcParams[0], valueString = funcParams[1], unit = funcParams[2]?.Trim().ToUpperInvariant();
            if (string.IsNullOrWhiteSpace(dateString) || string.IsNullOrWhiteSpace(valueString))
                return string.Empty;
            if (!DateTime.TryParse(dateString, out DateTime dt))
                throw new ArgumentException($"String '{dateString}' is not a valid date.");
            if (!int.TryParse(valueString, out int value))
                throw new ArgumentException($"String '{valueString}' is not a valid integer.");

            bool hasTimePart = dt.TimeOfDay != TimeSpan.Zero || dateString.Contains("T") || dateString.Contains("@");
            var nonWorking = rule?.ExcludeNonWorking == true ? rule.NonWorkingDays?.Where(d => d != null).ToList() : null;
            var result = DateAdd(dt, value, unit, nonWorking, vault ?? _vault);
            return hasTimePart ? result.ToString() : result.ToShortDateString();
        }

        public DateTime DateAdd(DateTime dt, int value, string unit, IList<NonWorkingDay> nonWorkingDays = null, Vault vault = null)
        {
            switch (unit)
            {
                case "YEARS": return dt.AddYears(value);
                case "MONTHS": return dt.AddMonths(value);
                case "WEEKS": return AddDays(dt, value * 7, nonWorkingDays, vault);
                case "DAYS": return AddDays(dt, value, nonWorkingDays, vault);
                case "HOURS": return dt.AddHours(value);
                default: throw new ArgumentException($"String {unit} is not a valid DateAdd unit.");
            }
        }

        private static DateTime AddDays(DateTime dt, int days, IList<NonWorkingDay> nonWorkingDays, Vault vault)
        {
            if (nonWorkingDays == null || !nonWorkingDays.Any())
                return dt.AddDays(days);

            // Only working days count: each step moves on past days that match a non-working day.
            int step = days < 0 ? -1 : 1;
            for (int i = 0; i < Math.Abs(days); i++)
            {
                do { dt = dt.AddDays(step); }
                while (nonWorkingDays.Any(d => d.DateMatches(vault, dt)));
            }
            return dt;
        }
    }
}
