using MFilesAPI;

namespace Fenleno.VAF.Helpers.Operators
{
    /// <summary>
    /// Represents the "not equal" comparison operator for V.A.F. (Visual Application Framework) views.
    /// </summary>
    /// <remarks>
    /// This class inherits from <see cref="EqualOperator"/> and overrides all comparison methods
    /// to return the logical inverse of the parent's results. It provides type-specific implementations
    /// of the comparison operation against M-Files typed values.
    /// Supports lookup, multi-select lookup, string, Boolean, integer/real, floating point,
    /// date, timestamp, and time values.
    /// </remarks>
    public class NotEqualOperator : EqualOperator
    {
        /// <summary>
        /// Determines whether the lookup value of <paramref name="tv1"/> is not equal to the lookup
        /// value of <paramref name="tv2"/>, using the parent's lookup comparison as the base.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of lookup type.</param>
        /// <param name="tv2">The right-hand side typed value of lookup type.</param>
        /// <returns>
        /// Returns the inverse of the parent's lookup comparison.
        /// </returns>
        protected override bool CompareLookups(TypedValue tv1, TypedValue tv2) => !base.CompareLookups(tv1, tv2);

        /// <summary>
        /// Determines whether the lookup IDs of <paramref name="tv1"/> are not equal to the lookup IDs
        /// of <paramref name="tv2"/>, using the parent's multi-select lookup comparison as the base.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of multi-select lookup type.</param>
        /// <param name="tv2">The right-hand side typed value of multi-select lookup type.</param>
        /// <returns>
        /// Returns the inverse of the parent's multi-select lookup comparison.
        /// </returns>
        protected override bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2) => !base.CompareMultiselectLookups(tv1, tv2);

        /// <summary>
        /// Determines whether the text value of <paramref name="tv1"/> is not equal to the text value
        /// of <paramref name="tv2"/>, using the parent's string comparison as the base.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of string/text type.</param>
        /// <param name="tv2">The right-hand side typed value of string/text type.</param>
        /// <returns>
        /// Returns the inverse of the parent's string comparison.
        /// </returns>
        protected override bool CompareStrings(TypedValue tv1, TypedValue tv2) => !base.CompareStrings(tv1, tv2);

        /// <summary>
        /// Determines whether the Boolean value of <paramref name="tv1"/> is not equal to the Boolean
        /// value of <paramref name="tv2"/>, using the parent's Boolean comparison as the base.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of Boolean type.</param>
        /// <param name="tv2">The right-hand side typed value of Boolean type.</param>
        /// <returns>
        /// Returns the inverse of the parent's Boolean comparison.
        /// </returns>
        protected override bool CompareBooleans(TypedValue tv1, TypedValue tv2) => !base.CompareBooleans(tv1, tv2);

        /// <summary>
        /// Determines whether the integer (long) value of <paramref name="tv1"/> is not equal to the
        /// integer (long) value of <paramref name="tv2"/>, using the parent's integer comparison as the base.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of integer type.</param>
        /// <param name="tv2">The right-hand side typed value of integer type.</param>
        /// <returns>
        /// Returns the inverse of the parent's integer comparison.
        /// </returns>
        protected override bool CompareIntegers(TypedValue tv1, TypedValue tv2) => !base.CompareIntegers(tv1, tv2);

        /// <summary>
        /// Determines whether the floating point value of <paramref name="tv1"/> is not equal
        /// to the floating point value of <paramref name="tv2"/>, using the parent's decimal
        /// comparison as the base.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of floating point type.</param>
        /// <param name="tv2">The right-hand side typed value of floating point type.</param>
        /// <returns>
        /// Returns the inverse of the parent's floating point comparison.
        /// </returns>
        protected override bool CompareDecimals(TypedValue tv1, TypedValue tv2) => !base.CompareDecimals(tv1, tv2);

        /// <summary>
        /// Determines whether the date value of <paramref name="tv1"/> is not equal to the date value
        /// of <paramref name="tv2"/>, using the parent's date comparison as the base.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of date type.</param>
        /// <param name="tv2">The right-hand side typed value of date type.</param>
        /// <returns>
        /// Returns the inverse of the parent's date comparison.
        /// </returns>
        protected override bool CompareDates(TypedValue tv1, TypedValue tv2) => !base.CompareDates(tv1, tv2);

        /// <summary>
        /// Determines whether the timestamp value of <paramref name="tv1"/> is not equal to the timestamp
        /// value of <paramref name="tv2"/>, using the parent's timestamp comparison as the base.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of timestamp type.</param>
        /// <param name="tv2">The right-hand side typed value of timestamp type.</param>
        /// <returns>
        /// Returns the inverse of the parent's timestamp comparison.
        /// </returns>
        protected override bool CompareTimestamps(TypedValue tv1, TypedValue tv2) => !base.CompareTimestamps(tv1, tv2);

        /// <summary>
        /// Determines whether the time value of <paramref name="tv1"/> is not equal to the time value
        /// of <paramref name="tv2"/>, using the parent's time comparison as the base.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of time type.</param>
        /// <param name="tv2">The right-hand side typed value of time type.</param>
        /// <returns>
        /// Returns the inverse of the parent's time comparison.
        /// </returns>
        protected override bool CompareTimes(TypedValue tv1, TypedValue tv2) => !base.CompareTimes(tv1, tv2);
    }
}
