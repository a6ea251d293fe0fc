namespace Fenleno.VAF.Helpers
{
    /// <summary>
    /// Provides methods for working with long- and doublevalues.
    /// </summary>
    public static class NumberHelpers
    {
        /// <summary>
        /// Determine whether the object is any kind of number.
        /// </summary>
        /// <param name="value">The object to determine whether
        /// it is a number or not.</param>
        /// <returns>True if it is a number, otherwise false.</returns>
        public static bool IsNumeric(this object value)
        {
            // null matches no type test, so it gives false rather than throwing.
            return value.IsWholeNumber() || value.IsFloatingPointNumber();
        }

        /// <summary>
        /// Determine whether the object is of a whole number type.
        /// </summary>
        /// <param name="value">The object to determine whether
        /// it is a whole number or not.</param>
        /// <returns>True if it is a whole number, otherwise false.</returns>
        public static bool IsWholeNumber(this object value)
        {
            // Only boxed numeric primitives match. char, bool, BigInteger and numeric strings such
            // as "12" give false.
            return value is sbyte || value is byte || value is short || value is ushort ||
                   value is int || value is uint || value is long || value is ulong;
        }

        /// <summary>
        /// Determine whether the object is of a floating point number type.
        /// </summary>
        /// <param name="value">The object to determine whether
        /// it is a floating cpoint number or not.</param>
        /// <returns>True if it is a floating point number, otherwise false.</returns>
        public static bool IsFloatingPointNumber(this object value)
        {
            // decimal is counted here even though it is not a binary floating point type.
            return value is float || value is double || value is decimal;
        }
    }
}
