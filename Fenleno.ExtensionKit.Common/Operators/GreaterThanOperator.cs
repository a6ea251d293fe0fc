/*
 * Decides whether the first typed value is strictly greater than the second. Scalar kinds use the
 * CompareAs helpers and accept only a positive result. Lookups compare raw IDs numerically, and
 * multiselect lookups compare how many items are selected on each side.
 */
using MFilesAPI;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Operators
{
    public class GreaterThanOperator : Operator
    {
        /// <summary>
        /// A positive comparison result means tv1 sorts after tv2; a zero or negative result,
        /// including equal values, gives false.
        /// </summary>
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsStrings(tv2) > 0;
        }

        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsBooleans(tv2) > 0;
        }

        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsIntegers(tv2) > 0;
        }

        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsDecimals(tv2) > 0;
        }

        protected override bool CompareDates(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsDates(tv2) > 0;
        }

        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsTimestamps(tv2) > 0;
        }

        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2)
        {
            return tv1.CompareAsTimes(tv2) > 0;
        }

        /// <summary>
        /// Two missing lookups return false since neither is greater, and one missing returns
        /// false.
        /// </summary>
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            var lookupId1 = tv1?.GetLookupId();
            var lookupId2 = tv2?.GetLookupId();

            if (lookupId1 is null && lookupId2 is null)
                return false;

            if (lookupId1 is null || lookupId2 is null)
                return false;

            // Both IDs are known at this point, so this orders by ID number: 12 is greater than 7,
            // whatever objects the two IDs refer to.
            return lookupId1 > lookupId2;
        }

        /// <summary>
        /// Compares only the number of selected items, not their IDs: {1,2,3} is greater than
        /// {9,10}. Both missing gives false.
        /// </summary>
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            var list1 = tv1?.GetLookupIds();
            var list2 = tv2?.GetLookupIds();

            if (list1 is null && list2 is null)
                return false;

            if (list1 is null || list2 is null)
                return false;

            // Both lists are non-null at this point, so an empty list counts as zero: {} against
            // {} is false, and {5} against {} is true.
            return list1.Count() > list2.Count();
        }
    }
}
