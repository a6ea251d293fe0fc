/*
 * Inverts StartWithOperator for every value type: each override calls the base comparison of the
 * same kind and negates its result. This class has no matching rules of its own, so any change to
 * the base prefix logic carries straight over, inverted.
 */
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Operators
{
    public class DoesNotStartWithOperator : StartWithOperator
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
        /// Unlike DoesNotContainOperator, multiselect lookups are also a plain negation here, so
        /// whatever the base returns for missing or empty lists is flipped too.
        /// </summary>
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareMultiselectLookups(tv1, tv2);
        }
    }
}
