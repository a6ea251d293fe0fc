using MFilesAPI;
using System;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.VAF.Helpers.Helpers;

namespace Fenleno.VAF.Helpers.Operators
{
    /// <summary>
    /// Compare nets types if the first net type doesn't contains the second net type.
    /// Strings: !value1.Contains(value2)
    /// Booleans: !value1.Contains(value2)
    /// Date/Timestamp/Time: !value1.Contains(value2)
    /// Decimals/Integers: !value1.Contains(value2)
    /// Values with NoValue will have an empty String "" value assigned to it.
    /// </summary>
    public class DoesNotContainOperator : ContainOperator
    {
        /// <inheritdoc />
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
            // Plain negation of the base match, so two missing values, which contain each other,
            // give false here.
            return !base.CompareBooleans(tv1, tv2);
        }

        /// <inheritdoc />
        protected override bool CompareDates(TypedValue tv1, TypedValue tv2)
        {
            // Inherits the culture-dependent date text from the base comparison.
            return !base.CompareDates(tv1, tv2);
        }

        /// <inheritdoc />
        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2)
        {
            // Inherits the base text match, so 15 does not-contain 5 is false.
            return !base.CompareDecimals(tv1, tv2);
        }

        /// <inheritdoc />
        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2)
        {
            // Inherits the digit substring match, so 1234 does not-contain 23 is false.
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
            // True whenever the two lookup IDs differ, including when exactly one of them is
            // missing.
            return !base.CompareLookups(tv1, tv2);
        }

        /// <inheritdoc />
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            // This is not the negation of the base class, which tests for a full subset; here any
            // shared ID gives false.
            var ids1 = tv1?.GetLookupIds()?.ToList();
            var ids2 = tv2?.GetLookupIds()?.ToList();

            // Turn off 'never' warning for count
            // ReSharper disable once AssignNullToNotNullAttribute
            if (ids1 == null && ids2 == null) return true;
            // ReSharper disable once AssignNullToNotNullAttribute
            if (ids1 == null || ids2 == null) return false;

            // Combine the ids with an intersect, if it's 0 then no result found.
            var count = ids1?.Intersect(ids2).Count();

            // True only when the lists share no ID. Example: {1,2} and {2,5} share 2, so the
            // result is false.
            return count < 1;
        }
    }
}
