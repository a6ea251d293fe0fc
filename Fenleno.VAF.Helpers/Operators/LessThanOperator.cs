using Fenleno.VAF.Helpers.Extensions.TypedValue;
using MFilesAPI;
using System.Linq;
using Fenleno.VAF.Helpers.Helpers;

namespace Fenleno.VAF.Helpers.Operators
{
    /// <summary>
    /// Represents the "less than" comparison operator for V.A.F. (Visual Application Framework) views.
    /// </summary>
    /// <remarks>
    /// This class inherits from <see cref="Operator"/> and provides type-specific implementations
    /// of the comparison operation against M-Files typed values.
    /// Supports string, Boolean, integer/real, floating point, date, timestamp, time, lookup and multi-select lookup values.
    /// For other data types, please use another comparison operator (e.g., <see cref="MatchesRegexOperator"/>).
    /// </remarks>
    public class LessThanOperator : Operator
    {
        /// <summary>
        /// Determines whether the value of one <see cref="TypedValue"/> is less than the value of another,
        /// after converting them to text values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the text value of <paramref name="tv1"/> is less than the text value of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsStrings(tv1, tv2) < 0;

        /// <summary>
        /// Determines whether the Boolean value of one <see cref="TypedValue"/> is less than the Boolean value of another,
        /// after converting them to Boolean values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the Boolean value of <paramref name="tv1"/> is less than the Boolean value of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsBooleans(tv1, tv2) < 0;

        /// <summary>
        /// Determines whether the integer (long) value of one <see cref="TypedValue"/> is less than the integer (long) value of another,
        /// after converting them to long values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the long value of <paramref name="tv1"/> is less than the long value of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsIntegers(tv1, tv2) < 0;

        /// <summary>
        /// Determines whether the floating point value of one <see cref="TypedValue"/> is less than the floating point value of another.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the floating point value of <paramref name="tv1"/> is less than the floating point value of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsDecimals(tv1, tv2) < 0;

        /// <summary>
        /// Determines whether the date value of one <see cref="TypedValue"/> is less than the date value of another.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the date of <paramref name="tv1"/> is less than the date of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareDates(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsDates(tv1, tv2) < 0;

        /// <summary>
        /// Determines whether the timestamp value of one <see cref="TypedValue"/> is less than the timestamp value of another.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the timestamp of <paramref name="tv1"/> is less than the timestamp of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsTimestamps(tv1, tv2) < 0;

        /// <summary>
        /// Determines whether the time value of one <see cref="TypedValue"/> is less than the time value of another.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the time of <paramref name="tv1"/> is less than the time of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsTimes(tv1, tv2) < 0;

        /// <summary>
        /// Determines whether the lookup ID of one <see cref="TypedValue"/> is less than the lookup ID of another,
        /// after extracting lookup IDs from each value.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the lookup ID of <paramref name="tv1"/>
        /// is less than the lookup ID of <paramref name="tv2"/>;
        /// <c>false</c> when either lookup ID is missing or otherwise.
        /// </returns>
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            // A null typed value and a value with no lookup ID both end up as a missing ID here,
            // so a null operand and an empty lookup are treated the same way.
            var v1Id = tv1?.GetLookupId();
            var v2Id = tv2?.GetLookupId();
            // Two missing IDs do not satisfy "less than", since neither is less.
            if (!v1Id.HasValue && !v2Id.HasValue)
                return false;
            // If exactly one side has an ID, the result is always false, whichever side is empty.
            // An empty lookup is therefore neither below nor above a filled one.
            if (!v1Id.HasValue || !v2Id.HasValue)
                return false;
            // Both IDs are present here, so this is a plain numeric comparison of IDs. It does not
            // compare display names; for example, ID 5 is less than ID 12 whatever their titles
            // are.
            return v1Id < v2Id;
        }

        /// <summary>
        /// Determines whether the count of lookup ID values of one <see cref="TypedValue"/> is less than the count of another,
        /// after extracting lookup ID values from both.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the number of lookup ID values in <paramref name="tv1"/>
        /// is less than the number of lookup ID values in <paramref name="tv2"/>;
        /// <c>false</c> when either has no lookup ID list or otherwise.
        /// </returns>
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            // A null typed value yields null here. Whether an empty multi-select gives null or an
            // empty sequence depends on GetLookupIds, and the next two checks only catch null.
            var v1Ids = tv1?.GetLookupIds();
            var v2Ids = tv2?.GetLookupIds();
            // Two null ID lists do not satisfy "less than", matching the rule used for single
            // lookups.
            if (v1Ids == null && v2Ids == null)
                return false;
            // If exactly one side has a null list, the result is false, so a null list never
            // orders against a non-null one.
            if (v1Ids == null || v2Ids == null)
                return false;
            // Only the number of selected items is compared, not which items they are. For
            // example, {7, 9} against {1, 2, 3} gives 2 < 3, so true; two lists of equal length
            // always give false. Count() may enumerate each sequence once.
            return v1Ids.Count() < v2Ids.Count();
        }
    }
}
