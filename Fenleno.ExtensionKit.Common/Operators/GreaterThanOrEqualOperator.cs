/*
 * Decides whether the first typed value is greater than or equal to the second. Scalar kinds
 * accept a non-negative result from the CompareAs helpers. Lookups compare IDs numerically, and
 * multiselect lookups compare selection counts. Unlike GreaterThanOperator, two missing lookups
 * count as a match here, in line with EqualOperator.
 */
using MFilesAPI;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Operators
{
    public class GreaterThanOrEqualOperator : Operator
    {
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsStrings(tv2) >= 0;
        }

        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsBooleans(tv2) >= 0;
        }

        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsIntegers(tv2) >= 0;
        }

        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsDecimals(tv2) >= 0;
        }

        protected override bool CompareDates(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsDates(tv2) >= 0;
        }

        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsTimestamps(tv2) >= 0;
        }

        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsTimes(tv2) >= 0;
        }

        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            var lookupId1 = tv1?.GetLookupId();
            var lookupId2 = tv2?.GetLookupId();

            // Two missing values count as equal, so the "or equal" part holds; a single missing
            // side cannot be ordered and gives false.
            if (lookupId1 is null && lookupId2 is null)
                return true;

            if (lookupId1 is null || lookupId2 is null)
                return false;

            return lookupId1 >= lookupId2;
        }

        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            var list1 = tv1?.GetLookupIds();
            var list2 = tv2?.GetLookupIds();

            if (list1 is null && list2 is null)
                return true;

            if (list1 is null || list2 is null)
                return false;

            // Only the counts are compared, so selections of the same size always pass: {1}
            // against {7} is true even though no ID is shared.
            return list1.Count() >= list2.Count();
        }
    }
}
