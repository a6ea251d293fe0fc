using Fenleno.VAF.Helpers.Extensions.TypedValue;
using System;

namespace Fenleno.VAF.Helpers.Extensions.TypedValue
{
    /// <summary>
    /// Ordering helpers for two stored values. A negative result means the first sorts before the
    /// second, and an empty value sorts before any filled one.
    /// </summary>
    public static class TypedValueCompare
    {
        /**
         * Text representation to support all types of data types
         */
        public static int CompareAsStrings(this MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            // Empty text and a missing value both count as the empty string, so they compare
            // equal.
            string strValue1 = ConvertToNetType.ToText(tv1) ?? string.Empty;
            string strValue2 = ConvertToNetType.ToText(tv2) ?? string.Empty;

            // Compares with the current culture, so "10" sorts before "9" and letter order can
            // change with the locale.
            return strValue1.CompareTo(strValue2);
        }

        public static int CompareAsBooleans(this MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            bool? boolValue1 = ConvertToNetType.ToBool(tv1);
            bool? boolValue2 = ConvertToNetType.ToBool(tv2);

            // Validate empty values firt, null is smallest compable value
            if (IsAnyNull(boolValue1, boolValue2))
            {
                return CompareNullable(boolValue1, boolValue2);
            }

            // Both values are known here, and false sorts before true.
            return boolValue1.Value.CompareTo(boolValue2.Value);
        }

        public static int CompareAsIntegers(this MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            int? value1 = ConvertToNetType.ToInt(tv1);
            int? value2 = ConvertToNetType.ToInt(tv2);

            // Validate empty values firt, null is smallest compable value
            if (IsAnyNull(value1, value2))
            {
                return CompareNullable(value1, value2);
            }

            return value1.Value.CompareTo(value2.Value);
        }

        public static int CompareAsDecimals(this MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            // Values are read as double, so amounts keep their cents before they are rounded.
            double? value1 = ConvertToNetType.ToDouble(tv1);
            double? value2 = ConvertToNetType.ToDouble(tv2);

            // Validate empty values firt, null is smallest compable value
            if (IsAnyNull(value1, value2))
            {
                return CompareNullable(value1, value2);
            }

            // We dont need to more exact!
            return Math.Round(value1.Value, 2)
                .CompareTo(Math.Round(value2.Value, 2));
        }

        public static int CompareAsTimestamps(this MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            DateTime? value1 = ConvertToNetType.ToDateTime(tv1);
            DateTime? value2 = ConvertToNetType.ToDateTime(tv2);

            // Validate empty values firt, null is smallest compable value
            if (IsAnyNull(value1, value2))
            {
                return CompareNullable(value1, value2);
            }

            return value1.Value.CompareTo(value2.Value);
        }

        public static int CompareAsDates(this MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            DateTime? value1 = ConvertToNetType.ToDateTime(tv1);
            DateTime? value2 = ConvertToNetType.ToDateTime(tv2);

            // Validate empty values firt, null is smallest compable value
            if (IsAnyNull(value1, value2))
            {
                return CompareNullable(value1, value2);
            }

            // Only the calendar day counts, so 1 May 09:00 equals 1 May 17:30.
            return value1.Value.Date.CompareTo(value2.Value.Date);
        }

        public static int CompareAsTimes(this MFilesAPI.TypedValue tv1, MFilesAPI.TypedValue tv2)
        {
            DateTime? value1 = ConvertToNetType.ToDateTime(tv1);
            DateTime? value2 = ConvertToNetType.ToDateTime(tv2);

            // Validate empty values firt, null is smallest compable value
            if (IsAnyNull(value1, value2))
            {
                return CompareNullable(value1, value2);
            }

            // Only the clock time counts, so 08:00 on 1 May sorts before 07:00 on 2 May is false:
            // it sorts after it.
            return value1.Value.TimeOfDay.CompareTo(value2.Value.TimeOfDay);
        }

        private static bool IsAnyNull<T>(T? arg1, T? arg2) where T : struct
        {
            return arg1 == null || arg2 == null;
        }

        /// <summary>
        /// We consider null value to be smaller than any other value
        /// </summary>
        private static int CompareNullable<T>(T? arg1, T? arg2) where T : struct
        {
            // Two empty values are equal, so they keep their order in a stable sort.
            if (arg1 == null && arg2 == null)
                return 0;

            if (arg1 == null)
                return -1;

            if (arg2 == null)
                return 1;

            // Reached only when both have values, which callers handle before calling this.
            return 0;
        }
    }
}
