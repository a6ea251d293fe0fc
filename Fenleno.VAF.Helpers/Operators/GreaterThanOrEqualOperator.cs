using MFilesAPI;
using System;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.VAF.Helpers.Helpers;

namespace Fenleno.VAF.Helpers.Operators
{
    /// <summary>
    /// Compare nets types if the first net type value is greater than or equal to the second net type value.
    /// Strings: value1 >= value2
    /// Booleans: value1 >= value2
    /// Date/Timestamp/Time: value1 >= value2
    /// Decimals/Integers: value1 >= value2
    /// Lookup: value1.Lookup.Id >= value2.Lookup.Id
    /// MultiSelect lookups: value1.Lookup.Id.Count >= value2.Lookup.Id.Count
    /// Values with NoValue will have an empty String "" value assigned to it.
    /// </summary>
    public class GreaterThanOrEqualOperator : Operator
    {
        /// <inheritdoc />
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsStrings(tv2);

            // Zero counts as a match, so equal strings pass, in line with the equal operator.
            return compare >= 0;
        }

        /// <inheritdoc />
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsBooleans(tv2);

            return compare >= 0;
        }

        /// <inheritdoc />
        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsIntegers(tv2);

            return compare >= 0;
        }

        /// <inheritdoc />
        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsDecimals(tv2);

            return compare >= 0;
        }

        /// <inheritdoc />
        protected override bool CompareDates(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsDates(tv2);

            // Because dates compare by day, any time on the same day counts as equal and passes.
            return compare >= 0;
        }

        /// <inheritdoc />
        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsTimestamps(tv2);

            return compare >= 0;
        }

        /// <inheritdoc />
        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsTimes(tv2);

            return compare >= 0;
        }

        /// <inheritdoc />
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            // Two missing IDs count as equal and pass; one missing ID always fails.
            var id1 = tv1?.GetLookupId();
            var id2 = tv2?.GetLookupId();

            // Ignore warning for count
            // ReSharper disable AssignNullToNotNullAttribute

            // If both values are null they are equal
            if (id1 == null && id2 == null) return true;

            // If only one value is null they cannot be compared
            if (id1 == null || id2 == null) return false;
            // ReSharper restore AssignNullToNotNullAttribute

            // Compare the IDs
            return id1 >= id2;
        }

        /// <inheritdoc />
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            var ids1 = tv1?.GetLookupIds();
            var ids2 = tv2?.GetLookupIds();

            // Turn off 'never' warning for count
            // ReSharper disable once AssignNullToNotNullAttribute
            if (ids1 == null && ids2 == null) return true;
            // ReSharper disable once AssignNullToNotNullAttribute
            if (ids1 == null || ids2 == null) return false;

            // Return if the ids1 count is greater than or equal to ids2 
            var count1 = ids1.Count();
            // Only the sizes are compared, so {7} >= {1} and {} >= {} are both true while the IDs
            // are ignored.
            var count2 = ids2.Count();
            // Two missing lists have returned true above; an empty list is a real list with a
            // count of zero.
            return count1 >= count2;
        }
    }
}
