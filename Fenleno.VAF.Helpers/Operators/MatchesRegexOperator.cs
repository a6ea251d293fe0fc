using Fenleno.VAF.Helpers.Extensions.TypedValue;
using MFilesAPI;
using System;
using System.Text.RegularExpressions;
using Fenleno.VAF.Helpers.Constants;

namespace Fenleno.VAF.Helpers.Operators
{
    /// <summary>
    /// Represents a "matches regular expression" operator for V.A.F. (Visual Application Framework) views.
    /// </summary>
    /// <remarks>
    /// This class inherits from <see cref="Operator"/> and provides type-specific implementations
    /// of the comparison operation against M-Files typed values using regular expressions.
    /// Each supported data type is first converted to its text representation, and the resulting
    /// string is matched against the regex pattern provided by the right-hand side value.
    /// Supports string, Boolean, integer/real, floating point, date, timestamp, time, lookup and
    /// multi-select lookup values; missing values are treated as empty strings before matching.
    /// </remarks>
    public class MatchesRegexOperator : Operator
    {
        /// <summary>
        /// Determines whether the unlocalized text value of <paramref name="tv1"/> matches the regular expression
        /// pattern in <paramref name="tv2"/>.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value, converted to text and matched by the regex.</param>
        /// <param name="tv2">The right-hand side typed value, converted to text and used as the regex pattern.</param>
        /// <returns>
        /// Returns <c>true</c> if the text of <paramref name="tv1"/> matches the regex pattern in <paramref name="tv2"/>;
        /// otherwise, <c>false</c>. Null text representations are treated as empty strings.
        /// </returns>
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            // The lookup side is matched as unlocalized text, while the pattern side uses ToText.
            // The two operands may therefore be rendered differently.
            var v1 = tv1?.GetValueAsUnlocalizedText() ?? string.Empty;
            // An empty pattern matches every input, so a missing right-hand value makes this
            // method return true.
            var v2 = tv2?.ToText() ?? string.Empty;
            // The right-hand value is compiled as a pattern, so an invalid pattern throws
            // ArgumentException instead of returning false. If a match exceeds
            // Defaults.RegexTimeout, it throws RegexMatchTimeoutException. A new Regex is built on
            // every call, so nothing is cached between comparisons.
            return new Regex(v2, RegexOptions.None, Defaults.RegexTimeout).IsMatch(v1);
        }

