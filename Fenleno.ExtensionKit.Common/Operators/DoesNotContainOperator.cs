/*
 * Inverts the contains test inherited from ContainOperator for every value type by negating each
 * base comparison, so a match there becomes a non-match here. Multiselect lookups are the
 * exception: they use their own set logic instead of a negated base call, so changes to the base
 * multiselect comparison do not carry over to this class.
 */
using MFilesAPI;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Operators
{
    public class DoesNotContainOperator : ContainOperator
    {
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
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

        /// <summary>
        /// Returns true when both ID lists are null, both are empty, or they share no ID: {1,2}
        /// against {3} gives true, and {1,2} against {2} gives false. A null on one side, or an
        /// empty list against a non-empty one, gives false.
        /// </summary>
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            var list1 = tv1?.GetLookupIds()?.ToList();
            var list2 = tv2?.GetLookupIds()?.ToList();


            if (list1 == null && list2 == null)
                return true;

            if (list1 == null || list2 == null)
                return false;

            if (list1.Any() == false && list2.Any())
            {
                return false;
            }

            if (list1.Any() && list2.Any() == false)
            {
                return false;
            }

            return list1.Intersect(list2).Count() < 1;
        }
    }
}
