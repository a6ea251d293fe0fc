/*
 * Implements a regular-expression match for Operator. In every method the second value's text is
 * the pattern and the first value, rendered as text, is the input, with a null side read as an
 * empty string. The data types differ only in how the first value becomes text, so a pattern must
 * match that rendering, and an empty pattern matches any input. A new Regex is built on each call,
 * and a pattern that is not valid regex syntax throws ArgumentException from its constructor.
 */
using MFilesAPI;
using System.Text.RegularExpressions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Operators
{
    public class MatchesRegexOperator : Operator
    {
        /// <summary>
        /// Both lookup kinds are matched against GetValueAsUnlocalizedText, not ToText as used for
        /// strings.
        /// </summary>
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2) =>
            new Regex((tv2 == null ? null : tv2.ToText()) ?? string.Empty).IsMatch((tv1 == null ? null : tv1.GetValueAsUnlocalizedText()) ?? string.Empty);

        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2) =>
            new Regex((tv2 == null ? null : tv2.ToText()) ?? string.Empty).IsMatch((tv1 == null ? null : tv1.GetValueAsUnlocalizedText()) ?? string.Empty);

        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2) =>
            new Regex((tv2 == null ? null : tv2.ToText()) ?? string.Empty).IsMatch((tv1 == null ? null : tv1.ToText()) ?? string.Empty);

        /// <summary>
        /// Booleans become "True" or "False" through bool.ToString, so a case-sensitive pattern
        /// such as ^true$ does not match.
        /// </summary>
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2) =>
            new Regex((tv2 == null ? null : tv2.ToText()) ?? string.Empty).IsMatch(((tv1 == null ? null : tv1.ToBool())?.ToString()) ?? string.Empty);

        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2) =>
            new Regex((tv2 == null ? null : tv2.ToText()) ?? string.Empty).IsMatch(((tv1 == null ? null : tv1.ToLong())?.ToString()) ?? string.Empty);

        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2) =>
            new Regex((tv2 == null ? null : tv2.ToText()) ?? string.Empty).IsMatch(((tv1 == null ? null : tv1.ToFloat())?.ToString()) ?? string.Empty);

        /// <summary>
        /// Only the date part is kept, but DateTime.ToString still appends a midnight time and
        /// follows the current culture's format, so patterns must allow for both.
        /// </summary>
        protected override bool CompareDates(TypedValue tv1, TypedValue tv2) =>
            new Regex((tv2 == null ? null : tv2.ToText()) ?? string.Empty).IsMatch(((tv1 == null ? null : tv1.ToDateTime())?.Date.ToString()) ?? string.Empty);

        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2) =>
            new Regex((tv2 == null ? null : tv2.ToText()) ?? string.Empty).IsMatch(((tv1 == null ? null : tv1.ToDateTime())?.ToString()) ?? string.Empty);

        /// <summary>
        /// Times are matched against the TimeSpan rendering of the time of day, for example
        /// 14:30:00.
        /// </summary>
        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2) =>
            new Regex((tv2 == null ? null : tv2.ToText()) ?? string.Empty).IsMatch(((tv1 == null ? null : tv1.ToDateTime())?.TimeOfDay.ToString()) ?? string.Empty);

    }
}
