using Fenleno.VAF.Helpers.Constants;
using Fenleno.VAF.Helpers.Helpers;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.VAF.Helpers.Extensions.TypedValue
{
    /// <summary>
    /// Contains extensions for converting between C# and M-Files types.
    /// </summary>
    public static class ConvertFromNetType
    {
        /// <summary>
        /// A logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Helper method for converting an object into a new <see cref="MFilesAPI.TypedValue"/> object of the given type.
        /// </summary>
        /// <param name="value">Value to be converted.</param>
        /// <param name="targetType">Type that the value will be converted to.</param>
        /// <param name="vault">M-Files vault.</param>
        /// <param name="normalizeWhitespaces">If set, the common whitespaces in a text field will be normalized.</param>
        /// <param name="valueListID">Property ValueList ID.</param>
        /// <param name="classID">Property Class ID. (ID of the class that is selected as lookup value)</param>
        /// <param name="createIfNotExists">Create the item if it doesn't exist?</param>
        /// <param name="searchTimeoutInSeconds">Timeout for search.</param>
        /// <param name="ownerItemId">Owner item for search. (Can be used when Class ID is connected to some property - the specific value selected for the other property)</param>
        /// <param name="parentItemId">Parent item for search. (Can be used when Class ID is from the item hierarchy - time sheet - employee = the owner of the hierarchy. Time sheet and employee are using the same Class ID as a lookup value.)</param>
        /// <param name="itemsSeparator">Items separator string.</param>
        /// <param name="objectConditions">Additional item search conditions.</param>
        /// <param name="valueListItemCaseSensitive">Should be found value case-sensitive?</param>
        /// <returns>The converted value.</returns>
        public static MFilesAPI.TypedValue ConvertDynamicTo(
            this object value,
            MFDataType targetType,
            Vault vault,
            bool normalizeWhitespaces = true,
            int valueListID = -1,
            int classID = -1,
            bool createIfNotExists = false,
            int searchTimeoutInSeconds = 60,
            int ownerItemId = -1,
            int parentItemId = -1,
            string itemsSeparator = ";",
            SearchConditions objectConditions = null,
            bool valueListItemCaseSensitive = false)
        {
            // A null input never throws; it yields an empty value of the requested type, so
            // callers can pass optional data straight through.
            if (value == null)
            {
                return TypedValueCreate.CreateEmptyTypedValue(targetType);
            }

            // Only the listed runtime types are handled; any other type (short, byte, Guid, a
            // list) falls through to an empty value without a warning.
            switch (value)
            {
                // Date and boolean conversions take no vault, so the lookup-related arguments are
                // ignored for them.
                case DateTime dateTimeValue:
                    return dateTimeValue.ConvertTo(targetType);
                case bool boolValue:
                    return boolValue.ConvertTo(targetType);
                // Numeric values are passed without a value list ID, so the lookup branches in
                // NumberToTypedValue, which need an ID of zero or more, never fire from here.
                case int intValue:
                    return intValue.ConvertTo(targetType, vault);
                case long longValue:
                    return longValue.ConvertTo(targetType, vault);
                case float floatValue:
                    return floatValue.ConvertTo(targetType, vault);
                case double doubleValue:
                    return doubleValue.ConvertTo(targetType, vault);
                case decimal decimalValue:
                    return decimalValue.ConvertTo(targetType, vault);
                // Only strings receive the lookup options, which allows a name to be resolved or
                // created in a value list.
                case string stringValue:
                    return stringValue.ConvertTo(
                        targetType,
                        vault,
                        normalizeWhitespaces,
                        valueListID,
                        classID,
                        createIfNotExists,
                        searchTimeoutInSeconds,
                        ownerItemId,
                        parentItemId,
                        itemsSeparator,
                        objectConditions,
                        valueListItemCaseSensitive);
            }

            // Reached for unsupported runtime types; the result is empty of the target type.
            return TypedValueCreate.CreateEmptyTypedValue(targetType);
        }

        /// <summary>
        /// Helper method for converting IEnumerable object into a new <see cref="MFilesAPI.TypedValue"/> object of the given type.
        /// </summary>
        /// <param name="value">Value to be converted.</param>
        /// <param name="targetType">Type that the value will be converted to.</param>
        /// <param name="vault">M-Files vault.</param>
        /// <param name="normalizeWhitespaces">If set, the common whitespaces in a text field will be normalized.</param>
        /// <returns>The converted value.</returns>
        public static MFilesAPI.TypedValue ConvertTo(this IEnumerable<object> value, MFDataType targetType, Vault vault, bool normalizeWhitespaces = true)
        {
            // An empty or null sequence gives an empty value of the target type rather than an
            // empty string.
            var result = new MFilesAPI.TypedValue();
            var items = value?.ToList() ?? new List<object>();

            if (!items.Any())
            {
                result.SetValueToNULL(targetType);
                return result;
            }

            switch (targetType)
            {
                case MFDataType.MFDatatypeText:
                    // Items are joined with ";" for single-line text, for example 1, 2 and 3 give
                    // "1;2;3", then the text is trimmed.
                    result.SetValue(targetType, string.Join(";", items));
                    result.TrimTextValue();
                    break;
                case MFDataType.MFDatatypeMultiLineText:
                    // Multi-line text places each item on its own line.
                    result.SetValue(targetType, string.Join("\n", items));
                    break;

                default:
                    // Any other target type is logged and set to empty.
                    Logger.Warn("Conversion from type {from} to type {to} is not possible.", "int", targetType);
                    result.SetValueToNULL(targetType);
                    break;
            }

            // Normalization runs after the switch, so it also applies to the empty result of the
            // default branch.
            if (normalizeWhitespaces)
            {
                result.NormalizeWhitespacesInTextValue();
            }

            return result;
        }

        /// <summary>
        /// Helper method for converting IEnumerable object into a new <see cref="MFilesAPI.TypedValue"/> object of the given type.
        /// </summary>
        /// <param name="value">Value to be converted.</param>
        /// <param name="targetType">Type that the value will be converted to.</param>
        /// <param name="vault">M-Files vault.</param>
        /// <param name="normalizeWhitespaces">If set, the common whitespaces in a text field will be normalized.</param>
        /// <param name="valueListID">Property ValueList ID. (Needed only for <see cref="MFDataType.MFDatatypeLookup"/> or <see cref="MFDataType.MFDatatypeMultiSelectLookup"/>)</param>
        /// <returns>The converted value.</returns>
        public static MFilesAPI.TypedValue ConvertTo(this IEnumerable<int> value, MFDataType targetType, Vault vault, int valueListID, bool normalizeWhitespaces = true)
        {
            var result = new MFilesAPI.TypedValue();
            // A null sequence is treated as empty.
            var items = value?.ToList() ?? new List<int>();

            if (!items.Any())
            {
                result.SetValueToNULL(targetType);
                return result;
            }

            switch (targetType)
            {
                case MFDataType.MFDatatypeText:
                    result.SetValue(targetType, string.Join(";", items));
                    result.TrimTextValue();
                    break;
                case MFDataType.MFDatatypeMultiLineText:
                    result.SetValue(targetType, string.Join("\n", items));
                    break;
                case MFDataType.MFDatatypeLookup:
                    if (!items.Any())
                    {
                        result.SetValueToNULL(targetType);
                    }

                    // A single-select lookup keeps only the first item; the rest are dropped. The
                    // item is passed as its ID in text form.
                    result = TypedValueCreate.CreateLookupTypedValue(vault, items.First().ToString(), valueListID, false);
                    break;
                case MFDataType.MFDatatypeMultiSelectLookup:
                    if (!items.Any())
                    {
                        result.SetValueToNULL(targetType);
                    }

                    // Every item becomes one selected ID of the multi-select lookup, in the order
                    // given.
                    result = TypedValueCreate.CreateMultiSelectLookupTypedValue(vault, items.Select(v => v.ToString()), valueListID, false);
                    break;
                default:
                    Logger.Warn("Conversion from type {from} to type {to} is not possible.", "int", targetType);
                    result.SetValueToNULL(targetType);
                    break;
            }

            // Normalization runs on the lookup results as well as on text.
            if (normalizeWhitespaces)
            {
                result.NormalizeWhitespacesInTextValue();
            }

            return result;
        }

        /// <summary>
        /// Helper method for converting a datetime into a new <see cref="MFilesAPI.TypedValue"/> object of the given type.
        /// </summary>
        /// <param name="value">Value to be converted.</param>
        /// <param name="targetType">Type that the value will be converted to.</param>
        /// <param name="format">Optional value format.</param>
        /// <returns>The converted value.</returns>
        public static MFilesAPI.TypedValue ConvertTo(this DateTime value, MFDataType targetType, string format = null)
        {
            var result = new MFilesAPI.TypedValue();

            switch (targetType)
            {
                case MFDataType.MFDatatypeDate:
                case MFDataType.MFDatatypeTime:
                    {
                        // Date and time values are stored as given, without changing the time
                        // zone.
                        result.SetValue(targetType, value);
                        break;
                    }

                case MFDataType.MFDatatypeTimestamp:
                    {
                        // Timestamps are stored in UTC; a DateTime of Kind Unspecified is taken as
                        // local time by ToUniversalTime.
                        result.SetValue(targetType, value.ToUniversalTime());
                        break;
                    }

                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    {
                        // Without a format, the shared date-time pattern is used; a supplied
                        // format uses the current thread culture.
                        if (string.IsNullOrWhiteSpace(format))
                        {
                            result.SetValue(targetType, value.ToString(Constants.Culture.DateTimePattern));
                        }
                        else
                        {
                            result.SetValue(targetType, value.ToString(format));
                        }

                        break;
                    }

                default:
                    Logger.Warn("Conversion from type {from} to type {to} is not possible.", "DateTime", targetType);
                    result.SetValueToNULL(targetType);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Helper method for converting a boolean into a new <see cref="MFilesAPI.TypedValue"/> object of the given type.
        /// </summary>
        /// <param name="value">Value to be converted.</param>
        /// <param name="targetType">Type that the value will be converted to.</param>
        /// <returns>The converted value.</returns>
        public static MFilesAPI.TypedValue ConvertTo(this bool value, MFDataType targetType)
        {
            var result = new MFilesAPI.TypedValue();

            switch (targetType)
            {
                case MFDataType.MFDatatypeBoolean:
                    result.SetValue(targetType, value);
                    break;
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    // Text output is "True" or "False", the .NET form that bool.TryParse reads
                    // back.
                    result.SetValue(targetType, value.ToString());
                    break;

                default:
                    Logger.Warn("Conversion from type {from} to type {to} is not possible.", "int", targetType);
                    result.SetValueToNULL(targetType);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Helper method for converting a integer into a new <see cref="MFilesAPI.TypedValue"/> object of the given type.
        /// </summary>
        /// <param name="value">Value to be converted.</param>
        /// <param name="targetType">Type that the value will be converted to.</param>
        /// <param name="vault">M-Files vault.</param>
        /// <param name="valueListID">Property ValueList ID. (Needed only for <see cref="MFDataType.MFDatatypeLookup"/> or <see cref="MFDataType.MFDatatypeMultiSelectLookup"/>)</param>
        /// <returns>The converted value.</returns>
        public static MFilesAPI.TypedValue ConvertTo(this int value, MFDataType targetType, Vault vault, int valueListID = -1)
        {
            return NumberToTypedValue(targetType, value, vault, valueListID);
        }

        /// <summary>
        /// Helper method for converting a long into a new <see cref="MFilesAPI.TypedValue"/> object of the given type.
        /// </summary>
        /// <param name="value">Value to be converted.</param>
        /// <param name="targetType">Type that the value will be converted to.</param>
        /// <param name="vault">M-Files vault.</param>
        /// <param name="valueListID">Property ValueList ID. (Needed only for <see cref="MFDataType.MFDatatypeLookup"/> or <see cref="MFDataType.MFDatatypeMultiSelectLookup"/>)</param>
        /// <returns>The converted value.</returns>
        public static MFilesAPI.TypedValue ConvertTo(this long value, MFDataType targetType, Vault vault, int valueListID = -1)
        {
            return NumberToTypedValue(targetType, value, vault, valueListID);
        }

        /// <summary>
        /// Helper method for converting a float into a new <see cref="MFilesAPI.TypedValue"/> object of the given type.
        /// </summary>
        /// <param name="value">Value to be converted.</param>
        /// <param name="targetType">Type that the value will be converted to.</param>
        /// <param name="vault">M-Files vault.</param>
        /// <param name="valueListID">Property ValueList ID. (Needed only for <see cref="MFDataType.MFDatatypeLookup"/> or <see cref="MFDataType.MFDatatypeMultiSelectLookup"/>)</param>
        /// <returns>The converted value.</returns>
        public static MFilesAPI.TypedValue ConvertTo(this float value, MFDataType targetType, Vault vault, int valueListID = -1)
        {
            return NumberToTypedValue(targetType, value, vault, valueListID);
        }

        /// <summary>
        /// Helper method for converting a double into a new <see cref="MFilesAPI.TypedValue"/> object of the given type.
        /// </summary>
        /// <param name="value">Value to be converted.</param>
        /// <param name="targetType">Type that the value will be converted to.</param>
        /// <param name="vault">M-Files vault.</param>
        /// <param name="valueListID">Property ValueList ID. (Needed only for <see cref="MFDataType.MFDatatypeLookup"/> or <see cref="MFDataType.MFDatatypeMultiSelectLookup"/>)</param>
        /// <returns>The converted value.</returns>
        public static MFilesAPI.TypedValue ConvertTo(this double value, MFDataType targetType, Vault vault, int valueListID = -1)
        {
            return NumberToTypedValue(targetType, value, vault, valueListID);
        }

        /// <summary>
        /// Helper method for converting a decimal into a new <see cref="MFilesAPI.TypedValue"/> object of the given type.
        /// </summary>
        /// <param name="value">Value to be converted.</param>
        /// <param name="targetType">Type that the value will be converted to.</param>
        /// <param name="vault">M-Files vault.</param>
        /// <param name="valueListID">Property ValueList ID. (Needed only for <see cref="MFDataType.MFDatatypeLookup"/> or <see cref="MFDataType.MFDatatypeMultiSelectLookup"/>)</param>
        /// <returns>The converted value.</returns>
        public static MFilesAPI.TypedValue ConvertTo(this decimal value, MFDataType targetType, Vault vault, int valueListID = -1)
        {
            return NumberToTypedValue(targetType, value, vault, valueListID);
        }

        /// <summary>
        /// Helper method for converting a string into a new <see cref="MFilesAPI.TypedValue"/> object of the given type.
        /// </summary>
        /// <param name="value">Value to be converted.</param>
        /// <param name="targetType">Type that the value will be converted to.</param>
        /// <param name="vault">M-Files vault.</param>
        /// <param name="normalizeWhitespaces">If set, the common whitespaces in a text field will be normalized.</param>
        /// <param name="valueListID">Property ValueList ID.</param>
        /// <param name="classID">Property Class ID. (ID of the class that is selected as lookup value)</param>
        /// <param name="createIfNotExists">Create the item if it doesn't exist?</param>
        /// <param name="searchTimeoutInSeconds">Timeout for search.</param>
        /// <param name="ownerItemId">Owner item for search. (Can be used when Class ID is connected to some property - the specific value selected for the other property)</param>
        /// <param name="parentItemId">Parent item for search. (Can be used when Class ID is from the item hierarchy - time sheet - employee = the owner of the hierarchy. Time sheet and employee are using the same Class ID as a lookup value.)</param>
        /// <param name="itemsSeparator">Items separator string.</param>
        /// <param name="objectConditions">Additional item search conditions.</param>
        /// <param name="valueListItemCaseSensitive">Should be found value case-sensitive?</param>
        /// <returns>The converted value.</returns>
        public static MFilesAPI.TypedValue ConvertTo(
            this string value,
            MFDataType targetType,
            Vault vault,
            bool normalizeWhitespaces = true,
            int valueListID = -1,
            int classID = -1,
            bool createIfNotExists = false,
            int searchTimeoutInSeconds = 60,
            int ownerItemId = -1,
            int parentItemId = -1,
            string itemsSeparator = ";",
            SearchConditions objectConditions = null,
            bool valueListItemCaseSensitive = false)
        {
            // The result starts empty of the target type, so a failed parse or an unsupported type
            // leaves an empty value rather than a missing one.
            var result = new MFilesAPI.TypedValue();
            result.SetValueToNULL(targetType);

            if (value == null)
            {
                return result;
            }

            switch (targetType)
            {
                case MFDataType.MFDatatypeText:
                    result.SetValue(targetType, value);
                    // Single-line text is trimmed but multi-line text is kept as is.
                    result.TrimTextValue();
                    break;
                case MFDataType.MFDatatypeMultiLineText:
                    result.SetValue(targetType, value);
                    break;
                case MFDataType.MFDatatypeBoolean:
                    SetBooleanValue(result, targetType, value);
                    break;
                case MFDataType.MFDatatypeInteger:
                    // The number is parsed as a double with the current culture, then rounded, so
                    // "2.5" becomes 2 through banker's rounding and "3.5" becomes 4. Values
                    // outside the Int32 range leave an empty value.
                    if (double.TryParse(value, out var doubleValue))
                    {
                        TrySetValueAsInt(doubleValue, result);
                    }

                    break;
                case MFDataType.MFDatatypeFloating:
                    if (double.TryParse(value, out var dotValue))
                    {
                        // Floating values are rounded to two decimals, for example "1.005" read as
                        // a double gives 1.0 or 1.01 depending on binary precision.
                        result.SetValue(targetType, Math.Round(dotValue, 2));
                    }

                    break;

                case MFDataType.MFDatatypeInteger64:
                    if (double.TryParse(value, out var dotValue2))
                    {
                        result.SetValue(targetType, Convert.ToInt64(Math.Round(dotValue2)));
                    }

                    break;
                case MFDataType.MFDatatypeDate:
                    // Only the date part is kept, so "2020-05-01 13:45" is stored as midnight of
                    // that day.
                    if (DateTime.TryParse(value, out var dateTimeValue))
                    {
                        result.SetValue(targetType, dateTimeValue.Date);
                    }

                    break;
                case MFDataType.MFDatatypeTime:
                case MFDataType.MFDatatypeTimestamp:
                    // Time and timestamp keep the parsed value as is, with no UTC conversion,
                    // unlike the DateTime overload for timestamps.
                    if (DateTime.TryParse(value, out var dateTimeValue2))
                    {
                        result.SetValue(targetType, dateTimeValue2);
                    }

                    break;
                case MFDataType.MFDatatypeLookup:
                    // The text is resolved by name; itemsSeparator is passed in case the text
                    // holds several names. When createIfNotExists is set, an item that is not
                    // found may be created in the vault.
                    result = TypedValueCreate.CreateLookupTypedValueByName(
                        vault,
                        value,
                        itemsSeparator,
                        valueListID,
                        createIfNotExists,
                        classID,
                        searchTimeoutInSeconds,
                        ownerItemId,
                        parentItemId,
                        objectConditions,
                        valueListItemCaseSensitive);

                    break;

                case MFDataType.MFDatatypeMultiSelectLookup:
                    // Each name separated by itemsSeparator becomes one selected item, with the
                    // same search and create rules as the single lookup.
                    result = TypedValueCreate.CreateMultiSelectLookupTypedValueByName(
                        vault,
                        value,
                        valueListID,
                        createIfNotExists,
                        classID,
                        searchTimeoutInSeconds,
                        ownerItemId,
                        parentItemId,
                        itemsSeparator,
                        objectConditions,
                        valueListItemCaseSensitive);
                    break;
                default:
                    Logger.Warn("Conversion from type {from} to type {to} is not possible.", "int", targetType);
                    break;
            }

            // Normalization also runs on non-text results.
            if (normalizeWhitespaces)
            {
                result.NormalizeWhitespacesInTextValue();
            }

            return result;
        }

        /// <summary>
        /// Helper method for setting a boolean property value.
        /// </summary>
        /// <param name="tv">Property that value will be changed.</param>
        /// <param name="targetType">New property data type.</param>
        /// <param name="value">New value, which will be set.</param>
        private static void SetBooleanValue(MFilesAPI.TypedValue tv, MFDataType targetType, string value)
        {
            // Accepts "true" and "false" in any case, then "Yes" and "No" in any case; any other
            // text leaves the value empty.
            if (bool.TryParse(value, out var boolValue))
            {
                tv.SetValue(targetType, boolValue);
            }
            else if (string.Equals(value, "Yes", StringComparison.OrdinalIgnoreCase))
            {
                tv.SetValue(targetType, true);
            }
            else if (string.Equals(value, "No", StringComparison.OrdinalIgnoreCase))
            {
                tv.SetValue(targetType, false);
            }
        }

        /// <summary>
        /// Helper method for converting a dynamic number parameter into a new <see cref="MFilesAPI.TypedValue"/> object of the given type.
        /// </summary>
        /// <param name="targetType">Type that the value will be converted to.</param>
        /// <param name="value">Number value to be converted.</param>
        /// <param name="vault">M-Files vault.</param>
        /// <param name="valueListID">Property ValueList ID. (Needed only for <see cref="MFDataType.MFDatatypeLookup"/> or <see cref="MFDataType.MFDatatypeMultiSelectLookup"/>)</param>
        /// <returns>The converted value.</returns>
        private static MFilesAPI.TypedValue NumberToTypedValue(MFDataType targetType, dynamic value, Vault vault, int valueListID)
        {
            // The value starts empty so that every branch that does not set it, including a failed
            // conversion, returns an empty value.
            MFilesAPI.TypedValue tv = new MFilesAPI.TypedValue();
            tv.SetValueToNULL(targetType);
            if (value == null || !NumberHelpers.IsNumeric(value))
            {
                return tv;
            }

            switch (targetType)
            {
                case MFDataType.MFDatatypeInteger:
                    TrySetValueAsInt(value, tv);
                    break;
                case MFDataType.MFDatatypeInteger64:
                    TrySetValueAsLong(value, tv);
                    break;
                case MFDataType.MFDatatypeFloating:
                    // Floating keeps full precision here, unlike the string overload, which rounds
                    // to two decimals.
                    tv.SetValue(targetType, Convert.ToDouble(value));
                    break;
                case MFDataType.MFDatatypeText:
                    TrySetValueAsText(targetType, value, tv);
                    tv.TrimTextValue();
                    break;
                case MFDataType.MFDatatypeMultiLineText:
                    TrySetValueAsText(targetType, value, tv);
                    break;
                case MFDataType.MFDatatypeLookup:
                    // A lookup is built only from an int with a value list ID of zero or more;
                    // long or fractional numbers leave the value empty.
                    if (value is int && valueListID >= 0)
                    {
                        tv = TypedValueCreate.CreateLookupTypedValue(vault, Convert.ToInt32(value).ToString(), valueListID, false);
                    }

                    break;
                case MFDataType.MFDatatypeMultiSelectLookup:
                    if (value is int && valueListID >= 0)
                    {
                        tv = TypedValueCreate.CreateMultiSelectLookupTypedValue(vault, new List<string>() { Convert.ToInt32(value).ToString() }, valueListID, false);
                    }

                    break;
                default:
                    // The runtime type of the number is logged, for example System.Double.
                    Logger.Warn("Conversion from type {from} to type {to} is not possible.", value.GetType(), targetType);
                    break;
            }

            return tv;
        }

        /// <summary>
        /// A help method for converting and setting a dynamic number parameter as a text value property.
        /// </summary>
        /// <param name="targetType">Text data type to be set.</param>
        /// <param name="value">Value to be converted and set.</param>
        /// <param name="tv">A property, for which we want to set the value.</param>
        private static void TrySetValueAsText(MFDataType targetType, dynamic value, MFilesAPI.TypedValue tv)
        {
            // A new instance created here is not seen by the caller, so the callers always pass
            // their own value.
            if (tv == null)
            {
                tv = new MFilesAPI.TypedValue();
            }

            // Whole numbers are written without a format; fractional ones use the shared decimal
            // format and culture.
            if (NumberHelpers.IsWholeNumber(value))
            {
                tv.SetValue(targetType, value?.ToString());
            }
            else if (value is float)
            {
                tv.SetValue(targetType, value.ToString(Constants.Culture.DecimalFormat, Constants.Culture.Current));
            }
            else if (value is double)
            {
                tv.SetValue(targetType, value.ToString(Constants.Culture.DecimalFormat, Constants.Culture.Current));
            }
            else if (value is decimal)
            {
                tv.SetValue(targetType, value.ToString(Constants.Culture.DecimalFormat, Constants.Culture.Current));
            }
        }

        /// <summary>
        /// A help method for converting and setting a dynamic number parameter as an integer value property.
        /// </summary>
        /// <param name="value">Value to be converted and set.</param>
        /// <param name="tv">A property, for which we want to set the value.</param>
        private static void TrySetValueAsInt(dynamic value, MFilesAPI.TypedValue tv)
        {
            if (tv == null)
            {
                tv = new MFilesAPI.TypedValue();
            }

            // The type is fixed to Integer, whatever type the caller asked for.
            var propertyDataType = MFDataType.MFDatatypeInteger;

            try
            {
                // An int is stored directly, before the whole-number check, which avoids a
                // conversion.
                if (value is int)
                {
                    tv.SetValue(propertyDataType, value);
                }
                else if (NumberHelpers.IsWholeNumber(value))
                {
                    tv.SetValue(propertyDataType, Convert.ToInt32(value));
                }
                else if (value is float)
                {
                    // Fractions are rounded to even, so 2.5 gives 2 and 3.5 gives 4.
                    tv.SetValue(propertyDataType, Convert.ToInt32(Math.Round((float)value)));
                }
                else if (value is double)
                {
                    tv.SetValue(propertyDataType, Convert.ToInt32(Math.Round((double)value)));
                }
                else if (value is decimal)
                {
                    tv.SetValue(propertyDataType, Convert.ToInt32(Math.Round((decimal)value)));
                }
            }
            catch (Exception)
            {
                tv.SetValueToNULL(propertyDataType);
            }
        }

        /// <summary>
        /// A help method for converting and setting a dynamic number parameter as a long value property.
        /// </summary>
        /// <param name="value">Value to be converted and set.</param>
        /// <param name="tv">A property, for which we want to set the value.</param>
        private static void TrySetValueAsLong(dynamic value, MFilesAPI.TypedValue tv)
        {
            if (tv == null)
            {
                tv = new MFilesAPI.TypedValue();
            }

            var propertyDataType = MFDataType.MFDatatypeInteger64;

            try
            {
                // An int is stored as is with the Integer64 type.
                if (value is int)
                {
                    tv.SetValue(propertyDataType, value);
                }
                else if (NumberHelpers.IsWholeNumber(value))
                {
                    tv.SetValue(propertyDataType, Convert.ToInt64(value));
                }
                else if (value is float)
                {
                    // A float holds about seven significant digits, so large values may have lost
                    // precision before rounding.
                    tv.SetValue(propertyDataType, Convert.ToInt64(Math.Round((float)value)));
                }
                else if (value is double)
                {
                    tv.SetValue(propertyDataType, Convert.ToInt64(Math.Round((double)value)));
                }
                else if (value is decimal)
                {
                    tv.SetValue(propertyDataType, Convert.ToInt64(Math.Round((decimal)value)));
                }
            }
            catch (Exception)
            {
                tv.SetValueToNULL(propertyDataType);
            }
        }
    }
}
