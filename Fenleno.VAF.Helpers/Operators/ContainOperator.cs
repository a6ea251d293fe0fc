using MFilesAPI;
using System;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.VAF.Helpers.Helpers;

namespace Fenleno.VAF.Helpers.Operators
{
    /// <summary>
    /// Compare nets types if the first net type contains the second net type.
    /// Strings: value1.Contains(value2)
    /// Booleans: value1.Contains(value2)
    /// Date/Timestamp/Time: value1.Date.Contains(value2.Date)
    /// Decimals/Integers: value1.Contains(value2)
    /// Values with NoValue will have an empty String "" value assigned to it.
    /// </summary>
    public class ContainOperator : Operator
    {
        /// <inheritdoc />
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
            // A missing value or a failed conversion becomes an empty string, and every string
            // contains the empty string, so an empty second value always matches.
            var text1 = tv1?.ToBool()?.ToString() ?? string.Empty;
            var text2 = tv2?.ToBool()?.ToString() ?? string.Empty;
            return text1.Contains(text2);
        }

        /// <inheritdoc />
        protected override bool CompareDates(TypedValue tv1, TypedValue tv2)
        {
            // Only the date part is kept, but it is formatted with the current culture, so the
            // match depends on the server's date format.
            var text1 = tv1?.ToDateTime()?.Date.ToString() ?? string.Empty;
            var text2 = tv2?.ToDateTime()?.Date.ToString() ?? string.Empty;
            return text1.Contains(text2);
        }

        /// <inheritdoc />
        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2)
        {
            // The float text uses the current culture, so "1.5" may become "1,5" and a substring
            // such as "5" matches 15 as well as 0.5.
            var text1 = tv1?.ToFloat()?.ToString() ?? string.Empty;
            var text2 = tv2?.ToFloat()?.ToString() ?? string.Empty;
            return text1.Contains(text2);
        }

        /// <inheritdoc />
        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2)
        {
            // This is a text match on digits, not a numeric one: 1234 contains 23 and 12 contains
            // 1.
            var text1 = tv1?.ToLong()?.ToString() ?? string.Empty;
            var text2 = tv2?.ToLong()?.ToString() ?? string.Empty;
            return text1.Contains(text2);
        }

        /// <inheritdoc />
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2)
        {
            var text1 = tv1?.ToText() ?? string.Empty;
            var text2 = tv2?.ToText() ?? string.Empty;
            return text1.Contains(text2);
        }

        /// <inheritdoc />
        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2)
        {
            // TimeOfDay formats as hh:mm:ss, so a second value of 10:30:00 matches any first time
            // at that same moment only.
            var text1 = tv1?.ToDateTime()?.TimeOfDay.ToString() ?? string.Empty;
            var text2 = tv2?.ToDateTime()?.TimeOfDay.ToString() ?? string.Empty;
            return text1.Contains(text2);
        }

        /// <inheritdoc />
        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2)
        {
            var text1 = tv1?.ToDateTime()?.ToString() ?? string.Empty;
            var text2 = tv2?.ToDateTime()?.ToString() ?? string.Empty;
            return text1.Contains(text2);
        }

        /// <inheritdoc />
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            // For a single lookup, contains means the same ID, and two missing IDs also count as a
            // match.
            var id1 = tv1?.GetLookupId();
            var id2 = tv2?.GetLookupId();

            // Compare if IDs match
            return id1 == id2;
        }

        /// <inheritdoc />
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            // Each list is built once so that the intersect and the count below enumerate the same
            // values.
            var ids1 = tv1?.GetLookupIds()?.ToList();
            var ids2 = tv2?.GetLookupIds()?.ToList();

            // Turn off 'never' warning for count
            // ReSharper disable once AssignNullToNotNullAttribute
            if (ids1 == null && ids2 == null) return true;
            // ReSharper disable once AssignNullToNotNullAttribute
            if (ids1 == null || ids2 == null) return false;

            // Combine the lists and compare the count
            var count = ids1?.Intersect(ids2).Count();


            // True when every distinct ID of the second list occurs in the first; an empty second
            // list always matches. Example: {1,2,3} and {2,3} give 2 >= 2.
            return count >= ids2.Count;
        }
    
    }
}
