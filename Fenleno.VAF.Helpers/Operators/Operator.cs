using MFilesAPI;

namespace Fenleno.VAF.Helpers.Operators
{
    /// <summary>
    /// Represents an abstract base for comparison operators used in V.A.F. (Visual Application Framework) views.
    /// </summary>
    /// <remarks>
    /// This class defines the core comparison contract through <see cref="Compare(TypedValue, TypedValue)"/>.
    /// It internally dispatches to type-specific comparison methods (e.g., <see cref="CompareStrings"/>,
    /// <see cref="CompareIntegers"/>) based on the <see cref="ITypedValue.DataType"/> of the provided values.
    /// Derived classes implement concrete comparison logic (e.g., less than, equality, regex matching)
    /// by overriding the protected comparison methods.
    /// </remarks>
    public abstract class Operator
    {
        /// <summary>
        /// When implemented in a derived class, performs a comparison between two lookup typed values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of lookup type.</param>
        /// <param name="tv2">The right-hand side typed value of lookup type.</param>
        /// <returns>
        /// Returns <c>true</c> if the comparison condition is satisfied; otherwise, <c>false</c>.
        /// </returns>
        protected abstract bool CompareLookups(TypedValue tv1, TypedValue tv2);

        /// <summary>
        /// When implemented in a derived class, performs a comparison between two multi-select lookup typed values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of multi-select lookup type.</param>
        /// <param name="tv2">The right-hand side typed value of multi-select lookup type.</param>
        /// <returns>
        /// Returns <c>true</c> if the comparison condition is satisfied; otherwise, <c>false</c>.
        /// </returns>
        protected abstract bool CompareMultiselectLookups(TypedValue tv1, TypedValue tv2);

        /// <summary>
        /// When implemented in a derived class, performs a comparison between two string/text typed values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of string/text type.</param>
        /// <param name="tv2">The right-hand side typed value of string/text type.</param>
        /// <returns>
        /// Returns <c>true</c> if the comparison condition is satisfied; otherwise, <c>false</c>.
        /// </returns>
        protected abstract bool CompareStrings(TypedValue tv1, TypedValue tv2);

        /// <summary>
        /// When implemented in a derived class, performs a comparison between two Boolean typed values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of Boolean type.</param>
        /// <param name="tv2">The right-hand side typed value of Boolean type.</param>
        /// <returns>
        /// Returns <c>true</c> if the comparison condition is satisfied; otherwise, <c>false</c>.
        /// </returns>
        protected abstract bool CompareBooleans(TypedValue tv1, TypedValue tv2);

        /// <summary>
        /// When implemented in a derived class, performs a comparison between two integer typed values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of integer type.</param>
        /// <param name="tv2">The right-hand side typed value of integer type.</param>
        /// <returns>
        /// Returns <c>true</c> if the comparison condition is satisfied; otherwise, <c>false</c>.
        /// </returns>
        protected abstract bool CompareIntegers(TypedValue tv1, TypedValue tv2);

        /// <summary>
        /// When implemented in a derived class, performs a comparison between two floating point typed values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of floating point type.</param>
        /// <param name="tv2">The right-hand side typed value of floating point type.</param>
        /// <returns>
        /// Returns <c>true</c> if the comparison condition is satisfied; otherwise, <c>false</c>.
        /// </returns>
        protected abstract bool CompareDecimals(TypedValue tv1, TypedValue tv2);

        /// <summary>
        /// When implemented in a derived class, performs a comparison between two date typed values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of date type.</param>
        /// <param name="tv2">The right-hand side typed value of date type.</param>
        /// <returns>
        /// Returns <c>true</c> if the comparison condition is satisfied; otherwise, <c>false</c>.
        /// </returns>
        protected abstract bool CompareDates(TypedValue tv1, TypedValue tv2);

        /// <summary>
        /// When implemented in a derived class, performs a comparison between two timestamp typed values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of timestamp type.</param>
        /// <param name="tv2">The right-hand side typed value of timestamp type.</param>
        /// <returns>
        /// Returns <c>true</c> if the comparison condition is satisfied; otherwise, <c>false</c>.
        /// </returns>
        protected abstract bool CompareTimestamps(TypedValue tv1, TypedValue tv2);

        /// <summary>
        /// When implemented in a derived class, performs a comparison between two time typed values.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value of time type.</param>
        /// <param name="tv2">The right-hand side typed value of time type.</param>
        /// <returns>
        /// Returns <c>true</c> if the comparison condition is satisfied; otherwise, <c>false</c>.
        /// </returns>
        protected abstract bool CompareTimes(TypedValue tv1, TypedValue tv2);

        /// <summary>
        /// Performs the comparison between two typed values by inspecting their shared data type
        /// and dispatching to the corresponding type-specific comparison method.
        /// </summary>
        /// <param name="tv1">The left-hand side typed value to compare.</param>
        /// <param name="tv2">The right-hand side typed value to compare.</param>
        /// <returns>
        /// Returns <c>true</c> if both values are null; <c>false</c> if only one is null or their data types differ;
        /// otherwise, the result of the type-specific comparison method.
        /// Supported types include string/text, lookup, multi-select lookup, integer,
        /// floating point, date, timestamp, time, and Boolean.
        /// Unsupported types fall back to returning <c>false</c>.
        /// </returns>
        public bool Compare(TypedValue tv1, TypedValue tv2)
        {
            // Two null values count as a match for every operator, including "not equal" and "less
            // than", because no type-specific method is reached.
            if (tv1 == null && tv2 == null)
                return true;
            // If exactly one value is null, or the data types differ, the result is false before
            // any override runs. The derived classes can therefore assume both values are non-null
            // and share one type. Because of this check, an Integer value never reaches
            // CompareIntegers together with an Integer64 value.
            if ((tv1 != null && tv2 == null) || (tv1 == null && tv2 != null) || tv1?.DataType != tv2?.DataType)
                return false;

            // tv1 is non-null here, because the earlier checks return for every null combination.
            switch (tv1.DataType)
            {
                // Single-line and multi-line text share one comparison, but the type check above
                // still keeps a text value from being compared with a multi-line text value.
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    return CompareStrings(tv1, tv2);

                case MFDataType.MFDatatypeLookup:
                    return CompareLookups(tv1, tv2);

                case MFDataType.MFDatatypeMultiSelectLookup:
                    return CompareMultiselectLookups(tv1, tv2);

                // Both integer widths are handled by one method, so derived classes must handle
                // values that exceed the 32-bit range.
                case MFDataType.MFDatatypeInteger:
                case MFDataType.MFDatatypeInteger64:
                    return CompareIntegers(tv1, tv2);

                case MFDataType.MFDatatypeFloating:
                    return CompareDecimals(tv1, tv2);

                case MFDataType.MFDatatypeDate:
                    return CompareDates(tv1, tv2);

                case MFDataType.MFDatatypeTime:
                    return CompareTimes(tv1, tv2);

                case MFDataType.MFDatatypeTimestamp:
                    return CompareTimestamps(tv1, tv2);

                case MFDataType.MFDatatypeBoolean:
                    return CompareBooleans(tv1, tv2);

                // Any data type not listed, including ones added to MFDataType later, yields false
                // rather than throwing. This makes every operator fail on such values, including
                // "not equal".
                default:
                    return false;
            }
        }
    }
}
