/*
 * Implements the "less than or equal" test for Operator. Most types turn the three-way result from
 * TypedValueCompare into a bool with <= 0, so the first value passes when it sorts before or equal
 * to the second. Operator.Compare decides which of these methods runs from the values' common data
 * type. The two lookup kinds are ranked here directly instead of through the helper.
 */
using MFilesAPI;
using System;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Operators
{
    public class LessThanOrEqualOperator : Operator
    {
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsStrings(tv1, tv2) <= 0;

        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsBooleans(tv1, tv2) <= 0;

        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsIntegers(tv1, tv2) <= 0;

        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsDecimals(tv1, tv2) <= 0;

        protected override bool CompareDates(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsDates(tv1, tv2) <= 0;

        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsTimestamps(tv1, tv2) <= 0;

        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsTimes(tv1, tv2) <= 0;

        /// <summary>
        /// Single lookups are ordered by their numeric lookup ids, so ids 4 and 9 give true while 9
        /// and 4 give false. Two missing ids count as equal. A single missing id leaves the pair
        /// unordered and returns false.
        /// </summary>
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            var lookupId1 = tv1 == null ? (int?)null : tv1.GetLookupId();
            var lookupId2 = tv2 == null ? (int?)null : tv2.GetLookupId();

            if (lookupId1 == null && lookupId2 == null)
                return true;

            if ((lookupId1 == null) != (lookupId2 == null))
                return false;

            return lookupId1 <= lookupId2;
        }

        /// <summary>
        /// Multiselect lookups are ranked only by how many items each holds, not by which ids they
        /// contain, so {3, 7} against {1, 2, 9} gives 2 &lt;= 3, which is true.
        /// </summary>
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            var lookupIds1 = tv1 == null ? null : tv1.GetLookupIds();
            var lookupIds2 = tv2 == null ? null : tv2.GetLookupIds();

            if (lookupIds1 == null && lookupIds2 == null)
                return true;

            if ((lookupIds1 == null) != (lookupIds2 == null))
                return false;

            return lookupIds1.Count() <= lookupIds2.Count();
        }
    }
}
