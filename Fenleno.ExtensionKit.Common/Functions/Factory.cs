// The function factory that the property setters and math conditions use: TypedValueFunctionSetter.GetFunction and
// MathPropertyCondition call Factory.GetTextFunction/GetDateFunction/GetMathFunction/GetRegexFunction with the configured
// function and its parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Calendar;
using Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters;
using Fenleno.ExtensionKit.Common.Functions.Numeric;
using Fenleno.ExtensionKit.Common.Functions.Regex;
using Fenleno.ExtensionKit.Common.Functions.Text;

namespace Fenleno.ExtensionKit.Common.Functions
{
    /// <summary>Creates the configured function of each group; an unknown function throws.</summary>
    public static class Factory
    {
        public static IFunction GetTextFunction(TextFunctions function, TextFunctionParemeters parameters)
        {
            // A null parameter object gives a null separator, which is passed on as is; the regex
            // and date groups throw on null parameters instead.
            var separator = parameters?.Separator;
            switch (function)
            {
                case TextFunctions.Concatenate: return new Concatenate(separator);
                case TextFunctions.ToLower: return new ToLower(separator);
                case TextFunctions.ToUpper: return new ToUpper(separator);
                case TextFunctions.ToLowerInvariant: return new ToLowerInvariant(separator);
                case TextFunctions.ToUpperInvariant: return new ToUpperInvariant(separator);
                default: throw new Exception($"Unrecognized text function {function}.");
            }
        }

        public static IFunction GetRegexFunction(RegexFunctions function, RegexFunctionParemeters parameters)
        {
            if (parameters == null) throw new Exception("Parameters not configured.");
            switch (function)
            {
                // The third argument is fixed at 0, while the separator, pattern, match group and
                // start all come from configuration.
                case RegexFunctions.Extract: return new Extract(parameters.Separator, parameters.Regex, 0, parameters.MatchGroup, parameters.Start);
                default: throw new Exception($"Unrecognized regex function {function}.");
            }
        }

        /// <summary>
        /// Both public overloads ignore their parameters and differ only in parameter type, so
        /// either configuration shape yields the same function for a given enum value.
        /// </summary>
        public static IFunction GetMathFunction(NumericFunctions function, NumericFunctionParameters parameters) => GetMathFunction(function);

        public static IFunction GetMathFunction(NumericFunctions function, IEnumerable<NumericFunctionParameterExt> parameters) => GetMathFunction(function);

        private static IFunction GetMathFunction(NumericFunctions function)
        {
            switch (function)
            {
                case NumericFunctions.Sum: return new Sum();
                case NumericFunctions.Subtract: return new Subtract();
                case NumericFunctions.Multiply: return new Multiply();
                case NumericFunctions.Divide: return new Divide();
                case NumericFunctions.Average: return new Average();
                case NumericFunctions.Percent: return new Percent();
                default: throw new Exception($"Unrecognized math function {function}.");
            }
        }

        /// <summary>With ExcludeNonWorking, days are counted over working days only (the parameters' non-working days).</summary>
        public static IFunction GetDateFunction(DateFunctions function, DateFunctionParameters parameters, Vault vault)
        {
            if (parameters == null) throw new Exception("Parameters not configured.");
            // The non-working-day list is read once, when the function is built, and the AddDays
            // lambda captures it. It stays null unless ExcludeNonWorking is set, which makes
            // AddDays fall back to plain calendar days.
            var nonWorking = parameters.ExcludeNonWorking ? parameters.GetNonWorkingDays()?.ToList() : null;
            switch (function)
            {
                case DateFunctions.AddHours: return new DateAdd((d, n) => d.AddHours(n));
                // Only AddDays consults non-working days; hours, months and years shift by the
                // calendar alone.
                case DateFunctions.AddDays: return new DateAdd((d, n) => AddDays(d, n, nonWorking, vault));
                case DateFunctions.AddMonths: return new DateAdd((d, n) => d.AddMonths(n));
                case DateFunctions.AddYears: return new DateAdd((d, n) => d.AddYears(n));
                default: throw new Exception($"Unrecognized date function {function}.");
            }
        }

        /// <summary>
        /// Walks one calendar day at a time and counts a step only when no configured non-working
        /// day matches the new date. For example, Friday plus 1, with Saturday and Sunday matching,
        /// passes both weekend days without counting and returns Monday.
        /// </summary>
        private static DateTime AddDays(DateTime date, int days, List<NonWorkingDay> nonWorking, Vault vault)
        {
            // With no non-working days, plain calendar addition is used, which handles negative
            // and zero counts directly.
            if (nonWorking == null || nonWorking.Count == 0)
                return date.AddDays(days);
            // Negative counts walk backwards. A count of 0 skips the loop and returns the start
            // date unchanged, even if it is a non-working day.
            var step = days < 0 ? -1 : 1;
            for (var left = Math.Abs(days); left > 0;)
            {
                // The date moves before the test, so the start date itself is never checked or
                // counted.
                date = date.AddDays(step);
                // Null entries in the list are ignored, and the loop ends only after the required
                // number of non-matching dates.
                if (!nonWorking.Any(d => d != null && d.DateMatches(vault, date)))
                    left--;
            }
            return date;
        }
    }
}
