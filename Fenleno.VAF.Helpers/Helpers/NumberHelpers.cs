/*
 * Classifies a boxed value by its runtime type. Whole numbers are the eight built-in integer
 * types, and floating-point covers float, double and decimal. Anything else, including null or a
 * numeric string, counts as not numeric.
 */
namespace Fenleno.VAF.Helpers.Helpers
{
    public static class NumberHelpers
    {
        public static bool IsNumeric(this object value)
        {
            return IsWholeNumber(value) || IsFloatingPointNumber(value);
        }

        public static bool IsWholeNumber(this object value)
        {
            return
                value is sbyte || value is byte ||
                value is short || value is ushort ||
                value is int || value is uint ||
                value is long || value is ulong;
        }

        public static bool IsFloatingPointNumber(this object value)
        {
            return
                value is float ||
                value is double ||
                value is decimal;
        }
    }
}
