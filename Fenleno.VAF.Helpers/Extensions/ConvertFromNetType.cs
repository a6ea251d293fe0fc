/*
 * Extension methods that turn .NET values (collections, dates, booleans, numbers and strings) into
 * M-Files TypedValue objects of a requested MFDataType. Each overload switches on the target type
 * and either stores the value as it is, formats it as text, parses it, or hands lookup cases to
 * TypedValueCreate together with the vault and value list ID. All five numeric overloads box their
 * argument and share NumberToTypedValue, which fills a TypedValue that starts out as NULL through
 * the TrySetValueAsInt, TrySetValueAsLong and TrySetValueAsText helpers. A target type an overload
 * does not handle is logged as a Serilog warning and gives a NULL value of that type rather than
 * an exception.
 */
using MFilesAPI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.VAF.Helpers.Extensions
{
    public static class ConvertFromNetType
    {
        public static TypedValue ConvertTo(this IEnumerable<object> value, MFDataType targetType, Vault vault)
        {
            var result = new TypedValue();

            // A null sequence counts as empty, and ToList walks the input once so that Any and the
            // Join below do not enumerate it twice.
            var collection = value?.ToList() ?? new List<object>();

            if (!collection.Any())
            {
                // An empty or null input gives a NULL value of the requested type, whatever that
                // type is.
                result.SetValueToNULL(targetType);
                return result;
            }

            switch (targetType)
            {
                case MFDataType.MFDatatypeText:
                    // Each element is joined through its own ToString, so the elements 1 and "a"
                    // become "1;a".
                    result.SetValue(targetType, string.Join(";", collection));
                    break;
                case MFDataType.MFDatatypeMultiLineText:
                    result.SetValue(targetType, string.Join("\n", collection));
                    break;
                // Every other target, numeric and lookup types included, is logged and set to
                // NULL.
                default:
                    Log.Warning("Conversion from type {from} to type {to} is not possible.", "int", targetType);
                    result.SetValueToNULL(targetType);
                    break;
            }

            return result;
        }

        public static TypedValue ConvertTo(this IEnumerable<int> value, MFDataType targetType, Vault vault, int valueListID)
        {
            var result = new TypedValue();

            var collection = value?.ToList() ?? new List<int>();

            if (!collection.Any())
            {
                result.SetValueToNULL(targetType);
                return result;
            }

            switch (targetType)
            {
                case MFDataType.MFDatatypeText:
                    result.SetValue(targetType, string.Join(";", collection));
                    break;
                case MFDataType.MFDatatypeMultiLineText:
                    result.SetValue(targetType, string.Join("\n", collection));
                    break;
                case MFDataType.MFDatatypeLookup:
                    // A single lookup can hold only one item, so only the first ID is used: the
                    // IDs 5 and 7 produce a lookup built from "5", and 7 is dropped.
                    result = TypedValueCreate.CreateLookupTypedValue(collection.First().ToString(), valueListID, vault);
                    break;
                case MFDataType.MFDatatypeMultiSelectLookup:
                    // Every ID is passed as its string form, so each one becomes an item of the
                    // multi-select lookup.
                    result = TypedValueCreate.CreateMultiSelectLookupTypedValue(collection.Select(v => v.ToString()), valueListID, vault);
                    break;
                default:
                    Log.Warning("Conversion from type {from} to type {to} is not possible.", "int", targetType);
                    result.SetValueToNULL(targetType);
                    break;
            }

            return result;
        }

        public static TypedValue ConvertTo(this DateTime value, MFDataType targetType)
        {
            var result = new TypedValue();

            // No NULL preset is needed here, because every branch of the switch sets a value.
            switch (targetType)
            {
                case MFDataType.MFDatatypeDate:
                case MFDataType.MFDatatypeTime:
                case MFDataType.MFDatatypeTimestamp:
                    result.SetValue(targetType, value);
                    break;
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    // Both text types use Culture.DateTimePattern, so the time of day is kept even
                    // in a plain text field.
                    result.SetValue(targetType, value.ToString(Culture.DateTimePattern));
                    break;
                default:
                    Log.Warning("Conversion from type {from} to type {to} is not possible.", "DateTime", targetType);
                    result.SetValueToNULL(targetType);
                    break;
            }

            return result;
        }

        public static TypedValue ConvertTo(this bool value, MFDataType targetType)
        {
            var result = new TypedValue();

            switch (targetType)
            {
                case MFDataType.MFDatatypeBoolean:
                    result.SetValue(targetType, value);
                    break;
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    // bool.ToString gives "True" or "False", starting with a capital letter.
                    result.SetValue(targetType, value.ToString());
                    break;
                default:
                    Log.Warning("Conversion from type {from} to type {to} is not possible.", "int", targetType);
                    result.SetValueToNULL(targetType);
                    break;
            }

            return result;
        }

        /// <summary>
        /// The five numeric overloads differ only in the boxed type. With the default valueListID
        /// of -1, the lookup targets stay NULL, because NumberToTypedValue needs a list ID of 0 or
        /// more.
        /// </summary>
        public static TypedValue ConvertTo(this int value, MFDataType targetType, Vault vault, int valueListID = -1)
        {
            return NumberToTypedValue(targetType, value, vault, valueListID);
        }

        public static TypedValue ConvertTo(this long value, MFDataType targetType, Vault vault, int valueListID = -1)
        {
            return NumberToTypedValue(targetType, value, vault, valueListID);
        }

        public static TypedValue ConvertTo(this float value, MFDataType targetType, Vault vault, int valueListID = -1)
        {
            return NumberToTypedValue(targetType, value, vault, valueListID);
        }

        public static TypedValue ConvertTo(this double value, MFDataType targetType, Vault vault, int valueListID = -1)
        {
            return NumberToTypedValue(targetType, value, vault, valueListID);
        }

        public static TypedValue ConvertTo(this decimal value, MFDataType targetType, Vault vault, int valueListID = -1)
        {
            return NumberToTypedValue(targetType, value, vault, valueListID);
        }

        public static TypedValue ConvertTo(this string value, MFDataType targetType, Vault vault, int valueListID = -1,
            int classID = -1, bool createIfNotExists = false, int searchTimeoutInSeconds = 60, int ownerItemId = -1,
            int parentItemId = -1, string itemsSeparator = ";")
        {
            var result = new TypedValue();

            // Preset to NULL, so any parse below that fails, and the default case, leave an empty
            // value of the target type without further code.
            result.SetValueToNULL(targetType);

            if (value == null)
            {
                return result;
            }

            switch (targetType)
            {
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    result.SetValue(targetType, value);
                    break;
                case MFDataType.MFDatatypeBoolean:
                    // bool.TryParse accepts "true" or "FALSE" in any case and with surrounding
                    // white space, but "1" or "yes" fails and leaves NULL.
                    var boolParseSuccess = bool.TryParse(value, out var boolValue);
                    if (boolParseSuccess)
                    {
                        result.SetValue(targetType, boolValue);
                    }
                    break;
                case MFDataType.MFDatatypeInteger:
                    // Parsed as a double so input like "3.6" still becomes an integer, here 4.
                    // Math.Round uses banker's rounding, so "2.5" gives 2. A value outside Int32
                    // range gives an empty value.
                    var integerParseSuccess = double.TryParse(value, out double parsedIntegerValue);
                    if (integerParseSuccess)
                    {
                        // TrySetValueAsInt writes into result in place and always uses
                        // MFDatatypeInteger, the same type as this case.
                        TrySetValueAsInt(parsedIntegerValue, result);
                    }
                    break;
                case MFDataType.MFDatatypeFloating:
                    // double.TryParse reads the string with the current culture, so whether "1,5"
                    // parses depends on the culture's decimal separator.
                    var floatingParseSuccess = double.TryParse(value, out double floatingValue);
                    if (floatingParseSuccess)
                    {
                        // Text input is cut to two decimals, so "3.14159" is stored as 3.14. The
                        // numeric overloads store the full double.
                        result.SetValue(targetType, Math.Round(floatingValue, 2));
                    }

                    break;
                case MFDataType.MFDatatypeInteger64:
                    var integer64ParseSuccess = double.TryParse(value, out double integer64Value);
                    if (integer64ParseSuccess)
                    {
                        // Convert.ToInt64 throws OverflowException for a rounded value outside
                        // Int64 range, and this method does not catch it.
                        result.SetValue(targetType, Convert.ToInt64(Math.Round(integer64Value)));
                    }

                    break;
                case MFDataType.MFDatatypeDate:
                    var dateParseSuccess = DateTime.TryParse(value, out var dateValue);
                    if (dateParseSuccess)
                    {
                        // .Date drops the time of day, so a parsed string that includes a time is
                        // stored at midnight of the same day.
                        result.SetValue(targetType, dateValue.Date);
                    }

                    break;
                case MFDataType.MFDatatypeTime:
                case MFDataType.MFDatatypeTimestamp:
                    var timestampParseSuccess = DateTime.TryParse(value, out var timestampValue);
                    if (timestampParseSuccess)
                    {
                        // Time and Timestamp both keep the full parsed DateTime, date part
                        // included.
                        result.SetValue(targetType, timestampValue);
                    }

                    break;
                case MFDataType.MFDatatypeLookup:
                    // The string is treated as an item name; createIfNotExists, classID, owner and
                    // parent IDs and the search timeout are passed on to resolve the name or
                    // create the item.
                    result = TypedValueCreate.CreateLookupTypedValueByName(value, valueListID, vault, createIfNotExists, classID,
                        searchTimeoutInSeconds, ownerItemId, parentItemId);
                    break;
                case MFDataType.MFDatatypeMultiSelectLookup:
                    // itemsSeparator is passed to TypedValueCreate together with the whole string.
                    result = TypedValueCreate.CreateMultiSelectLookupTypedValueByName(value, valueListID, vault, createIfNotExists,
                        classID, searchTimeoutInSeconds, ownerItemId, parentItemId, itemsSeparator);
                    break;
                default:
                    Log.Warning("Conversion from type {from} to type {to} is not possible.", "int", targetType);
                    // result is still the NULL value from the preset, so no reset is needed.
                    break;
            }

            return result;
        }

        private static TypedValue NumberToTypedValue(MFDataType targetType, object value, Vault vault, int valueListID)
        {
            var result = new TypedValue();

            result.SetValueToNULL(targetType);

            // Values that IsNumeric rejects return the preset NULL value.
            if (value == null || !value.IsNumeric())
            {
                return result;
            }

            switch (targetType)
            {
                case MFDataType.MFDatatypeInteger:
                    // The helpers below fill result in place; if they fail, it ends as NULL of the
                    // target type.
                    TrySetValueAsInt(value, result);
                    break;
                case MFDataType.MFDatatypeInteger64:
                    TrySetValueAsLong(value, result);
                    break;
                case MFDataType.MFDatatypeFloating:
                    // Unlike the string overload, no rounding is done, so 3.14159 is stored
                    // unchanged.
                    result.SetValue(targetType, Convert.ToDouble(value));
                    break;
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    TrySetValueAsText(targetType, value, result);
                    break;
                case MFDataType.MFDatatypeLookup:
                    // Only a boxed int counts as an item ID: 5L or 5.0 leave the lookup NULL
                    // without a warning, and so does a valueListID below 0.
                    if (value is int && valueListID >= 0)
                    {
                        result = TypedValueCreate.CreateLookupTypedValue(
                                Convert.ToInt32(value).ToString(), valueListID, vault);
                    }

                    break;
                case MFDataType.MFDatatypeMultiSelectLookup:
                    if (value is int && valueListID >= 0)
                    {
                        result = TypedValueCreate.CreateMultiSelectLookupTypedValue(
                                new List<string>() { Convert.ToInt32(value).ToString() }, valueListID, vault);
                    }

                    break;
                default:
                    // Unlike the other overloads, the warning names the actual runtime type, such
                    // as System.Decimal.
                    Log.Warning("Conversion from type {from} to type {to} is not possible.", value.GetType(), targetType);
                    break;
            }

            return result;
        }

        private static void TrySetValueAsText(MFDataType targetType, object value, TypedValue tv)
        {
            tv = tv ?? new TypedValue();

            // Whole numbers use plain ToString, so 42 becomes "42". Fractional types use
            // Culture.DecimalFormat. A type that matches no branch leaves tv at the NULL its
            // caller set.
            if (value.IsWholeNumber())
            {
                tv.SetValue(targetType, value?.ToString());
            }
            else if (value is float)
            {
                var valueFloat = (float)value;
                tv.SetValue(targetType, valueFloat.ToString(Culture.DecimalFormat));
            }
            else if (value is double)
            {
                var valueDouble = (double)value;
                tv.SetValue(targetType, valueDouble.ToString(Culture.DecimalFormat));
            }
            else if (value is decimal)
            {
                var valueDecimal = (decimal)value;
                tv.SetValue(targetType, valueDecimal.ToString(Culture.DecimalFormat));
            }
        }

        private static void TrySetValueAsInt(object value, TypedValue tv)
        {
            tv = tv ?? new TypedValue();

            var type = MFDataType.MFDatatypeInteger;

            try
            {
                // A boxed int is passed as it is, without any conversion.
                if (value is int)
                {
                    tv.SetValue(type, value);
                }
                else if (value.IsWholeNumber())
                {
                    // Convert.ToInt32 throws OverflowException for a whole number outside Int32
                    // range, such as 3000000000L, and the catch below turns that into NULL.
                    tv.SetValue(type, Convert.ToInt32(value));
                }
                else if (value is float)
                {
                    // Math.Round uses banker's rounding before the cast, so 3.5f becomes 4 and
                    // 2.5f becomes 2. NaN or an out-of-range value throws and ends as NULL.
                    tv.SetValue(type, Convert.ToInt32(Math.Round((double)(float)value)));
                }
                else if (value is double)
                {
                    tv.SetValue(type, Convert.ToInt32(Math.Round((double)value)));
                }
                else if (value is decimal)
                {
                    tv.SetValue(type, Convert.ToInt32(Math.Round((decimal)value)));
                }
            }
            catch (Exception)
            {
                tv.SetValueToNULL(type);
            }
        }

        private static void TrySetValueAsLong(object value, TypedValue tv)
        {
            tv = tv ?? new TypedValue();

            var type = MFDataType.MFDatatypeInteger64;

            try
            {
                if (value is int)
                {
                    tv.SetValue(type, value);
                }
                else if (value.IsWholeNumber())
                {
                    // Whole-number types are widened with Convert.ToInt64. A value that does not
                    // fit throws and is caught below.
                    tv.SetValue(type, Convert.ToInt64(value));
                }
                else if (value is float)
                {
                    tv.SetValue(type, Convert.ToInt64(Math.Round((double)(float)value)));
                }
                else if (value is double)
                {
                    // Math.Round rounds half to even before the conversion to Int64, so 7.5
                    // becomes 8 and 6.5 becomes 6.
                    tv.SetValue(type, Convert.ToInt64(Math.Round((double)value)));
                }
                else if (value is decimal)
                {
                    tv.SetValue(type, Convert.ToInt64(Math.Round((decimal)value)));
                }
            }
            catch (Exception)
            {
                tv.SetValueToNULL(type);
            }
        }
    }
}
