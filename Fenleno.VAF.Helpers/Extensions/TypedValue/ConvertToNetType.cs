using Fenleno.VAF.Helpers.Constants;
using Fenleno.VAF.Helpers.Helpers;
using MFilesAPI;
using System;

namespace Fenleno.VAF.Helpers.Extensions.TypedValue
{
    /// <summary>
    /// Contains extensions for converting <see cref="MFilesAPI.TypedValue" /> to C# types.
    /// </summary>
    public static class ConvertToNetType
    {
        /// <summary>
        /// Gets the typed value as string.
        /// </summary>
        /// <param name="tv">The typed value.</param>
        /// <returns>For MFDataType.MFDatatypeText, MFDataType.MFDatatypeMultiLineText, MFDataType.MFDatatypeInteger, MFDataType.MFDatatypeInteger64, MFDataType.MFDatatypeBoolean or MFDataType.MFDatatypeFloat get the value property of the <see cref="MFilesAPI.TypedValue"/> as string, if it has some value, otherwise return null. For MFDataType.MFDatatypeDate get the culture specific date as a string.</returns>
        public static string ToText(this MFilesAPI.TypedValue tv)
        {
            // An unset value and DBNull both give null, which callers can tell apart from an empty
            // value that gives an empty string.
            if (tv?.Value == null || tv.Value is DBNull)
            {
                return null;
            }

            if (tv.IsEmpty())
            {
                return string.Empty;
            }

            // Text is returned unchanged, so trimming and normalization depend on how it was
            // stored.
            if (tv.Value is string)
            {
                return tv.Value;
            }

            if (NumberHelpers.IsWholeNumber(tv.Value))
            {
                return tv.Value.ToString();
            }

            if (tv.Value is float)
            {
                // Fractions are rounded to two decimals before formatting, so 1.256 gives the text
                // for 1.26 in the shared culture.
                return Math.Round(tv.Value, 2).ToString(Constants.Culture.DecimalFormat, Constants.Culture.Current);
            }

            if (tv.Value is double)
            {
                return Math.Round(tv.Value, 2).ToString(Constants.Culture.DecimalFormat, Constants.Culture.Current);
            }

            if (tv.Value is decimal)
            {
                return Math.Round(tv.Value, 2).ToString(Constants.Culture.DecimalFormat, Constants.Culture.Current);
            }

            if (tv.Value is DateTime)
            {
                // The pattern is chosen from the data type; with an unknown type the empty pattern
                // gives the general format of the culture.
                DateTime value = tv.DataType == MFDataType.MFDatatypeTimestamp ? ((DateTime)tv.Value).ToLocalTime() : (DateTime)tv.Value;
                return value.ToString(tv.GetDateTimeCulturePattern(), Constants.Culture.Current);
            }

            if (tv.Value is Timestamp)
            {
                Timestamp timestamp = tv.GetValueAsTimestamp();
                DateTime? dateTime = DateTimeHelpers.ToDateTimeSecondPrecision(timestamp);
                // A timestamp that cannot be converted gives an empty string, not null.
                return dateTime.HasValue ? dateTime.Value.ToString(Constants.Culture.DateTimePattern, Constants.Culture.Current) : string.Empty;
            }

            try
            {
                // Other values, such as lookups, use the unlocalized text form; if that throws,
                // the result is null.
                return tv.GetValueAsUnlocalizedText() ?? string.Empty;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the format pattern from the typed value.
        /// </summary>
        /// <param name="tv">The property value whose pattern to get.</param>
        /// <returns>Appropriate culture pattern for a date time value.</returns>
        private static string GetDateTimeCulturePattern(this MFilesAPI.TypedValue tv)
        {
            switch (tv.DataType)
            {
                case MFDataType.MFDatatypeDate:
                    return Constants.Culture.DatePattern;
                case MFDataType.MFDatatypeTime:
                    return Constants.Culture.TimePattern;
                case MFDataType.MFDatatypeTimestamp:
                    return Constants.Culture.DateTimePattern;
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the value of <see cref="MFilesAPI.TypedValue"/> as bool.
        /// </summary>
        /// <param name="tv">The typed value whose value part is to be returned.</param>
        /// <returns>The boolean value contained by the given TypedValue.</returns>
        public static bool? ToBool(this MFilesAPI.TypedValue tv)
        {
            if (tv?.Value == null || tv.Value is DBNull)
            {
                return null;
            }

            if (tv.Value is bool)
            {
                return tv.Value;
            }

            // Only "True" or "False" text in any case is read; "Yes", "No" and "1" give null.
            if (bool.TryParse(tv.Value.ToString(), out bool result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the value of <see cref="MFilesAPI.TypedValue"/> as int.
        /// </summary>
        /// <param name="tv">The typed value whose value part is to be returned.</param>
        /// <returns>The int32 value contained by the given TypedValue.</returns>
        public static int? ToInt(this MFilesAPI.TypedValue tv)
        {
            if (tv?.Value == null || tv.Value is DBNull)
            {
                return null;
            }

            if (NumberHelpers.IsNumeric(tv.Value))
            {
                // The value is rounded through a double, so 2.5 gives 2 and 3.5 gives 4. The cast
                // does not check overflow.
                return (int)Math.Round(Convert.ToDouble(tv.Value));
            }

            // Non-numeric values are parsed as text with the current culture.
            var doubleValue = tv.ToDouble();

            return doubleValue == null ? (int?)null : Convert.ToInt32(Math.Round(doubleValue.Value));
        }

        /// <summary>
        /// Gets the value of <see cref="MFilesAPI.TypedValue"/> as long.
        /// </summary>
        /// <param name="tv">The typed value whose value part is to be returned.</param>
        /// <returns>The int64 value contained by the given TypedValue.</returns>
        public static long? ToLong(this MFilesAPI.TypedValue tv)
        {
            if (tv?.Value == null || tv.Value is DBNull)
            {
                return null;
            }

            if (NumberHelpers.IsNumeric(tv.Value))
            {
                // Going through a double loses precision for values above 2^53.
                return (long)Math.Round(Convert.ToDouble(tv.Value));
            }

            var doubleValue = tv.ToDouble();

            return doubleValue == null ? (long?)null : Convert.ToInt64(Math.Round(doubleValue.Value));
        }

        /// <summary>
        /// Gets the value of <see cref="MFilesAPI.TypedValue"/> as float.
        /// </summary>
        /// <param name="tv">The typed value whose value part is to be returned.</param>
        /// <returns>The float value contained by the given TypedValue.</returns>
        public static float? ToFloat(this MFilesAPI.TypedValue tv)
        {
            if (tv?.Value == null || tv.Value is DBNull)
            {
                return null;
            }

            if (NumberHelpers.IsNumeric(tv.Value))
            {
                // Float holds about seven significant digits, so large integers are read
                // approximately.
                return Convert.ToSingle(tv.Value);
            }

            if (float.TryParse(tv.Value.ToString(), out float result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the value of <see cref="MFilesAPI.TypedValue"/> as double.
        /// </summary>
        /// <param name="tv">The typed value whose value part is to be returned.</param>
        /// <returns>The double value contained by the given TypedValue.</returns>
        public static double? ToDouble(this MFilesAPI.TypedValue tv)
        {
            if (tv?.Value == null || tv.Value is DBNull)
            {
                return null;
            }

            if (NumberHelpers.IsNumeric(tv.Value))
            {
                return Convert.ToDouble(tv.Value);
            }

            if (double.TryParse(tv.Value.ToString(), out double result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the value of <see cref="MFilesAPI.TypedValue"/> as decimal.
        /// </summary>
        /// <param name="tv">The typed value whose value part is to be returned.</param>
        /// <returns>The decimal value contained by the given TypedValue.</returns>
        public static decimal? ToDecimal(this MFilesAPI.TypedValue tv)
        {
            if (tv?.Value == null || tv.Value is DBNull)
            {
                return null;
            }

            if (NumberHelpers.IsNumeric(tv.Value))
            {
                // A double that does not fit in a decimal makes Convert.ToDecimal throw.
                return Convert.ToDecimal(tv.Value);
            }

            if (decimal.TryParse(tv.Value.ToString(), out decimal result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the value of <see cref="MFilesAPI.TypedValue"/> as DateTime.
        /// </summary>
        /// <param name="tv">The typed value whose value part is to be returned.</param>
        /// <returns>The value, converted to <see cref="System.DateTime"/>.</returns>
        public static DateTime? ToDateTime(this MFilesAPI.TypedValue tv)
        {
            if (tv?.Value == null || tv.Value is DBNull)
            {
                return null;
            }

            if (tv.DataType == MFDataType.MFDatatypeDate && tv.Value is DateTime)
            {
                // Date values are returned unchanged.
                return tv.Value;
            }

            if (tv.DataType == MFDataType.MFDatatypeTimestamp && tv.Value is DateTime)
            {
                // Timestamps are stored in UTC and turned back to local time here, matching the
                // conversion in the DateTime overload.
                return tv.Value.ToLocalTime();
            }

            if (tv.Value is Timestamp)
            {
                Timestamp timestamp = tv.GetValueAsTimestamp();
                // Timestamp objects are read with second precision.
                return DateTimeHelpers.ToDateTimeSecondPrecision(timestamp);
            }

            // Any other value is parsed as text with the current culture.
            if (DateTime.TryParse(tv.Value.ToString(), out DateTime result))
            {
                return result;
            }

            return null;
        }
    }
}
