using Fenleno.VAF.Helpers.Extensions.TypedValue;
using MFilesAPI;
using System.Linq;
using Fenleno.VAF.Helpers.Helpers;

namespace Fenleno.VAF.Helpers.Operators
{
    /// <summary>
    /// Represents the "less than or equal to" comparison operator for V.A.F. (Visual Application Framework) views.
    /// </summary>
    /// <remarks>
    /// This class inherits from <see cref="Operator"/> and provides type-specific implementations
    /// of the comparison operation against M-Files typed values.
    /// Supports string, Boolean, integer/real, floating point, date, timestamp, time, lookup and multi-select lookup values.
    /// For other data types, please use another comparison operator (e.g., <see cref="MatchesRegexOperator"/>).
    /// </remarks>
    public class LessThanOrEqualOperator : Operator
    {
        /// <summary>
        /// Determines whether the value of one <see cref="TypedValue"/> is less than or equal to the value of another,
        /// after converting them to text values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the text value of <paramref name="tv1"/> is less than or equal to the text value of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsStrings(tv1, tv2) <= 0;

        /// <summary>
        /// Determines whether the Boolean value of one <see cref="TypedValue"/> is less than or equal to the Boolean value of another,
        /// after converting them to Boolean values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the Boolean value of <paramref name="tv1"/> is less than or equal to the Boolean value of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsBooleans(tv1, tv2) <= 0;

        /// <summary>
        /// Determines whether the integer (long) value of one <see cref="TypedValue"/> is less than or equal to the integer (long) value of another,
        /// after converting them to long values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the long value of <paramref name="tv1"/> is less than or equal to the long value of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsIntegers(tv1, tv2) <= 0;

        /// <summary>
        /// Determines whether the floating point value of one <see cref="TypedValue"/> is less than or equal to the floating point value of another.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the floating point value of <paramref name="tv1"/> is less than or equal to the floating point value of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsDecimals(tv1, tv2) <= 0;

        /// <summary>
        /// Determines whether the date value of one <see cref="TypedValue"/> is less than or equal to the date value of another.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the date of <paramref name="tv1"/> is less than or equal to the date of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareDates(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsDates(tv1, tv2) <= 0;

        /// <summary>
        /// Determines whether the timestamp value of one <see cref="TypedValue"/> is less than or equal to the timestamp value of another.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the timestamp of <paramref name="tv1"/> is less than or equal to the timestamp of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsTimestamps(tv1, tv2) <= 0;

        /// <summary>
        /// Determines whether the time value of one <see cref="TypedValue"/> is less than or equal to the time value of another.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the time of <paramref name="tv1"/> is less than or equal to the time of <paramref name="tv2"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2) => TypedValueCompare.CompareAsTimes(tv1, tv2) <= 0;

        /// <summary>
        /// Determines whether the lookup ID of one <see cref="TypedValue"/> is less than or equal to the lookup ID of another,
        /// after extracting lookup IDs from each value.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the lookup ID of <paramref name="tv1"/>
        /// is less than or equal to the lookup ID of <paramref name="tv2"/>, or when neither lookup ID is present;
        /// <c>false</c> when only one lookup ID is present or otherwise.
        /// </returns>
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2)
        {
            // As with "less than", a null typed value and a lookup without an ID both become a
            // missing ID.
            var v1Id = tv1?.GetLookupId();
            var v2Id = tv2?.GetLookupId();
            // Two missing IDs are treated as equal, so "less than or equal" holds.
            if (!v1Id.HasValue && !v2Id.HasValue)
                return true;
            // If exactly one side has an ID, the result is false either way round. An empty lookup
            // is neither at most nor at least a filled one.
            if (!v1Id.HasValue || !v2Id.HasValue)
                return false;
            // Both IDs are present, so the numeric IDs are compared rather than display text. For
            // example, 12 <= 12 gives true and 13 <= 12 gives false.
            return v1Id <= v2Id;
        }

        /// <summary>
        /// Determines whether the count of lookup ID values of one <see cref="TypedValue"/> is less than or equal to the count of another,
        /// after extracting lookup ID values from both.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value.</param>
        /// <param name="tv2">The right-hand side typed value.</param>
        /// <returns>
        /// Returns <c>true</c> if the number of lookup ID values in <paramref name="tv1"/>
        /// is less than or equal to the number of lookup ID values in <paramref name="tv2"/>, or when neither has lookup IDs;
        /// <c>false</c> when only one has lookup IDs or otherwise.
        /// </returns>
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2)
        {
            // A null typed value gives a null list. Only null, not an empty sequence, is caught by
            // the checks below.
            var v1Ids = tv1?.GetLookupIds();
            var v2Ids = tv2?.GetLookupIds();
            // Two null ID lists are treated as equal in size, so the result is true.
            if (v1Ids == null && v2Ids == null)
                return true;
            // If exactly one side has a null list, the result is false regardless of how many
            // items the other side holds.
            if (v1Ids == null || v2Ids == null)
                return false;
            // Only item counts are compared, not the selected items. For example, {4, 8} against
            // {1, 2} gives 2 <= 2, so true, even though the items differ.
            return v1Ids.Count() <= v2Ids.Count();
        }
    }
}
