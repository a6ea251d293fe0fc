using MFilesAPI;
using System;

namespace Fenleno.VAF.Helpers.Extensions
{
    public static class ConvertToNetType
    {
        public static string ToText(this TypedValue tv)
        {
            if (tv?.Value == null)
            {
                return null;
            }

            if (tv.Value is string)
            {
                return (string)tv.Value;
            }

            // The order of checks matters: strings return first, then whole numbers, and only then
            // fractional types, which are rounded to two decimals.
            if (((object)tv.Value).IsWholeNumber())
            {
                return tv.Value.ToString();
            }

            if (tv.Value is float)
            {
                // The value is rounded before formatting, so 2.345678 is formatted from 2.35.
                return Math.Round((double)(float)tv.Value, 2).ToString(Culture.DecimalFormat);
            }
            if (tv.Value is double)
            {
                return Math.Round((double)tv.Value, 2).ToString(Culture.DecimalFormat);
            }
            if (tv.Value is decimal)
            {
                return Math.Round((decimal)tv.Value, 2).ToString(Culture.DecimalFormat);
            }

            // A DateTime is formatted by the TypedValue's DataType. A DateTime with any other
            // DataType falls past these checks and ends at GetValueAsUnlocalizedText.
            if (tv.Value is DateTime && tv.DataType == MFDataType.MFDatatypeDate)
            {
                return ((DateTime)tv.Value).ToString(Culture.DatePattern);
            }

            if (tv.Value is DateTime && tv.DataType == MFDataType.MFDatatypeTime)
            {
                return ((DateTime)tv.Value).ToString(Culture.TimePattern);
            }

            if (tv.Value is DateTime && tv.DataType == MFDataType.MFDatatypeTimestamp)
            {
                return ((DateTime)tv.Value).ToString(Culture.DateTimePattern);
            }

            if (tv.Value is Timestamp)
            {
                var timestampValue = tv.GetValueAsTimestamp().ToDateTimeSecondPrecision();
                // If the conversion gives null, the result is an empty string rather than null.
                return timestampValue == null ? string.Empty : timestampValue.Value.ToString(Culture.DateTimePattern);
            }

            try
            {
                // For any other value, null text becomes an empty string. An exception gives null,
                // so callers see null for an absent value or a failed read, and an empty string
                // otherwise.
                return tv.GetValueAsUnlocalizedText() ?? string.Empty;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool? ToBool(this TypedValue tv)
        {
            if (tv?.Value == null)
            {
                return null;
            }

            if (tv.Value is bool)
            {
                return (bool)tv.Value;
            }

            // Any non-bool value is parsed from its text: "True" or "false" parse, but the number
            // 1 gives "1" and so null.
            var success = bool.TryParse(tv.Value.ToString(), out bool result);
            return success ? (bool?)result : null;
        }

        public static int? ToInt(this TypedValue tv)
        {
            if (tv?.Value == null)
            {
                return null;
            }

            if (((object)tv.Value).IsNumeric())
            {
                // Numeric values are read as double and rounded half to even, so 2.5 gives 2 and
                // 3.5 gives 4.
                return (int)Math.Round(Convert.ToDouble((object)tv.Value));
            }

            var dOrNull = tv.ToDouble();

            return dOrNull == null ? (int?)null : Convert.ToInt32(Math.Round(dOrNull.Value));
        }

        public static long? ToLong(this TypedValue tv)
        {
            if (tv?.Value == null)
            {
                return null;
            }

            if (((object)tv.Value).IsNumeric())
            {
                return (long)Math.Round(Convert.ToDouble((object)tv.Value));
            }

            var dOrNull = tv.ToDouble();

            // Same path as ToInt, but with Int64 range.
            return dOrNull == null ? (long?)null : Convert.ToInt64(Math.Round(dOrNull.Value));
        }

        public static float? ToFloat(this TypedValue tv)
        {
            if (tv?.Value == null)
            {
                return null;
            }

            if (((object)tv.Value).IsNumeric())
            {
                return Convert.ToSingle((object)tv.Value);
            }

            // Non-numeric values are parsed from their text with the current culture, and text
            // that does not parse gives null.
            var success = float.TryParse(tv.Value.ToString(), out float floatValue);
            return success ? (float?)floatValue : null;
        }

        public static double? ToDouble(this TypedValue tv)
        {
            if (tv?.Value == null)
            {
                return null;
            }

            if (((object)tv.Value).IsNumeric())
            {
                return Convert.ToDouble((object)tv.Value);
            }

            var success = double.TryParse(tv.Value.ToString(), out double doubleValue);
            return success ? (double?)doubleValue : null;
        }

        public static decimal? ToDecimal(this TypedValue tv)
        {
            if (tv?.Value == null)
            {
                return null;
            }

            if (((object)tv.Value).IsNumeric())
            {
                return Convert.ToDecimal((object)tv.Value);
            }

            var success = decimal.TryParse(tv.Value.ToString(), out decimal decimalValue);
            return success ? (decimal?)decimalValue : null;
        }

        public static DateTime? ToDateTime(this TypedValue tv)
        {
            if (tv?.Value == null)
            {
                return null;
            }

            if (tv.Value is DateTime)
            {
                // A stored DateTime is returned unchanged. Only Timestamp values and parsed text
                // go through ToDateTimeSecondPrecision.
                return (DateTime)tv.Value;
            }

            if (tv.Value is Timestamp)
            {
                return tv.GetValueAsTimestamp().ToDateTimeSecondPrecision();
            }

            var success = DateTime.TryParse(tv.Value.ToString(), out DateTime dateTimeValue);
            return success ? (DateTime?)dateTimeValue.ToDateTimeSecondPrecision() : null;
        }
    }
}
