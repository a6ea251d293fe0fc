/*
 * Implements "not equal" as the exact negation of EqualOperator for each data type by reusing its
 * per-type rules, so any change to an equality rule changes this operator as well.
 */
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Operators
{
    public class NotEqualOperator : EqualOperator
    {
        /// <summary>
        /// Negation covers only what reaches these methods. Operator.Compare still returns true for
        /// two null values and false for types with no common type, before any override is called.
        /// </summary>
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2) => !base.CompareLookups(tv1, tv2);

        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2) => !base.CompareMultiselectLookups(tv1, tv2);

        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2) => !base.CompareStrings(tv1, tv2);

        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2) => !base.CompareBooleans(tv1, tv2);

        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2) => !base.CompareIntegers(tv1, tv2);

        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2) => !base.CompareDecimals(tv1, tv2);

        protected override bool CompareDates(TypedValue tv1, TypedValue tv2) => !base.CompareDates(tv1, tv2);

        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2) => !base.CompareTimestamps(tv1, tv2);

        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2) => !base.CompareTimes(tv1, tv2);
    }
}
