using MFilesAPI;
using System;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.VAF.Helpers.Helpers;

namespace Fenleno.VAF.Helpers.Operators
{
    /// <summary>
    /// Compare nets types if the first net type value is greater than the second net type value.
    /// Strings: value1 > value2
    /// Booleans: value1 > value2
    /// Date/Timestamp/Time: value1 > value2
    /// Decimals/Integers: value1 > value2
    /// Lookup: value1.Lookup.Id > value2.Lookup.Id
    /// MultiSelect lookups: value1.Lookup.Id.Count > value2.Lookup.Id.Count
    /// Values with NoValue will have an empty String "" value assigned to it.
    /// </summary>
    public class GreaterThanOperator : Operator
    {
        /// <inheritdoc />
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsStrings(tv2);

            // A string is greater when CompareAsStrings puts it after the second value.
            return compare > 0;
        }

        /// <inheritdoc />
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsBooleans(tv2);

            // This depends on how CompareAsBooleans orders true and false; only a positive result
            // gives true.
            return compare > 0;
        }

        /// <inheritdoc />
        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsIntegers(tv2);

            return compare > 0;
        }

        /// <inheritdoc />
        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsDecimals(tv2);

            return compare > 0;
        }

        /// <inheritdoc />
        protected override bool CompareDates(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsDates(tv2);

            return compare > 0;
        }

        /// <inheritdoc />
        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsTimestamps(tv2);

            return compare > 0;
        }

        /// <inheritdoc />
        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2)
        {
            // Compare netType
            var compare = tv1.CompareAsTimes(tv2);

            return compare > 0;
        }

        /// <inheritdoc />
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            // When both IDs are missing the result is false, since neither is greater.
            var id1 = tv1?.GetLookupId();
            // The lookup IDs are compared as numbers, which says nothing about the display names.
            var id2 = tv2?.GetLookupId();

            // Ignore warning for count
            // ReSharper disable AssignNullToNotNullAttribute

            // If both values are null they are equal, so neither is greater
            if (id1 == null && id2 == null) return false;

            // If only one value is null they cannot be compared
            if (id1 == null || id2 == null) return false;
            // ReSharper restore AssignNullToNotNullAttribute

            // Compare the IDs
            return id1 > id2;
        }

        /// <inheritdoc />
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            var ids1 = tv1?.GetLookupIds();
            var ids2 = tv2?.GetLookupIds();

            // Ignore warning for count
            // ReSharper disable AssignNullToNotNullAttribute
            if (ids1 == null && ids2 == null) return false;
            // When only one list is missing the result is false, even if the other list has items.
            if (ids1 == null || ids2 == null) return false;

            // Only the number of items is compared; which IDs they hold does not matter. Example:
            // {9} is not greater than {1,2}.
            return ids1.Count() > ids2.Count();
            // ReSharper restore AssignNullToNotNullAttribute
        }
    }
}
