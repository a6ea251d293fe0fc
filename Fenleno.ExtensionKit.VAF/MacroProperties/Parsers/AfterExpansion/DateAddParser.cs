using System;
using System.Linq;
using System.Text.RegularExpressions;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
using Fenleno.ExtensionKit.VAF.Common.Functions.Date;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{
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
            expression = expression?.Trim();

            if (expression is null || !ContainsExpression(expression))
            {
                throw new ArgumentException($"String {expression} is not a valid DateAdd Parser expression.");
            }

            string prefix = Parser.OpeningToken + FunctionName + "(";
            string postfix = Parser.OpeningToken + FunctionName + "()" + Parser.ClosingToken;

            // Cuts off the opening token, function name and "(" at the front, and the ")" and
            // closing token at the end. The length is the whole expression minus all fixed
            // characters, which is prefix length plus ")" plus the closing token.
            expression = expression.Substring(prefix.Length, expression.Length - postfix.Length).Trim();

            // Empty parameters are kept so that a blank date or amount still counts toward the
            // three required parameters and yields an empty string instead of an error.
            string[] funcParams = GetFunctionParameters(expression, false)?.ToArray();
            if (funcParams is null)
            {
                funcParams = new string[0];
            }

            if (funcParams.Length != 3)
            {
                throw new ArgumentException($"String {expression} is not a valid DateAdd Parser expression.");
            }

            string dateString = funcParams[0], valueString = funcParams[1], unit = funcParams[2];

            // Blank date or amount gives an empty result rather than an error, so unresolved
            // placeholders produce an empty field.
            if (string.IsNullOrWhiteSpace(dateString) || string.IsNullOrWhiteSpace(valueString))
            {
                return string.Empty;
            }

            if (!DateTime.TryParse(dateString, out DateTime dt))
            {
                throw new ArgumentException($"String '{dateString}' is not a valid date.");
            }

            if (!int.TryParse(valueString, out int value))
            {
                throw new ArgumentException($"String '{valueString}' is not a valid integer.");
            }

            // A date with a zero time of day still counts as timed when the text uses "T" or "@"
            // as a time marker, so "2024-01-01T00:00" keeps its time in the result.
            bool hasTimePart = dt.TimeOfDay != TimeSpan.Zero || dateString.Contains("T") || dateString.Contains("@");

            // With the rule's calendar, DAYS and WEEKS count only days that match no non-working day.
            if (rule?.ExcludeNonWorking == true && rule.NonWorkingDays?.Any(d => d != null) == true && (unit == "DAYS" || unit == "WEEKS"))
            {
                int days = unit == "WEEKS" ? value * 7 : value, step = days < 0 ? -1 : 1;
                for (int i = 0; i < Math.Abs(days); i++)
                {
                    do { dt = dt.AddDays(step); }
                    while (rule.NonWorkingDays.Any(d => d != null && d.DateMatches(vault ?? _vault, dt)));
                }
                return hasTimePart ? dt.ToString() : dt.ToShortDateString();
            }

            return DateAdd(dt, value, unit, hasTimePart);
        }

        /// <summary>
        /// Unit names are compared case-sensitively and must be upper case.
        /// </summary>
        public string DateAdd(DateTime dt, int value, string unit, bool hasTimePart)
        {
            DateTime? dateTime;

            if (unit == "YEARS")
            {
                dateTime = new DateAddYears().Add(dt, value);
            }
            else if (unit == "MONTHS")
            {
                dateTime = new DateAddMonths().Add(dt, value);
            }
            else if (unit == "WEEKS")
            {
                // Weeks are converted to days, so 2 weeks adds 14 days. A very large value can
                // overflow the multiplication.
                dateTime = new DateAddDays().Add(dt, value * 7);
            }
            else if (unit == "DAYS")
            {
                dateTime = new DateAddDays().Add(dt, value);
            }
            else if (unit == "HOURS")
            {
                dateTime = new DateAddHours().Add(dt, value);
            }
            else
            {
                throw new ArgumentException($"String {unit} is not a valid DateAdd unit.");
            }

            // Timed input is returned as a full date and time, and date-only input as a short
            // date, both formatted with the current culture.
            if (hasTimePart)
            {
                if (dateTime is null)
                {
                    return null;
                }
                return dateTime.GetValueOrDefault().ToString();
            }
            
            if (dateTime is null)
            {
                return null;
            }

            return dateTime.GetValueOrDefault().ToShortDateString();
        }
    }
}