        /// <summary>
        /// Determines whether the unlocalized text value of <paramref name="tv1"/> matches the regular expression
        /// pattern in <paramref name="tv2"/>.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value, converted to text and matched by the regex.</param>
        /// <param name="tv2">The right-hand side typed value, converted to text and used as the regex pattern.</param>
        /// <returns>
        /// Returns <c>true</c> if the text of <paramref name="tv1"/> matches the regex pattern in <paramref name="tv2"/>;
        /// otherwise, <c>false</c>. Null text representations are treated as empty strings.
        /// </returns>
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            // The whole multi-select value is matched as a single unlocalized string, not item by
            // item. A pattern therefore sees all selected items at once.
            var v1 = tv1?.GetValueAsUnlocalizedText() ?? string.Empty;
            var v2 = tv2?.ToText() ?? string.Empty;
            // Like the other overrides, this throws on an invalid pattern or a timeout. IsMatch
            // searches for the pattern anywhere in the text unless the pattern is anchored with ^
            // and $.
            return new Regex(v2, RegexOptions.None, Defaults.RegexTimeout).IsMatch(v1);
        }

        /// <summary>
        /// Determines whether the text value of <paramref name="tv1"/> matches the regular expression
        /// pattern in <paramref name="tv2"/> after both are converted to .NET text.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value, converted to text and matched by the regex.</param>
        /// <param name="tv2">The right-hand side typed value, converted to text and used as the regex pattern.</param>
        /// <returns>
        /// Returns <c>true</c> if the converted text of <paramref name="tv1"/> matches the regex pattern
        /// in <paramref name="tv2"/>; otherwise, <c>false</c>. Null conversions are treated as empty strings.
        /// </returns>
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2)
        {
            // Both sides go through ToText. A missing value on either side becomes an empty
            // string, so an empty pattern matches any text.
            var v1 = tv1?.ToText() ?? string.Empty;
            var v2 = tv2?.ToText() ?? string.Empty;
            return new Regex(v2, RegexOptions.None, Defaults.RegexTimeout).IsMatch(v1);
        }

        /// <summary>
        /// Determines whether the Boolean value of <paramref name="tv1"/>, converted to its string
        /// representation via <see cref="bool.ToString()"/>, matches the regular expression pattern
        /// in <paramref name="tv2"/>.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value, converted to a Boolean and then to text.</param>
        /// <param name="tv2">The right-hand side typed value, converted to text and used as the regex pattern.</param>
        /// <returns>
        /// Returns <c>true</c> if the string form of the Boolean value of <paramref name="tv1"/> matches
        /// the regex pattern in <paramref name="tv2"/>; otherwise, <c>false</c>. Null Boolean values and
        /// null text conversions are treated as empty strings.
        /// </returns>
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
            // bool.ToString gives "True" or "False" with a capital letter. RegexOptions.None is
            // case-sensitive, so a pattern "true" does not match.
            var v1 = tv1?.ToBool()?.ToString() ?? string.Empty;
            var v2 = tv2?.ToText() ?? string.Empty;
            return new Regex(v2, RegexOptions.None, Defaults.RegexTimeout).IsMatch(v1);
        }

        /// <summary>
        /// Determines whether the integer value of <paramref name="tv1"/>, converted to its string
        /// representation via <see cref="long.ToString()"/>, matches the regular expression pattern
        /// in <paramref name="tv2"/>.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value, converted to a 64-bit integer and then to text.</param>
        /// <param name="tv2">The right-hand side typed value, converted to text and used as the regex pattern.</param>
        /// <returns>
        /// Returns <c>true</c> if the string form of the integer value of <paramref name="tv1"/> matches
        /// the regex pattern in <paramref name="tv2"/>; otherwise, <c>false</c>. Null integer values and
        /// null text conversions are treated as empty strings.
        /// </returns>
        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2)
        {
            // long.ToString uses the current culture, so a negative value is written with that
            // culture's negative sign.
            var v1 = tv1?.ToLong()?.ToString() ?? string.Empty;
            var v2 = tv2?.ToText() ?? string.Empty;
            return new Regex(v2, RegexOptions.None, Defaults.RegexTimeout).IsMatch(v1);
        }

        /// <summary>
        /// Determines whether the floating point value of <paramref name="tv1"/>, converted to its string
        /// representation via <see cref="float.ToString()"/>, matches the regular expression pattern
        /// in <paramref name="tv2"/>.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value, converted to a single-precision float and then to text.</param>
        /// <param name="tv2">The right-hand side typed value, converted to text and used as the regex pattern.</param>
        /// <returns>
        /// Returns <c>true</c> if the string form of the floating point value of <paramref name="tv1"/>
        /// matches the regex pattern in <paramref name="tv2"/>; otherwise, <c>false</c>. Null floating
        /// point values and null text conversions are treated as empty strings.
        /// </returns>
        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2)
        {
            // The value is narrowed to float before formatting. On .NET Framework, float.ToString
            // prints about seven significant digits in the current culture's format, so 1234567.89
            // can appear as "1234568". The decimal separator may be a comma.
            var v1 = tv1?.ToFloat()?.ToString() ?? string.Empty;
            var v2 = tv2?.ToText() ?? string.Empty;
            return new Regex(v2, RegexOptions.None, Defaults.RegexTimeout).IsMatch(v1);
        }

        /// <summary>
        /// Determines whether the date part of the <see cref="DateTime"/> value extracted from
        /// <paramref name="tv1"/> matches the regular expression pattern in <paramref name="tv2"/>.
        /// Only the date component (time-of-day is ignored) is converted to text.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value, converted to a DateTime, then to its date
        /// (without time) and to text.</param>
        /// <param name="tv2">The right-hand side typed value, converted to text and used as the regex pattern.</param>
        /// <returns>
        /// Returns <c>true</c> if the text of the date portion of <paramref name="tv1"/> matches the regex
        /// pattern in <paramref name="tv2"/>; otherwise, <c>false</c>. Null DateTime values and null text
        /// conversions are treated as empty strings.
        /// </returns>
        protected override bool CompareDates(TypedValue tv1, TypedValue tv2)
        {
            // Date keeps a time part of midnight, and DateTime.ToString prints it in the current
            // culture. Patterns must therefore allow for a trailing time and a culture-specific
            // date order.
            var v1 = tv1?.ToDateTime()?.Date.ToString() ?? string.Empty;
            var v2 = tv2?.ToText() ?? string.Empty;
            return new Regex(v2, RegexOptions.None, Defaults.RegexTimeout).IsMatch(v1);
        }

        /// <summary>
        /// Determines whether the timestamp value of <paramref name="tv1"/>, converted to its string
        /// representation via <see cref="DateTime.ToString()"/>, matches the regular expression pattern
        /// in <paramref name="tv2"/>. The entire timestamp (date and time) is included in the comparison.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value, converted to a DateTime and then to text.</param>
        /// <param name="tv2">The right-hand side typed value, converted to text and used as the regex pattern.</param>
        /// <returns>
        /// Returns <c>true</c> if the string form of the timestamp value of <paramref name="tv1"/> matches
        /// the regex pattern in <paramref name="tv2"/>; otherwise, <c>false</c>. Null DateTime values and
        /// null text conversions are treated as empty strings.
        /// </returns>
        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2)
        {
            // The full date and time are formatted in the current culture, so the same value
            // yields different text on servers with different regional settings.
            var v1 = tv1?.ToDateTime()?.ToString() ?? string.Empty;
            var v2 = tv2?.ToText() ?? string.Empty;
            return new Regex(v2, RegexOptions.None, Defaults.RegexTimeout).IsMatch(v1);
        }

        /// <summary>
        /// Determines whether the time-of-day portion of the <see cref="DateTime"/> value extracted
        /// from <paramref name="tv1"/> matches the regular expression pattern in <paramref name="tv2"/>.
        /// Only the time component (<see cref="DateTime.Date"/> is ignored) is converted to text.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value, converted to a DateTime, then to its
        /// time-of-day via <see cref="DateTime.TimeOfDay"/>, and then to text.</param>
        /// <param name="tv2">The right-hand side typed value, converted to text and used as the regex pattern.</param>
        /// <returns>
        /// Returns <c>true</c> if the text of the time-of-day portion of <paramref name="tv1"/> matches the
        /// regex pattern in <paramref name="tv2"/>; otherwise, <c>false</c>. Null DateTime values and null
        /// text conversions are treated as empty strings.
        /// </returns>
        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2)
        {
            // TimeSpan.ToString gives "hh:mm:ss", plus fractional seconds when they are non-zero.
            // For example, 09:05:00 becomes "09:05:00", independent of culture.
            var v1 = tv1?.ToDateTime()?.TimeOfDay.ToString() ?? string.Empty;
            var v2 = tv2?.ToText() ?? string.Empty;
            return new Regex(v2, RegexOptions.None, Defaults.RegexTimeout).IsMatch(v1);
        }
    }
}
