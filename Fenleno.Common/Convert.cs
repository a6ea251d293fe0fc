using System;
using System.Linq;

namespace Fenleno.Common
{
    /// <summary>
    /// Helper class for converting data of different types.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// Try to convert an <c>object</c> value into a <c>Nullable&lt;Int32&gt;</c> value.
        /// </summary>
        /// <param name="obj"><c>object</c> to convert.</param>
        /// <returns>An Int32 instance, if the conversion succeeds; else null.</returns>
        public static Int32? TryConvertToInt(this Object obj)
        {
            // Every failure, including ConversionException and OverflowException, is swallowed, so
            // null means either a null input or a value that could not be converted.
            try
            {
                return obj.ConvertToInt();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Try to convert an <c>object</c> value into a <c>Nullable&lt;Double&gt;</c> value.
        /// </summary>
        /// <param name="obj"><c>object</c> to convert.</param>
        /// <returns>A Int64/double instance, if the conversion succeeds; else null.</returns>
        public static Double? TryConvertToLong(this Object obj)
        {
            try
            {
                return obj.ConvertToLong();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Try to convert an <c>object</c> value into a <c>Nullable&lt;Double&gt;</c> value.
        /// </summary>
        /// <param name="obj"><c>object</c> to convert.</param>
        /// <returns>A Double instance, if the conversion succeeds; else null.</returns>
        public static Double? TryConvertToFloat(this Object obj)
        {
            try
            {
                return obj.ConvertToFloat();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Try to convert an <c>object</c> value into a <c>Nullable&lt;Double&gt;</c> value.
        /// </summary>
        /// <param name="obj"><c>object</c> to convert.</param>
        /// <returns>A Double instance, if the conversion succeeds; else null.</returns>
        public static Double? TryConvertToDouble(this Object obj)
        {
            try
            {
                return obj.ConvertToDouble();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Try to convert an <c>object</c> value into a <c>Nullable&lt;Decimal&gt;</c> value.
        /// </summary>
        /// <param name="obj"><c>object</c> to convert.</param>
        /// <returns>A Decimal instance, if the conversion succeeds; else null.</returns>
        public static Decimal? TryConvertToDecimal(this Object obj)
        {
            try
            {
                return obj.ConvertToDecimal();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Try to convert an <c>object</c> value into text (string).
        /// </summary>
        /// <param name="obj"><c>object</c> to convert.</param>
        /// <returns><c>string</c> represenation of the object if the converion succeeds; else null.</returns>
        public static String TryConvertToText(this Object obj)
        {
            try
            {
                // The null-conditional call returns null for a null input without entering
                // ConvertToText.
                return obj?.ConvertToText();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Try to convert an <c>object</c> value into a <c>Nullable&lt;Boolean&gt;</c> value.
        /// </summary>
        /// <param name="obj">value to convert</param>
        /// <returns>a <c>bool</c> instance if the conversion succeed; else null.</returns>
        public static Boolean? TryConvertToBool(this Object obj)
        {
            try
            {
                return obj.ConvertToBool();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Try to convert an <c>object</c> value into a DateTime value, truncated to the date (i.e., the Time part will be zero).
        /// </summary>
        /// <param name="obj">value to convert</param>
        /// <returns>a <c>DateTime</c> instancee if the conversion succeed; else null.</returns>
        public static DateTime? TryConvertToDate(this Object obj)
        {
            try
            {
                return obj.ConvertToDate();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Try to convert an <c>object</c> value into a DateTime instance.
        /// </summary>
        /// <param name="obj">value to convert</param>
        /// <returns>a <c>DateTime</c> instance if the conversion succeed; else null.</returns>
        public static DateTime? TryConvertToDateTime(this Object obj)
        {
            try
            {
                return obj.ConvertToDateTime();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Try to convert an <c>object</c> value into a <c>TimeSpan</c> instance.
        /// </summary>
        /// <param name="obj">value to convert</param>
        /// <returns>a <c>TimeSpan</c> instance if the conversion succeed; else null.</returns>
        public static TimeSpan? TryConvertToTimeSpan(this Object obj)
        {
            try
            {
                return obj.ConvertToTimeSpan();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Convert an <c>object</c> value into a Nullable&lt;Int32&gt; instance.
        /// </summary>
        /// <param name="obj">value to convert</param>
        /// <returns>A <c>Nullable&lt;Int32&gt;</c> instance if the conversion succeeds; else throw <c>ConversionException</c>.</returns>
        public static Int32? ConvertToInt(this Object obj)
        {
            // The range check happens in System.Convert.ToInt32, which throws OverflowException
            // above Int32.MaxValue; TryConvertToInt turns that into null.
            if (obj == null || obj is DBNull)
                return null;

            // Both numeric values and text go through double, so any value that double.TryParse
            // accepts, such as "12.7", is accepted here as well.
            var value = obj.TryConvertToDouble();

            if (value == null)
                throw new ConversionException($"Value {obj} cannot be converted to int.");

            // Math.Round uses banker's rounding by default, so 2.5 becomes 2, 3.5 becomes 4 and
            // 12.7 becomes 13.
            return System.Convert.ToInt32(Math.Round(value.Value));
        }

        /// <summary>
        /// Convert an <c>object</c> value into a Nullable&lt;Int64&gt; instance.
        /// </summary>
        /// <param name="obj">value to convert</param>
        /// <returns>A <c>Nullable&lt;Int64&gt;</c> instance if the conversion succeeds; else throw <c>ConversionException</c>.</returns>
        public static Int64? ConvertToLong(this Object obj)
        {
            if (obj == null || obj is DBNull)
                return null;

            // Numeric inputs are rounded directly and skip the string round-trip that the fallback
            // below would otherwise do.
            if (obj.IsNumeric())
            {
                // The value passes through double, so integers above 2^53 can lose precision. For
                // example, 9007199254740993 becomes 9007199254740992.
                return (long)Math.Round(System.Convert.ToDouble(obj));
            }
            
            var value = obj.TryConvertToDouble();

            if (value == null)
                throw new ConversionException($"Value {obj} cannot be converted to float.");

            // Midpoints use banker's rounding, so "4.5" gives 4 and "5.5" gives 6.
            return System.Convert.ToInt64(Math.Round(value.Value));
        }

        /// <summary>
        /// Convert an <c>object</c> value into a Nullable&lt;Single&gt; instance.
        /// </summary>
        /// <param name="obj">value to convert</param>
        /// <returns>A <c>Nullable&lt;Single&gt;</c> instance if the conversion succeeds; else throw <c>ConversionException</c>.</returns>
        public static Single? ConvertToFloat(this Object obj)
        {
            if (obj == null || obj is DBNull)
                return null;

            if (obj.IsNumeric())
            {
                // Narrowing to single keeps about 7 significant digits. A double above
                // Single.MaxValue becomes infinity rather than throwing.
                return System.Convert.ToSingle(obj);
            }

            float result;

            // The parse uses the current culture, so "1,5" and "1.5" can give different results
            // depending on the thread's settings.
            if (!float.TryParse(obj.ToString(), out result))
                throw new ConversionException($"Value {obj} cannot be converted to float.");

            return result;
        }

        /// <summary>
        /// Convert an <c>object</c> value into a Nullable&lt;Double&gt; instance.
        /// </summary>
        /// <param name="obj">value to convert</param>
        /// <returns>A <c>Nullable&lt;Double&gt;</c> instance if the conversion succeeds; else throw <c>ConversionException</c>.</returns>
        public static Double? ConvertToDouble(this Object obj)
        {
            if (obj == null || obj is DBNull)
                return null;

            if (obj.IsNumeric())
            {
                // Int64 and UInt64 values above 2^53 are rounded to the nearest representable
                // double.
                return System.Convert.ToDouble(obj);
            }

            double result;

            // The parse uses the current culture's decimal and group separators, and
            // double.TryParse can also accept text such as the culture's NaN or infinity symbols.
            if (!double.TryParse(obj.ToString(), out result))
                throw new ConversionException($"Value {obj} cannot be converted to double.");

            return result;
        }

        /// <summary>
        /// Convert an <c>object</c> value into a Nullable&lt;Decimal&gt; instance.
        /// </summary>
        /// <param name="obj">value to convert</param>
        /// <returns>A <c>Nullable&lt;Decimal&gt;</c> instance if the conversion succeeds; else throw <c>ConversionException</c>.</returns>
        public static Decimal? ConvertToDecimal(this Object obj)
        {
            if (obj == null || obj is DBNull)
                return null;

            if (obj.IsNumeric())
            {
                // System.Convert.ToDecimal throws OverflowException for doubles or singles outside
                // the decimal range, including NaN and infinity; the Try wrapper maps this to
                // null.
                return System.Convert.ToDecimal(obj);
            }

            decimal result;

            // Like the other parsers, this one is culture-sensitive and accepts thousands
            // separators, so "1,000" may parse as 1000.
            if (!decimal.TryParse(obj.ToString(), out result))
                throw new ConversionException($"Value {obj} cannot be converted to decimal.");

            return result;
        }

        /// <summary>
        /// Converts an <c>object</c> value into string (text).
        /// </summary>
        /// <param name="obj">value to convert.</param>
        /// <returns><c>string</c> representation of the value, or null if the value is null.</returns>
        public static String ConvertToText(this Object obj)
        {
            if (obj == null)
                return null;

            // Strings are returned as the same instance, so an empty string stays empty and does
            // not become null.
            var str = obj as string;
            if (str != null)
                return str;

            if (obj is bool)
                return ((bool)obj).ToString();

            if (obj is int)
                return ((int)obj).ToString();

            if (obj is long)
                return ((long)obj).ToString();

            // The type-specific ToString calls use the current culture, so doubles, decimals and
            // dates can be formatted differently on different machines.
            if (obj is double)
                return ((double)obj).ToString();

            if (obj is decimal)
                return ((decimal)obj).ToString();

            if (obj is DateTime)
                return ((DateTime)obj).ToString();

            // Any other type falls back to its own ToString override. For types without one, this
            // is the type name.
            return obj.ToString();
        }

        /// <summary>
        /// Convert an <c>object</c> value into a  Nullable&lt;Boolean&gt; instance.
        /// </summary>
        /// <param name="obj">value to convert (the <c>ToString()</c> value must be either "Yes", "True", "No" or "False" (any case)</param>
        /// <returns>A <c>bool</c> instance if the conversion succeeds; else throw <c>ConversionException</c>.</returns>
        public static Boolean? ConvertToBool(this Object obj)
        {
            bool result;

            if (obj == null)
                return null;

            // A boxed bool is unboxed directly, which avoids a round-trip through ToString.
            if (obj is bool)
            {
                result = (bool)obj;
                return result;
            }

            var s = obj.ToString();
            // Boolean.TryParse matches "True" and "False" in any case and tolerates surrounding
            // whitespace.
            if (Boolean.TryParse(s, out result))
                return result;

            // This check adds "yes" and "no". "true" and "false" are repeated here but are already
            // handled by TryParse above.
            if (new[] { "yes", "true" }.Contains(s.ToLower()))
                return true;

            if (new[] { "no", "false" }.Contains(s.ToLower()))
                return false;

            // Numeric values such as 1 or 0 are not mapped to true or false and end up here.
            throw new ConversionException($"Value {obj} cannot be converted to bool.");
        }

        /// <summary>
        /// Convert an <c>object</c> value into a DateTime instance, truncated to the date (i.e., the Time part will be zero).
        /// </summary>
        /// <param name="obj">value to convert</param>
        /// <returns>a <c>DateTime</c> instancee if the conversion succeed; else throw <c>ConversionException</c>.</returns>
        public static DateTime? ConvertToDate(this Object obj)
        {
            DateTime result;

            if (obj == null)
                return null;

            if (obj is DateTime)
            {
                result = (DateTime)obj;
                // Date keeps the Kind and drops the time, so 2020-05-01 13:45 becomes 2020-05-01
                // 00:00.
                return result.Date;
            }

            // Parsing uses the current culture's date order, so "03/04/2020" can mean either March
            // 4 or April 3. Text that holds only a time gets today's date.
            if (DateTime.TryParse(obj.ToString(), out result))
                return result.Date;

            throw new ConversionException($"Value {obj} cannot be converted to date.");
        }

        /// <summary>
        /// Convert an <c>object</c> value into a DateTime instance.
        /// </summary>
        /// <param name="obj">value to convert</param>
        /// <returns>a <c>DateTime</c> instance if the conversion succeed; else throw <c>ConversionException</c>.</returns>
        public static DateTime? ConvertToDateTime(this Object obj)
        {
            DateTime result;

            if (obj == null)
                return null;

            if (obj is DateTime)
            {
                result = (DateTime)obj;
                return result;
            }

            // A string without a time gives midnight, and the Kind is usually Unspecified unless
            // the text carries an offset.
            if (DateTime.TryParse(obj.ToString(), out result))
                return result;

            throw new ConversionException($"Value {obj} cannot be converted to datetime.");
        }

        /// <summary>
        /// Convert an <c>object</c> value into a <c>TimeSpan</c> instance.
        /// </summary>
        /// <param name="obj">value to convert</param>
        /// <returns>a <c>TimeSpan</c> instance if the conversion succeed; else throw <c>ConversionException</c>.</returns>
        public static TimeSpan? ConvertToTimeSpan(this Object obj)
        {
            TimeSpan result;

            if (obj == null)
                return null;

            if (obj is TimeSpan)
            {
                result = (TimeSpan)obj;
                return result;
            }

            // TimeSpan.TryParse reads forms like "1.02:03:04" (days.hours:minutes:seconds). A bare
            // number such as "5" is read as 5 days, not seconds.
            if (TimeSpan.TryParse(obj.ToString(), out result))
                return result;

            throw new ConversionException($"Value {obj} cannot be converted to timespan.");
        }
    }
}
