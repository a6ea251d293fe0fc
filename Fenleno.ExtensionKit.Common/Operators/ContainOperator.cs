/*
 * Implements the "contains" condition for each kind of typed value. Scalar values are converted to
 * their .NET type, turned into text and checked with an ordinal, case-sensitive substring test.
 * Single lookups are compared by id, and multi-select lookups by set inclusion.
 */
using System;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using ConvertToNetType = Fenleno.VAF.Helpers.Extensions.TypedValue.ConvertToNetType;

namespace Fenleno.ExtensionKit.Common.Operators
{
    public class ContainOperator : Operator
    {
        protected override bool CompareBooleans(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            // A null value, or one that converts to null, becomes an empty string; since every
            // string contains the empty string, an empty tv2 makes the result true whatever tv1
            // holds.
            var s1 = (tv1 == null ? null : ConvertToNetType.ToBool(tv1)?.ToString()) ?? string.Empty;
            var s2 = (tv2 == null ? null : ConvertToNetType.ToBool(tv2)?.ToString()) ?? string.Empty;

            // Booleans format as "True" or "False", so apart from the empty case this acts as an
            // equality test.
            return s1.Contains(s2);
        }

        protected override bool CompareDates(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            // Date drops the time of day, so two values on the same day compare alike; the text
            // still uses the current culture's format.
            var s1 = (tv1 == null ? null : ConvertToNetType.ToDateTime(tv1)?.Date.ToString()) ?? string.Empty;
            var s2 = (tv2 == null ? null : ConvertToNetType.ToDateTime(tv2)?.Date.ToString()) ?? string.Empty;

            return s1.Contains(s2);
        }

        protected override bool CompareDecimals(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            // Numbers are matched as digit text: tv1 = 125 and tv2 = 25 gives
            // "125".Contains("25"), which is true.
            var s1 = (tv1 == null ? null : ConvertToNetType.ToFloat(tv1)?.ToString()) ?? string.Empty;
            var s2 = (tv2 == null ? null : ConvertToNetType.ToFloat(tv2)?.ToString()) ?? string.Empty;

            return s1.Contains(s2);
        }

        protected override bool CompareIntegers(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            // Example: tv1 = 1234, tv2 = 23 gives true; tv1 = -5, tv2 = 5 also gives true because
            // the sign is only a leading character.
            var s1 = (tv1 == null ? null : ConvertToNetType.ToLong(tv1)?.ToString()) ?? string.Empty;
            var s2 = (tv2 == null ? null : ConvertToNetType.ToLong(tv2)?.ToString()) ?? string.Empty;

            return s1.Contains(s2);
        }

        protected override bool CompareStrings(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            var s1 = (tv1 == null ? null : ConvertToNetType.ToText(tv1)?.ToString()) ?? string.Empty;
            var s2 = (tv2 == null ? null : ConvertToNetType.ToText(tv2)?.ToString()) ?? string.Empty;

            return s1.Contains(s2);
        }

        protected override bool CompareTimes(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            // TimeSpan text is culture-invariant, such as "14:30:00", so tv2 = 30 minutes past
            // midnight ("00:30:00") does not match it.
            var s1 = (tv1 == null ? null : ConvertToNetType.ToDateTime(tv1)?.TimeOfDay.ToString()) ?? string.Empty;
            var s2 = (tv2 == null ? null : ConvertToNetType.ToDateTime(tv2)?.TimeOfDay.ToString()) ?? string.Empty;


            return s1.Contains(s2);
        }

        protected override bool CompareTimestamps(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            // Full date and time in current-culture text, so the result depends on that culture's
            // format.
            var s1 = (tv1 == null ? null : ConvertToNetType.ToDateTime(tv1)?.ToString()) ?? string.Empty;
            var s2 = (tv2 == null ? null : ConvertToNetType.ToDateTime(tv2)?.ToString()) ?? string.Empty;
            return s1.Contains(s2);
        }

        protected override bool CompareLookups(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            int? i1 = tv1?.GetLookupId();
            int? i2 = tv2?.GetLookupId();

            // Two null ids compare equal as nullable ints, so two missing lookups give true.
            return i1 == i2; //  we check both are equals
        }

        protected override bool CompareMultiselectLookups(MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            var ids1 = tv1?.GetLookupIds()?.ToList();
            var ids2 = tv2?.GetLookupIds()?.ToList();

            if (ids1 == null && ids2 == null)
            {
                return true; // Both are null, so equal
            }

            if (ids1 == null || ids2 == null)
            {
                return false; // One is null, the other is not, so not equal
            }

            // Check if one list is empty while the other isn't
            if (!ids1.Any() && ids2.Any() || ids1.Any() &&  !ids2.Any())
            {
                // With both lists empty this check passes, and the intersection test below then
                // gives 0 >= 0, which is true.
                return false; // One is empty, so sets are not equal
            }

            // Check that the intersection of the two lists contains all elements from ids2
            // This ensures ids1 contains all elements of ids2
            int intersectionCount = ids1.Intersect(ids2).Count();
            // Example: ids1 {1,2,3}, ids2 {2,3} gives intersection {2,3}, so 2 >= 2 is true; ids2
            // {2,4} gives {2}, so 1 >= 2 is false.
            return intersectionCount >= ids2.Count;
        }
    }
}
