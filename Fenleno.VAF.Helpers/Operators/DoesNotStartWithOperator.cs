using MFilesAPI;
using System;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.VAF.Helpers.Helpers;

namespace Fenleno.VAF.Helpers.Operators
{
    /// <summary>
    /// Compare nets types if the first net type doesn't start with the second net type.
    /// Strings: !value1.StartWith(value2)
    /// Booleans: !value1.StartWith(value2)
    /// Date/Timestamp/Time: !value1.Date.StartWith(value2.Date)
    /// Decimals/Integers: !value1.StartWith(value2)
    /// Values with NoValue will have an empty String "" value assigned to it.
    /// </summary>
    public class DoesNotStartWithOperator : StartWithOperator
    {
        /// <inheritdoc />
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
            // Every override here negates the matching start-with comparison of the base operator,
            // so null and empty rules flip with it.
            return !base.CompareBooleans(tv1, tv2);
        }

        /// <inheritdoc />
        protected override bool CompareDates(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareDates(tv1, tv2);
        }

        /// <inheritdoc />
        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareDecimals(tv1, tv2);
        }

        /// <inheritdoc />
        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareIntegers(tv1, tv2);
        }

        /// <inheritdoc />
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareStrings(tv1, tv2);
        }

        /// <inheritdoc />
        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareTimes(tv1,tv2);
        }

        /// <inheritdoc />
        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2)
        {
            return !base.CompareTimestamps(tv1,tv2);
        }

        /// <inheritdoc />
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            // The result depends on how the base operator matches single lookups, since only its
            // answer is negated.
            return !base.CompareLookups(tv1, tv2);
        }

        /// <inheritdoc />
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            // This is a plain negation of the base rule, unlike the does-not-contain operator,
            // which has its own rule.
            return !base.CompareMultiselectLookups(tv1, tv2);
        }
    }
}
