/*
 * Provides a "contained in" comparison for M-Files property values, where tv2 is the value
 * searched and tv1 the value looked for. Each scalar kind is converted to text on both sides and
 * tested with a substring check, so containment is textual, not numeric or calendar-based. Single
 * lookups match on equal IDs, and multi-select lookups match when tv2 holds the IDs of tv1.
 * IsNotContainedInOperator derives from this class and negates or replaces these overrides.
 */
using MFiles.VAF.Extensions.PropertyConditions;
using MFiles.VAF.Extensions.PropertyConditions.OperatorModifiers;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Operators
{
    /// <summary>
    /// "Is contained in" operator.
    /// </summary>
    public class IsContainedInOperator
        : Operator
    {
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
            // A null value, or one whose conversion yields null, becomes the empty string; since
            // every string contains the empty string, a missing tv1 makes the result true.
            return (tv2?.ToBool()?.ToString() ?? string.Empty)
            	.Contains(tv1?.ToBool()?.ToString() ?? string.Empty);
        }

        protected override bool CompareDates(TypedValue tv1, TypedValue tv2)
        {
            return (tv2?.ToDateTime()?.Date.ToString() ?? string.Empty)
            	.Contains(tv1?.ToDateTime()?.Date.ToString() ?? string.Empty);
        }

        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2)
        {
            return (tv2?.ToFloat()?.ToString() ?? string.Empty)
            	.Contains(tv1?.ToFloat()?.ToString() ?? string.Empty);
        }

        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2)
        {
            // Example: tv1 12 and tv2 3125 give "3125".Contains("12"), which is true.
            return (tv2?.ToLong()?.ToString() ?? string.Empty)
            	.Contains(tv1?.ToLong()?.ToString() ?? string.Empty);
        }

        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2)
        {
            return (tv2?.ToText()?.ToString() ?? string.Empty)
            	.Contains(tv1?.ToText()?.ToString() ?? string.Empty);
        }

        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2)
        {
            return (tv2?.ToDateTime()?.TimeOfDay.ToString() ?? string.Empty)
            	.Contains(tv1?.ToDateTime()?.TimeOfDay.ToString() ?? string.Empty);
        }

        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2)
        {
            return (tv2?.ToDateTime()?.ToString() ?? string.Empty)
            	.Contains(tv1?.ToDateTime()?.ToString() ?? string.Empty);
        }

        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            int? tv1LookupId = tv1?.GetLookupId();
            int? tv2LookupId = tv2?.GetLookupId();
            // Two nulls compare equal as int?, so a missing lookup on both sides counts as a
            // match.
            return tv1LookupId == tv2LookupId;
        }

        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            List<int> tv1LookupIds = tv1?.GetLookupIds()?.ToList();
            List<int> tv2LookupIds = tv2?.GetLookupIds()?.ToList();

            if (tv1LookupIds == null && tv2LookupIds == null) return true;
            if (tv1LookupIds == null || tv2LookupIds == null) return false;
            // Rejects the case where exactly one list is empty; two empty lists pass on and return
            // true because 0 >= 0.
            if ((tv1LookupIds.Any() || tv2LookupIds.Any()) && (!tv1LookupIds.Any() || !tv2LookupIds.Any())) return false;

            // Intersect yields distinct IDs, so for a tv1 list without repeats this is true when
            // every tv1 ID occurs in tv2: tv1 [3,7] and tv2 [3,7,9] share 2 IDs, and 2 >= 2.
            return tv2LookupIds.Intersect(tv1LookupIds).Count() >= tv1LookupIds.Count();
        }
    }
}
