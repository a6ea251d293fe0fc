/*
 * Implements "not one of" by negating every comparison of OneOfOperator, covering the scalar kinds
 * it inherits from ContainOperator as well as its lookup overrides. Since each result is simply
 * inverted, the null and empty cases flip too.
 */
using MFiles.VAF.Extensions.PropertyConditions;
using MFiles.VAF.Extensions.PropertyConditions.OperatorModifiers;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Operators
{
    /// <summary>
    /// "Not one of" operator.
    /// </summary>
    public class NotOneOfOperator
        : OneOfOperator
    {
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareStrings(tv1, tv2);
        }

        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareBooleans(tv1, tv2);
        }

        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareIntegers(tv1, tv2);
        }

        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareDecimals(tv1, tv2);
        }

        protected override bool CompareDates(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareDates(tv1, tv2);
        }

        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareTimestamps(tv1, tv2);
        }

        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareTimes(tv1, tv2);
        }

        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareLookups(tv1, tv2);
        }

        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            // Unlike IsNotContainedInOperator, the multi-select case is a plain negation, so two
            // null or two empty lists give false, and exactly one null or one empty list gives
            // true.
            return !base.CompareMultiselectLookups(tv1, tv2);
        }
    }
}
