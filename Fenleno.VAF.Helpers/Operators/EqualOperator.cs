using MFilesAPI;
using System;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.VAF.Helpers.Helpers;

namespace Fenleno.VAF.Helpers.Operators
{
    /// <summary>
    /// Compare nets types to see if they are the same.
    /// Strings: (tv1 == tv2)
    /// Booleans: (tv1 == tv2)
    /// Date: (tv1.Date == tv2.Date) (ignore Time)
    /// Time: (tv1.Time == tv2.Time) (ignore Date)
    /// Timestamp: (tv1.TimeStamp == tv2.TimeStamp)
    /// Decimals: (tv1 == tv2)
    /// Integers: (tv1 == tv2) (1 == 1 no 1.0 == 1.0)
    /// Lookup: (tv1.Lookup.Id == tv2.Lookup.Id)
    /// MultiSelect lookups: the IDs of tv1 must equal the IDs of tv2 in the same order.
    /// Values with NoValue will have an empty String "" value assigned to it.
    /// </summary>
    public class EqualOperator : Operator
    {
        /// <inheritdoc />
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsStrings(tv2);

            // CompareAsStrings returns a sign-style result, and zero means equal under its rules
            // for missing values.
            return compare == 0;
        }

        /// <inheritdoc />
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsBooleans(tv2);

            return compare == 0;
        }

        /// <inheritdoc />
        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsIntegers(tv2);

            // Integer values compare as whole numbers, so 1 equals 1 without any float rounding.
            return compare == 0;
        }

        /// <inheritdoc />
        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsDecimals(tv2);

            return compare == 0;
        }

        /// <inheritdoc />
        protected override bool CompareDates(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsDates(tv2);

            // Dates compare by day only, so two values on the same day with different times are
            // equal.
            return compare == 0;
        }

        /// <inheritdoc />
        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsTimestamps(tv2);

            return compare == 0;
        }

        /// <inheritdoc />
        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsTimes(tv2);

            // Times compare by time of day only, so the same time on different days is equal.
            return compare == 0;
        }

        /// <inheritdoc />
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            // Two missing IDs count as equal; one missing ID counts as not equal.
            var id1 = tv1?.GetLookupId();
            var id2 = tv2?.GetLookupId();

            // Ignore warning for count
            // ReSharper disable AssignNullToNotNullAttribute

            // If both values are null they are equal
            if (id1 == null && id2 == null) return true;

            // If only one value is null they are not equal
            if (id1 == null || id2 == null) return false;
            // ReSharper restore AssignNullToNotNullAttribute

            // Compare if IDs match
            return id1 == id2;
        }

        /// <inheritdoc />
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            var ids1 = tv1?.GetLookupIds();
            var ids2 = tv2?.GetLookupIds();

            // Ignore warning for count
            // ReSharper disable AssignNullToNotNullAttribute
            if (ids1 == null && ids2 == null) return true;
            // Exactly one missing list means not equal, and the missing side is never treated as
            // an empty list.
            if (ids1 == null || ids2 == null) return false;

            // The order and the duplicates matter: {1,2} does not equal {2,1}, and {1,1} does not
            // equal {1}.
            return ids1.SequenceEqual(ids2);
            // ReSharper restore AssignNullToNotNullAttribute
        }
    }
}
