/*
 * Inverts the "contained in" operator: each scalar and single-lookup comparison returns the
 * negation of the base result. Multi-select lookups are not simply negated but rerun the same null
 * and empty checks before testing for overlap, so two null lists and two empty lists both still
 * give true.
 */
using MFiles.VAF.Extensions.PropertyConditions;
using MFiles.VAF.Extensions.PropertyConditions.OperatorModifiers;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Operators
{
    /// <summary>
    /// "Is not contained in" operator.
    /// </summary>
    public class IsNotContainedInOperator
        : IsContainedInOperator
    {
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
            // Because the base treats a null tv1 as contained, a null tv1 makes each negated
            // scalar comparison false.
            return !base.CompareBooleans(tv1, tv2);
        }

        protected override bool CompareDates(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareDates(tv1, tv2);
        }

        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareDecimals(tv1, tv2);
        }

        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareIntegers(tv1, tv2);
        }

        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareStrings(tv1, tv2);
        }

        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareTimes(tv1, tv2);
        }

        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareTimestamps(tv1, tv2);
        }

        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareLookups(tv1, tv2);
        }

        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            List<int> tv1LookupIds = tv1?.GetLookupIds()?.ToList();
            List<int> tv2LookupIds = tv2?.GetLookupIds()?.ToList();

            if (tv1LookupIds == null && tv2LookupIds == null) return true;
            if (tv1LookupIds == null || tv2LookupIds == null) return false;
            // Exactly one null or exactly one empty list gives false here, as in the base, rather
            // than the inverse of the base result.
            if ((tv1LookupIds.Any() || tv2LookupIds.Any()) && (!tv1LookupIds.Any() || !tv2LookupIds.Any())) return false;

            // True only when the lists share no ID: tv1 [2] and tv2 [4,5] have an empty
            // intersection, so the result is true.
            return tv2LookupIds.Intersect(tv1LookupIds).Count() < 1;
        }
    }
}
