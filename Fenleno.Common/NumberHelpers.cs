using System;

namespace Fenleno.Common
{
    /// <summary>
    /// A helper class for determine whether a value is a valid number or not.
    /// </summary>
    public static class NumberHelpers
    {
        /// <summary>
        /// Returns true if the value is a valid number.
        /// </summary>
        /// <param name="value">the value to check.</param>
        /// <returns>true if the value is a valid number, otherwise false.</returns>
        public static bool IsNumeric(this object value)
        {
            // Null is not numeric here, because the "is" tests below are false for null and never
            // dereference it.
            return value.IsWholeNumber() || value.IsFloatingPointNumber();
        }

        /// <summary>
        /// Returns true if the value is a valid whole number.
        /// </summary>
        /// <param name="value">the value to check.</param>
        /// <returns>true if the value is a valid whole number, otherwise false.</returns>
        public static bool IsWholeNumber(this object value)
        {
            // Only the eight built-in integer types count; char, bool, BigInteger and strings
            // holding digits all return false, so callers fall back to text parsing for them.
            return value is SByte || value is Byte || value is Int16 || value is UInt16
                || value is Int32 || value is UInt32 || value is Int64 || value is UInt64;
        }

        /// <summary>  
        /// Returns true if the value is a valid floating point number.
        /// </summary>
        /// <param name="value">the value to check.</param>
        /// <returns>true if the value is a valid floating point number, otherwise false.</returns>
        public static bool IsFloatingPointNumber(this object value)
        {
            // Decimal is grouped with the binary floating types because callers only need to know
            // that the value may carry a fractional part.
            return value is Single || value is Double || value is Decimal;
        }
    }
}
