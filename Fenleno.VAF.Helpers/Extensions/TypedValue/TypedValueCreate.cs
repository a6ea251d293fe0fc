using MFiles.VAF.Common;
using MFiles.VAF.Placeholders;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Constants;
using Fenleno.VAF.Helpers.Exceptions;
using Fenleno.VAF.Helpers.Extensions.ObjectConditions;
using Fenleno.VAF.Helpers.Extensions.ValueListItem;
using Fenleno.VAF.Helpers.Placeholders;
using ValueListItem = MFilesAPI.ValueListItem;

namespace Fenleno.VAF.Helpers.Extensions.TypedValue
{
    using TypedValue = MFilesAPI.TypedValue;

    /// <summary>
    /// Class to create typed values from differents sources.
    /// </summary>
    public static class TypedValueCreate
    {
        /// <summary>
        /// Creates a <see cref="TypedValue"/> from the given <paramref name="expression"/>.
        /// </summary>
        /// <param name="sourceObject">The source object.</param>
        /// <param name="expression">The expression passed.</param>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="valueList">The type id of value list to look up for <see cref="Lookup"/> or <see cref="Lookups"/> <see cref="TypedValue"/> lookups.</param>
        /// <param name="normalizeWhitespaces">Boolean that controls whether whitespaces should be normalized or not.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateDynamicTypedValue(this ObjVerEx sourceObject, string expression, MFDataType dataType, int valueList, bool normalizeWhitespaces = true)
        {
            // A blank expression always gives an empty value of the requested type, and no
            // placeholder expansion is tried.
            if (string.IsNullOrWhiteSpace(expression))
                return dataType.CreateEmptyTypedValue();

            var expanded = sourceObject?.ExpandPlaceholders(expression, Placeholders.Defaults.DefaultPlaceholderTemplateSettings(true));


            var expandedTypedValues = expanded?.GetExpandedValues<TypedValue>();

            // Date, time and timestamp fields take their value from the typed values the
            // placeholders expand to, not from the expanded text, so no culture parsing is
            // involved. If the source object is null, these values are null too.
            if (dataType == MFDataType.MFDatatypeTimestamp)
                return ConvertExpressionToTimestampTv(expandedTypedValues);
            if (dataType == MFDataType.MFDatatypeDate)
                return ConvertExpressionToDateTv(expandedTypedValues);
            if (dataType == MFDataType.MFDatatypeTime)
                return ConvertExpressionToTimeTv(expandedTypedValues);

            // Every other type except lookups and booleans is parsed from the expanded text. A
            // null source object gives null text, which the parsers turn into an empty value.
            if (!(dataType == MFDataType.MFDatatypeLookup || dataType == MFDataType.MFDatatypeMultiSelectLookup || dataType==MFDataType.MFDatatypeBoolean))
                return CreateSimpleTypedValue(dataType, expanded?.Text, normalizeWhitespaces);

            // Lookups and booleans are built from the expanded typed values; when nothing expands,
            // the result is an empty value of the requested type.
            return (expandedTypedValues == null || !expandedTypedValues.Any()) ? dataType.CreateEmptyTypedValue() : CreateComplexTypedValue(dataType, expandedTypedValues, valueList);
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> from the given <paramref name="expression"/>.
        /// </summary>        
        /// <param name="expression">The expression passed.</param>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="valueList">The type id of value list to look up for <see cref="Lookup"/> or <see cref="Lookups"/> <see cref="TypedValue"/> lookups.</param>
        /// <param name="normalizeWhitespaces">Boolean that controls whether whitespaces should be normalized or not.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateDynamicTypedValue(this string expression, MFDataType dataType, int valueList, bool normalizeWhitespaces = true)
        {
            // The string overload expands no placeholders, so the expression is parsed as it
            // stands.
            if (string.IsNullOrWhiteSpace(expression))
                return dataType.CreateEmptyTypedValue();

            var expanded = expression;

            // Lookup, multi-select lookup and boolean types cannot be built from raw text here and
            // always come back empty.
            if (!(dataType == MFDataType.MFDatatypeLookup || dataType == MFDataType.MFDatatypeMultiSelectLookup || dataType==MFDataType.MFDatatypeBoolean))
                return CreateSimpleTypedValue(dataType, expanded, normalizeWhitespaces);

            return dataType.CreateEmptyTypedValue();
        }

        /// <summary>
        /// Creates an empty <see cref="TypedValue"/>.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateEmptyTypedValue(this MFDataType dataType)
        {
            var value = new TypedValueClass();
            value.SetValueToNULL(dataType);
            return value;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with text.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="text">The text value.</param>
        /// <param name="normalizeWhitespaces">Boolean that controls whether whitespaces should be normalized or not.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateTextTypedValue(this MFDataType dataType, string text, bool normalizeWhitespaces = true)
        {
            var value = new TypedValueClass();
            value.SetValue(dataType, text);

            // Only single-line text is trimmed; multi-line text keeps its leading and trailing
            // whitespace unless normalization changes it.
            if (dataType == MFDataType.MFDatatypeText)
                value.TrimTextValue();

            if (normalizeWhitespaces)
                value.NormalizeWhitespacesInTextValue();
            return value;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with boolean.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The boolean string value.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateBooleanTypedValue(this MFDataType dataType, string value)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (string.IsNullOrWhiteSpace(value))
                return typedValue;

            // Parsing happens after the thread culture has been switched to the user's culture, so
            // the outcome depends on that culture.
            Culture.SetThreadCultureToUserCulture();
            var tryParse = bool.TryParse(value, out var vbool);
            if (tryParse)
            {
                typedValue.SetValue(dataType, vbool);
            }
            else
            {
                // Text that is neither "true" nor "false" (case is ignored) throws rather than
                // giving an empty value.
                throw new Exception($"Error converting value {value} to boolean.");
            }

            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with boolean.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The boolean nullable value.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateBooleanTypedValue(this MFDataType dataType, bool? value)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (value.HasValue)
                typedValue.SetValue(dataType, value.Value);

            return typedValue;
        }
        /// <summary>
        /// Creates a <see cref="TypedValue"/> with float point number.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The float point number string value.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateFloatingTypedValue(this MFDataType dataType, string value, string culture = null)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (string.IsNullOrWhiteSpace(value))
                return typedValue;

            Culture.SetThreadCultureToUserCulture();
            double parsedValue = 0;
            // A culture-specific parse comes first when a culture is given; if it fails, the value
            // is parsed again with the current thread culture before the method gives up.
            if (!string.IsNullOrWhiteSpace(culture) && TryParseDouble(value, culture, out parsedValue))
            {
                typedValue.SetValue(dataType, parsedValue);
            }
            else if (double.TryParse(value, out var vdouble))
            {
                typedValue.SetValue(dataType, vdouble);
            }
            else
            {
                throw new Exception($"Error converting value {value} to float point number.");
            }

            return typedValue;
        }
        /// <summary>
        /// Tries the parse double.
        /// </summary>
        /// <param name="num">The string to be parsed to float.</param>
        /// <param name="culture">The culture of the value.</param>
        /// <param name="val">The converted value.</param>
        /// <returns>True if the value was parsed, otherwise false.</returns>
        private static bool TryParseDouble(string num, string culture, out double val)
        {
            try
            {
                // An unknown culture name throws inside the constructor; the catch turns that, and
                // any parse error, into a false result.
                val = double.Parse(num, new System.Globalization.CultureInfo(culture).NumberFormat);
                return true;
            }
            catch (Exception)
            {
                val = 0;
                return false;
            }
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with float point number.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The float point number nullable value.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateFloatingTypedValue(this MFDataType dataType, float? value)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (value.HasValue)
                typedValue.SetValue(dataType, value.Value);

            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with an integer number.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The integer number string value.</param>
        /// <param name="culture">The culture used in the thread.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateIntegerTypedValue(this MFDataType dataType, string value, string culture = null)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (string.IsNullOrWhiteSpace(value))
                return typedValue;

            Culture.SetThreadCultureToUserCulture();

            int parsedValue = 0;
            // A value parsed with the given culture is returned here; otherwise the
            // thread-culture parse below decides whether the method returns or throws.
            if (!string.IsNullOrWhiteSpace(culture) && TryParseInt(value, culture, out parsedValue))
            {
                typedValue.SetValue(dataType, parsedValue);
                return typedValue;
            }

            // Otherwise integers are returned only when they parse under the thread culture.
            if (int.TryParse(value, out var vint))
            {
                typedValue.SetValue(dataType, vint);
                return typedValue;
            }

            throw new Exception($"Error converting value {value} to integer.");
        }
        /// <summary>
        /// Tries to parse an int.
        /// </summary>
        /// <param name="num">The string o be parsed to int.</param>
        /// <param name="culture">The culture of the value.</param>
        /// <param name="val">The parsed value.</param>
        /// <returns>True if the value was parsed, otherwise false.</returns>
        private static bool TryParseInt(string num, string culture, out int val)
        {
            try
            {
                val = int.Parse(num, new System.Globalization.CultureInfo(culture).NumberFormat);
                return true;
            }
            catch (Exception)
            {
                val = 0;
                return false;
            }
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with an integer number.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The integer number nullable value.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateIntegerTypedValue(this MFDataType dataType, int? value)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (value.HasValue)
                typedValue.SetValue(dataType, value.Value);

            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with an integer64 number.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The integer64 number string value.</param>
        /// <param name="culture">The culture used in the thread.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateInteger64TypedValue(this MFDataType dataType, string value, string culture = null)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (string.IsNullOrWhiteSpace(value))
                return typedValue;

            Culture.SetThreadCultureToUserCulture();
            long parsedValue = 0;
            // Same order as the integer case: a successful culture parse is returned, otherwise
            // the thread-culture parse below decides the result.
            if (!string.IsNullOrWhiteSpace(culture) && TryParseLong(value, culture, out parsedValue))
            {
                typedValue.SetValue(dataType, parsedValue);
                return typedValue;
            }

            if (long.TryParse(value, out var vlong))
            {
                typedValue.SetValue(dataType, vlong);
                return typedValue;
            }
            throw new Exception($"Error converting value {value} to long.");
        }
        /// <summary>
        /// Tries to parse the value as a long value.
        /// </summary>
        /// <param name="num">The string to be parsed.</param>
        /// <param name="culture">The culture of the value.</param>
        /// <param name="val">The long value.</param>
        /// <returns>True if the value was parsed, otherwise false.</returns>
        private static bool TryParseLong(string num, string culture, out long val)
        {
            try
            {
                // An unknown culture name or bad input yields false instead of throwing.
                val = long.Parse(num, new System.Globalization.CultureInfo(culture).NumberFormat);
                return true;
            }
            catch (Exception)
            {
                val = 0;
                return false;
            }
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with an integer64 number.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The integer64 number nullable value.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateInteger64TypedValue(this MFDataType dataType, long? value)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (value.HasValue)
                typedValue.SetValue(dataType, value.Value);

            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with a date.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The date string value.</param>
        /// <param name="culture">The culture string value.</param>
        /// <param name="format">The format to parse the value into a date if the culture is not supported.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateDateTypedValue(this MFDataType dataType, string value, string culture, string format)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (string.IsNullOrWhiteSpace(value))
                return typedValue;

            Culture.SetThreadCultureToUserCulture();

            // ParseDateTime throws when no parse succeeds, so bad input never yields an empty
            // value here.
            var dt = ParseDateTime(value, culture, format);

            // Parsed dates without a kind are marked UTC, and the value set below is forced to UTC
            // in all cases. No clock shift is applied, only the kind changes.
            if (dt.Kind == DateTimeKind.Unspecified)
                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);

            typedValue.SetValue(dataType, DateTime.SpecifyKind(dt, DateTimeKind.Utc));

            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with a date.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The date string value.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateDateTypedValue(this MFDataType dataType, string value)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (string.IsNullOrWhiteSpace(value))
                return typedValue;

            Culture.SetThreadCultureToUserCulture();
            var tryParse = DateTime.TryParse(value, out var vdate);
            if (tryParse)
            {
                // The parsed wall-clock value is relabeled as UTC without any time shift.
                typedValue.SetValue(dataType, DateTime.SpecifyKind(vdate, DateTimeKind.Utc));
            }
            else
            {
                throw new Exception($"Error converting value {value} to date.");
            }

            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with a date.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The date nullable value.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateDateTypedValue(this MFDataType dataType, DateTime? value)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (value.HasValue)
                typedValue.SetValue(dataType, value.Value);

            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with a time.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The time string value.</param>
        /// <param name="culture">The culture string value.</param>
        /// <param name="format">The format to parse the value into a date if the culture is not supported.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateTimeTypedValue(this MFDataType dataType, string value, string culture, string format)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (string.IsNullOrWhiteSpace(value))
                return typedValue;

            Culture.SetThreadCultureToUserCulture();

            var dt = ParseDateTime(value, culture, format);

            // An unspecified kind is labeled UTC; a value that already carries a kind keeps it.
            if (dt.Kind == DateTimeKind.Unspecified)
                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);

            typedValue.SetValue(dataType, dt);

            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with a time.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The time string value.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateTimeTypedValue(this MFDataType dataType, string value)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (string.IsNullOrWhiteSpace(value))
                return typedValue;

            Culture.SetThreadCultureToUserCulture();
            var tryParse = DateTime.TryParse(value, out var vdate);
            if (tryParse)
            {
                if (vdate.Kind == DateTimeKind.Unspecified)
                    vdate = DateTime.SpecifyKind(vdate, DateTimeKind.Utc);
                typedValue.SetValue(dataType, vdate);
            }
            else
            {
                throw new Exception($"Error converting value {value} to time.");
            }

            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with a time.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The time nullable value.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateTimeTypedValue(this MFDataType dataType, DateTime? value)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (value.HasValue)
                typedValue.SetValue(dataType, value.Value);

            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with a timestamp.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The timestamp string value.</param>
        /// <param name="culture">The culture string value.</param>
        /// <param name="format">The format to parse the value into a date when the timestamp is from a platform (AWS, Azure) where the culture is not supported.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateTimestampTypeValue(this MFDataType dataType, string value, string culture, string format)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (string.IsNullOrWhiteSpace(value))
                return typedValue;

            Culture.SetThreadCultureToUserCulture();
            var dt = ParseDateTime(value, culture, format);

            if (dt.Kind == DateTimeKind.Unspecified)
                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);

            typedValue.SetValue(dataType, dt);

            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with a timestamp.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The timestamp string value.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateTimestampTypeValue(this MFDataType dataType, string value)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (string.IsNullOrWhiteSpace(value))
                return typedValue;

            Culture.SetThreadCultureToUserCulture();
            var tryParse = DateTime.TryParse(value, out var vdate);
            if (tryParse)
            {
                // A string is tried as a date first; only when that fails is it tried as a number,
                // and the number is stored as the timestamp value.
                typedValue.SetValue(dataType, vdate);
            }
            else if (double.TryParse(value, out var vdouble))
            {
                typedValue.SetValue(dataType, vdouble);
            }
            else
            {
                throw new Exception($"Error converting value {value} to timestamp.");
            }

            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> with a timestamp.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The timestamp nullable value.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateTimestampTypeValue(this MFDataType dataType, DateTime? value)
        {
            var typedValue = new TypedValueClass();
            typedValue.SetValueToNULL(dataType);

            if (value.HasValue)
                typedValue.SetValue(dataType, value.Value);

            return typedValue;
        }

        /// <summary>
        /// Parses a <see cref="DateTime"/> from a string.
        /// </summary>
        /// <param name="value">The date string value.</param>
        /// <param name="culture">The culture string value.</param>
        /// <param name="format">The format to parse the value into a date if the culture is not supported.</param>
        /// <returns>A <see cref="DateTime"/>.</returns>
        private static DateTime ParseDateTime(string value, string culture, string format)
        {
            DateTime dt = default;
            // Lookup order: the given culture with the explicit format, then that culture's full
            // date-time pattern, then the explicit format under the thread culture, and last a
            // general parse under the thread culture.
            if (!string.IsNullOrWhiteSpace(culture))
            {
                if (TryParseDateTimeWithCulture(value, culture, format, out dt))
                    return dt;
            }

            // This TryParseExact runs again when culture parsing failed, for example because the
            // culture name is unknown, this time with the thread's current culture.
            if (!string.IsNullOrWhiteSpace(format) && DateTime.TryParseExact(value, format, System.Threading.Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.None, out var vdate))
                return vdate;

            if (DateTime.TryParse(value, out var vdate2))
                return vdate2;

            throw new Exception($"Error converting value {value} to date.");
        }

        /// <summary>
        /// Tries to parse a string value to <see cref="DateTime"/> with given culture and format.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <param name="culture">The culture of the date value.</param>
        /// <param name="format">The format to parse the value to a date.</param>
        /// <param name="dt">The converted <see cref="DateTime"/>.</param>
        /// <returns>A boolean</returns>
        private static bool TryParseDateTimeWithCulture(string value, string culture, string format, out DateTime dt)
        {
            try
            {
                // Constructing an unknown culture throws; the catch below turns that into a false
                // result so the caller can fall back.
                var cult = string.IsNullOrWhiteSpace(culture) ? System.Globalization.CultureInfo.InvariantCulture : new System.Globalization.CultureInfo(culture);

                if (!string.IsNullOrWhiteSpace(format) && DateTime.TryParseExact(value, format, cult,
                    System.Globalization.DateTimeStyles.None, out var vdate1))
                {
                    dt = vdate1;
                    return true;
                }

                // Without a matching explicit format, only the culture's full date-time pattern is
                // accepted exactly; shorter forms reach the thread-culture fallbacks in the
                // caller.
                if (DateTime.TryParseExact(value, cult.DateTimeFormat.FullDateTimePattern, cult,
                    System.Globalization.DateTimeStyles.None, out var vdate2))
                {
                    dt = vdate2;
                    return true;
                }

                dt = default;
                return false;
            }
            catch (Exception)
            {
                dt = default;
                return false;
            }
        }

        #region LOOKUPS

        /// <summary>
        /// Creates a <see cref="TypedValue"/> of type Lookup.
        /// </summary>
        /// <param name="vault">The <see cref="Vault"/>.</param>
        /// <param name="idOrGuid">The vaule list item ID in M-Files or its guid.</param>
        /// <param name="valueListId">The value list id where the item exists.</param>
        /// <param name="isDisplayId">Boolean used to identify if the ID passed is an Id, the GUID or the DisplayId.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateLookupTypedValue(this Vault vault, string idOrGuid, int valueListId, bool isDisplayId = false)
        {
            Culture.SetThreadCultureToUserCulture();
            var lookup = new Lookup();
            lookup.ObjectType = valueListId;
            // A GUID is resolved to the item ID through the vault; otherwise the string is taken
            // as a display ID or as a numeric ID.
            if (idOrGuid.IsValidGuid())
                lookup.SetLookupValue(vault?.ValueListItemOperations?.GetValueListItemIDByGUID(valueListId, idOrGuid, false));
            else
            {
                if (isDisplayId)
                {
                    // An unresolved display ID gives null, and SetLookupValue then throws
                    // PropertySetException.
                    lookup.SetLookupValue(vault?.ValueListItemOperations?.GetValueListItemByDisplayID(valueListId, idOrGuid)?.ID);
                }
                else
                {
                    lookup.SetLookupValue(idOrGuid);
                }
            }


            // The display name is looked up again by the resolved ID, so this makes one more vault
            // call after the ID has been found.
            lookup.DisplayValue = vault?.ValueListItemOperations?.GetValueListItemByID(valueListId, lookup.Item)?.Name;

            var typedValue = new TypedValueClass();
            typedValue.SetValueToLookup(lookup);
            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> of type Lookup.
        /// </summary>
        /// <param name="vault">The <see cref="Vault"/>.</param>
        /// <param name="id">The vaule list item ID.</param>
        /// <param name="valueListId">The value list id where the item exists.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateLookupTypedValue(this Vault vault, int id, int valueListId)
        {
            var lookup = new Lookup()
            {
                ObjectType = valueListId,
                Item = id,
            };

            lookup.DisplayValue = vault?.ValueListItemOperations?.GetValueListItemByID(valueListId, lookup.Item)?.Name;

            var typedValue = new TypedValueClass();
            typedValue.SetValueToLookup(lookup);
            return typedValue;
        }

        /// <summary>
        /// Sets <see cref="Lookup"/> id.
        /// </summary>
        /// <param name="lookup">The <see cref="Lookup"/>.</param>
        /// <param name="id">The value list item ID.</param>
        /// <returns>Throws an exception if null value.</returns>
        private static void SetLookupValue(this Lookup lookup, int? id)
        {
            // A null ID, from a failed GUID or display-ID lookup or a null vault, throws instead
            // of producing an empty lookup.
            if (!id.HasValue)
            {
                throw new PropertySetException("PropertySetError");
            }
            lookup.Item = id.Value;
        }

        /// <summary>
        /// Sets <see cref="Lookup"/> id.
        /// </summary>
        /// <param name="lookup">The <see cref="Lookup"/>.</param>
        /// <param name="idOrGuid">The value list item ID in M-Files.</param>
        private static void SetLookupValue(this Lookup lookup, string idOrGuid)
        {
            // Non-numeric text throws PropertySetException.
            if (!int.TryParse(idOrGuid, out var id))
            {
                throw new PropertySetException("PropertySetError");
            }

            lookup.Item = id;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> of type Lookup, by the name on that value list if exists.
        /// </summary>
        /// <param name="vault">The <see cref="Vault"/>.</param>
        /// <param name="itemsStr">A string with values separated by the semicolon.</param>
        /// <param name="itemsSeparator">The item's separator.</param>
        /// <param name="valueListID">The value list id where the item exists.</param>
        /// <param name="createIfNotExists">Boolean that controls whether create or not the value list item if it does not exists.</param>
        /// <param name="classID">The class id of the object if it does not exists and we need to create it in the case of the value list is an object type.</param>
        /// <param name="searchTimeoutInSeconds">The timeout to be used when creating the title's placeholder expanded.</param>
        /// <param name="ownerItemId">The id of the owner item.</param>        
        /// <param name="parentItemId">The id of the parent item.</param>
        /// <param name="objectConditions">The <see cref="SearchConditions"/> that an object has to match (only applied if the value list is an object type).</param>
        /// <param name="valueListItemCaseSensitive">Boolean that controls whether whether to search for the value list item in a case sensitive fashion or not.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateLookupTypedValueByName(this Vault vault, string itemsStr, string itemsSeparator, int valueListID, bool createIfNotExists, int classID, int searchTimeoutInSeconds, int ownerItemId, int parentItemId, SearchConditions objectConditions, bool valueListItemCaseSensitive)
        {
            // With a separator present, only the first non-blank part is used; "; A ; B" gives " A
            // ", untrimmed.
            if (!string.IsNullOrWhiteSpace(itemsSeparator) && (itemsStr?.Contains(itemsSeparator) ?? false))
                itemsStr = itemsStr.Split(new[] { itemsSeparator }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(i => !string.IsNullOrWhiteSpace(i));

            return CreateLookupTypedValueByName(vault, itemsStr, valueListID, createIfNotExists, classID, searchTimeoutInSeconds, ownerItemId, parentItemId, objectConditions, valueListItemCaseSensitive);
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> of type Lookup, by the name on that value list if exists.
        /// </summary>
        /// <param name="vault">The <see cref="Vault"/>.</param>
        /// <param name="title">The value list item title.</param>
        /// <param name="valueListId">The value list id where the item exists.</param>
        /// <param name="createIfNotExists">Boolean that controls whether create or not the value list item if it does not exists.</param>
        /// <param name="classId">The class id of the object if it does not exists and we need to create it in the case of the value list is an object type.</param>
        /// <param name="searchTimeoutInSeconds">The timeout to be used when creating the title's placeholder expanded.</param>
        /// <param name="ownerItemId">The id of the owner item.</param>        
        /// <param name="parentItemId">The id of the parent item.</param>
        /// <param name="objectConditions">The <see cref="SearchConditions"/> that an object has to match (only applied if the value list is an object type).</param>
        /// <param name="valueListItemCaseSensitive">Boolean that controls whether whether to search for the value list item in a case sensitive fashion or not.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateLookupTypedValueByName(this Vault vault, string title, int valueListId, bool createIfNotExists = false, int classId = -1, int searchTimeoutInSeconds = 60, int ownerItemId = -1, int parentItemId = -1, SearchConditions objectConditions = null,bool valueListItemCaseSensitive = false)
        {
            var valueList = vault?.ValueListOperations?.GetValueList(valueListId);

            // An unknown value list or a null vault gives an empty lookup instead of throwing.
            if (valueList == null)
                return MFDataType.MFDatatypeLookup.CreateEmptyTypedValue();

            // For real object types: create if missing, search with the class filter when a class
            // is given, or search by title without it. For plain value lists: create the item if
            // missing, or look it up by name. A title that is not found without creation gives an
            // empty lookup.
            int? itemId = valueList.RealObjectType ? (createIfNotExists ? vault.GetOrCreateObject(title, valueListId, classId, searchTimeoutInSeconds, objectConditions)?.ID : classId > -1 ? vault.TryGetObject(valueListId, classId, title, searchTimeoutInSeconds, objectConditions)?.ID : vault.GetObject(title, valueListId, searchTimeoutInSeconds, objectConditions)?.ID) : (createIfNotExists ? vault.GetOrCreateValueListItem(title, valueListId, ownerItemId, parentItemId, valueListItemCaseSensitive)?.ID : vault.GetValueListItem(valueListId, title, valueListItemCaseSensitive)?.ID);

            if (!itemId.HasValue)
                return MFDataType.MFDatatypeLookup.CreateEmptyTypedValue();

            return vault.CreateLookupTypedValue(itemId.Value, valueListId);
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> of type multi select Lookup <see cref="Lookups"/>.
        /// </summary>
        /// <param name="vault">The <see cref="Vault"/>.</param>
        /// <param name="throwIfNotExists">Boolean that controls whether to throw an exception if the value list item does not exist or not.</param>
        /// <param name="idsOrGuids">The vaule list items IDs in M-Files or their guids.</param>
        /// <param name="valueListId">The value list id where the item exists.</param>
        /// <param name="isDisplayId">Boolean used to identify if the IDs passed are the Ids, the GUIDs or the DisplayIds.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateMultiSelectLookupTypedValue(this Vault vault, bool throwIfNotExists, IEnumerable<string> idsOrGuids, int valueListId, bool isDisplayId = false)
        {
            Culture.SetThreadCultureToUserCulture();
            var lookups = new Lookups();
            // A null sequence gives an empty multi-select value.
            foreach (var idOrGuid in idsOrGuids ?? new string[0])
            {
                var lookup = new Lookup();

                // Resolution failures here throw PropertySetException whatever throwIfNotExists
                // is, because they happen outside the try block.
                if (idOrGuid.IsValidGuid())
                    lookup.SetLookupValue(vault?.ValueListItemOperations?.GetValueListItemIDByGUID(valueListId,
                        idOrGuid, false));
                else
                {
                    if (isDisplayId)
                    {
                        lookup.SetLookupValue(vault?.ValueListItemOperations?.GetValueListItemByDisplayID(valueListId, idOrGuid)?.ID);
                    }
                    else
                    {
                        lookup.SetLookupValue(idOrGuid);
                    }
                }

                // Only failures while reading the display name or adding the lookup are affected
                // by throwIfNotExists; when it is false, the item is left out without notice.
                try
                {
                    lookup.ObjectType = valueListId;
                    lookup.DisplayValue = vault?.ValueListItemOperations?.GetValueListItemByID(valueListId,
                        lookup.Item)?.Name;

                    lookups.Add(-1, lookup);
                }
                catch (Exception)
                {
                    if (throwIfNotExists)
                        throw new PropertySetException("PropertySetError");
                }
            }

            var typedValue = new TypedValueClass();
            typedValue.SetValueToMultiSelectLookup(lookups);
            return typedValue;
        }



        /// <summary>
        /// Creates a <see cref="TypedValue"/> of type multi select Lookup <see cref="Lookups"/>.
        /// </summary>
        /// <param name="vault">The <see cref="Vault"/>.</param>
        /// <param name="idsOrGuids">The vaule list items Ids in M-Files or their guids.</param>
        /// <param name="valueListId">The value list id where the item exists.</param>
        /// <param name="isDisplayId">Boolean used to identify if the Ids passed are the Ids, the GUIDs or the DisplayIds.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateMultiSelectLookupTypedValue(this Vault vault, IEnumerable<string> idsOrGuids, int valueListId, bool isDisplayId = false)
        {
            Culture.SetThreadCultureToUserCulture();
            var lookups = new Lookups();
            // Unlike the ID-based overload, duplicates are not removed here, and any item that
            // cannot be resolved throws.
            foreach (var idOrGuid in idsOrGuids ?? new string[0])
            {
                var lookup = new Lookup();

                if (idOrGuid.IsValidGuid())
                    lookup.SetLookupValue(vault?.ValueListItemOperations?.GetValueListItemIDByGUID(valueListId,
                        idOrGuid, false));
                else
                {
                    if (isDisplayId)
                    {
                        lookup.SetLookupValue(vault?.ValueListItemOperations?.GetValueListItemByDisplayID(valueListId, idOrGuid)?.ID);
                    }
                    else
                    {
                        lookup.SetLookupValue(idOrGuid);
                    }
                }

                lookup.ObjectType = valueListId;
                lookup.DisplayValue = vault?.ValueListItemOperations?.GetValueListItemByID(valueListId, lookup.Item)?.Name;

                lookups.Add(-1, lookup);
            }

            var typedValue = new TypedValueClass();
            typedValue.SetValueToMultiSelectLookup(lookups);
            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> of type multi select Lookup <see cref="Lookups"/>.
        /// </summary>
        /// <param name="vault">The <see cref="Vault"/>.</param>
        /// <param name="ids">The vaule items IDs in M-Files.</param>
        /// <param name="valueListId">The value list id where the item exists.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateMultiSelectLookupTypedValue(this Vault vault, IEnumerable<int> ids, int valueListId)
        {
            var lookups = new Lookups();
            // Duplicate IDs are removed, and a HashSet does not promise to keep the input order in
            // the result.
            var uniqueIds = new HashSet<int>(ids ?? new int[0]);

            foreach (var id in uniqueIds)
            {
                var lookup = new Lookup
                {
                    Item = id,
                    ObjectType = valueListId,
                    DisplayValue = vault?.ValueListItemOperations?.GetValueListItemByID(valueListId, id)?.Name
                };

                lookups.Add(-1, lookup);
            }

            var typedValue = new TypedValueClass();
            typedValue.SetValueToMultiSelectLookup(lookups);
            return typedValue;
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> of type multi select Lookup <see cref="Lookups"/>, by the name on that value list if exists.
        /// </summary>
        /// <param name="vault">The <see cref="Vault"/>.</param>
        /// <param name="titles">The value list item title.</param>
        /// <param name="valueListId">The value list id where the item exists.</param>
        /// <param name="createIfNotExists">Boolean that controls whether create or not the value list item if it does not exists.</param>
        /// <param name="classId">The class id of the object if it does not exists and we need to create it in the case of the value list is an object type.</param>
        /// <param name="searchTimeoutInSeconds">The timeout to be used when creating the title's placeholder expanded.</param>
        /// <param name="ownerItemId">The id of the owner item.</param>        
        /// <param name="parentItemId">The id of the parent item.</param>
        /// <param name="objectConditions">The <see cref="SearchConditions"/> that an object has to match (only applied if the value list is an object type).</param>
        /// <param name="valueListItemCaseSensitive">Boolean that controls whether whether to search for the value list item in a case sensitive fashion or not.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateMultiSelectLookupTypedValueByName(this Vault vault, IEnumerable<string> titles,
            int valueListId, bool createIfNotExists = false, int classId = -1, int searchTimeoutInSeconds = 60,
            int ownerItemId = -1, int parentItemId = -1, SearchConditions objectConditions = null,bool valueListItemCaseSensitive = false)
        {
            var valueList = vault?.ValueListOperations?.GetValueList(valueListId);

            if (valueList == null)
                return MFDataType.MFDatatypeMultiSelectLookup.CreateEmptyTypedValue();

            List<int> itemsIds = null;
            // Objects are matched by the given class; value list items are matched
            // case-insensitively unless they are being created, because false is passed to
            // GetValueListItems.
            if (valueList.RealObjectType)
            {
                var items = createIfNotExists ? vault.GetOrCreateObjects(titles, valueListId, classId, searchTimeoutInSeconds, objectConditions) : vault.GetObjects(titles, valueListId, searchTimeoutInSeconds, classId, objectConditions);
                // Titles that match nothing are dropped; if none match, the result is an empty
                // value.
                itemsIds = items?.Where(o => o != null).Select(o => o.ID).ToList();
            }
            else
            {
                var items = createIfNotExists ? vault.GetOrCreateValueListItems(titles, valueListId, ownerItemId, parentItemId, valueListItemCaseSensitive) : vault.GetValueListItems(titles, valueListId, false);
                itemsIds = items?.Where(vli => vli != null).Select(vli => vli.ID).ToList();
            }

            if (itemsIds == null || !itemsIds.Any())
            {
                return MFDataType.MFDatatypeMultiSelectLookup.CreateEmptyTypedValue();
            }

            return vault.CreateMultiSelectLookupTypedValue(itemsIds, valueListId);
        }

        /// <summary>
        /// Creates a <see cref="TypedValue"/> of type multi select Lookup <see cref="Lookups"/>, by the name on that value list if exists.
        /// </summary>
        /// <param name="vault">The <see cref="Vault"/>.</param>
        /// <param name="titles">The value list items titles, separated by the itemsSeparator.</param>
        /// <param name="itemsSeparator">The item's separator.</param>
        /// <param name="valueListId">The value list id where the item exists.</param>
        /// <param name="createIfNotExists">Boolean that controls whether create or not the value list item if it does not exists.</param>
        /// <param name="classId">The class id of the object if it does not exists and we need to create it in the case of the value list is an object type.</param>
        /// <param name="searchTimeoutInSeconds">The timeout to be used when creating the title's placeholder expanded.</param>
        /// <param name="ownerItemId">The id of the owner item.</param>        
        /// <param name="parentItemId">The id of the parent item.</param>
        /// <param name="objectConditions">The <see cref="SearchConditions"/> that an object has to match (only applied if the value list is an object type).</param>
        /// <param name="valueListItemCaseSensitive">Boolean that controls whether whether to search for the value list item in a case sensitive fashion or not.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateMultiSelectLookupTypedValueByName(this Vault vault, string titles,
            int valueListId, bool createIfNotExists = false, int classId = -1, int searchTimeoutInSeconds = 60,
            int ownerItemId = -1, int parentItemId = -1, string itemsSeparator = ";", SearchConditions objectConditions = null,bool valueListItemCaseSensitive = false)
        {
            // Empty entries are removed, but entries are not trimmed, so "A; B" looks up " B" with
            // its leading space.
            var opTitles = titles?.Split(new[] { itemsSeparator }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];

            return vault.CreateMultiSelectLookupTypedValueByName(opTitles, valueListId, createIfNotExists, classId, searchTimeoutInSeconds, ownerItemId, parentItemId, objectConditions, valueListItemCaseSensitive);
        }
        #endregion LOOKUPS

        #region Implementation

        /// <summary>
        /// Creates a simple <see cref="TypedValue"/>.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="value">The value to set in the <see cref="TypedValue"/>.</param>
        /// <param name="normalizeWhitespaces">Boolean that controls whether whitespaces should be normalized or not.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        public static TypedValue CreateSimpleTypedValue(MFDataType dataType, string value, bool normalizeWhitespaces = true)
        {
            // The thread culture is set before any parse; every text parser below relies on it.
            Culture.SetThreadCultureToUserCulture();
            switch (dataType)
            {
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    return dataType.CreateTextTypedValue(value, normalizeWhitespaces);
                case MFDataType.MFDatatypeFloating:
                    return dataType.CreateFloatingTypedValue(value);
                case MFDataType.MFDatatypeInteger:
                    return dataType.CreateIntegerTypedValue(value);
                case MFDataType.MFDatatypeInteger64:
                    return dataType.CreateInteger64TypedValue(value);
                case MFDataType.MFDatatypeDate:
                    return dataType.CreateDateTypedValue(value);
                case MFDataType.MFDatatypeTime:
                    return dataType.CreateTimeTypedValue(value);
                case MFDataType.MFDatatypeTimestamp:
                    return dataType.CreateTimestampTypeValue(value);
                // Lookup, boolean and other unsupported types come back as an empty value of that
                // type.
                default:
                    return dataType.CreateEmptyTypedValue();
            }
        }

        /// <summary>
        /// Creates a typed value.
        /// </summary>
        /// <param name="dataType">The <see cref="MFDataType"/>.</param>
        /// <param name="expanded">The expanded placeholders.</param>
        /// <param name="valueList">The type id of value list to look up for <see cref="Lookup"/> or <see cref="Lookups"/> <see cref="TypedValue"/> lookups.</param>
        /// <returns>A <see cref="TypedValue"/>.</returns>
        internal static TypedValue CreateComplexTypedValue(MFDataType dataType, IEnumerable<TypedValue> expanded, int valueList)
        {
            TypedValue typedValue = new TypedValueClass();

            switch (dataType)
            {
                case MFDataType.MFDatatypeBoolean:
                    // Only the first expanded value counts; a value that is not a boolean gives an
                    // empty boolean.
                    return dataType.CreateBooleanTypedValue(expanded?.FirstOrDefault()?.Value as bool?);
                case MFDataType.MFDatatypeLookup:
                    // A single lookup keeps only the first converted lookup; if there is none, a
                    // null lookup is passed on.
                    Lookup lookup = expanded?.ToLookups(valueList)?.Cast<Lookup>().FirstOrDefault();
                    typedValue.SetValueToLookup(lookup);
                    break;
                case MFDataType.MFDatatypeMultiSelectLookup:
                    Lookups lookups = expanded != null ? expanded.ToLookups(valueList) : null;
                    typedValue.SetValueToMultiSelectLookup(lookups);
                    break;
                default:
                    // For any other type, the first expanded value is returned as it is, or null
                    // when nothing expanded.
                    typedValue = expanded?.FirstOrDefault();
                    break;
            }

            return typedValue;
        }

        /// <summary>
        /// Converts the typed value passed as expression into a timestamp type value if any is passed from the expression.
        /// </summary>
        /// <param name="values">A list of <see cref="TypedValue"/>s.</param>
        /// <returns>A <see cref="TypedValue"/> of type timestamp.</returns>
        private static TypedValue ConvertExpressionToTimestampTv(IEnumerable<TypedValue> values)
        {
            var tv = new TypedValueClass();

            // A timestamp value wins over a date; of several matches, the last one is used, and
            // when neither exists the result is an empty timestamp.
            var timestampTv = values.LastOrDefault(v => v.DataType == MFDataType.MFDatatypeTimestamp);

            if (timestampTv != null)
            {
                tv.SetValue(MFDataType.MFDatatypeTimestamp, timestampTv.Value);
                return tv;
            }

            var dateTv = values.LastOrDefault(v => v.DataType == MFDataType.MFDatatypeDate);

            if (dateTv != null)
            {
                // The vault date carries no kind, so it is read as server-local midnight and
                // shifted to UTC; with a UTC+2 server, 2024-03-10 00:00 becomes the timestamp
                // 2024-03-09 22:00 UTC.
                DateTime vaultDate = DateTime.SpecifyKind((DateTime)dateTv.Value, DateTimeKind.Local);
                var timestamp = vaultDate.ToUniversalTime();

                tv.SetValue(MFDataType.MFDatatypeTimestamp, timestamp);
                return tv;
            }

            tv.SetValueToNULL(MFDataType.MFDatatypeTimestamp);

            return tv;
        }

        /// <summary>
        /// Converts the typed value passed as expression into a date type value if any is passed from the expression.
        /// </summary>
        /// <param name="values">A list of <see cref="TypedValue"/>s.</param>
        /// <returns>A <see cref="TypedValue"/> of type date.</returns>
        private static TypedValue ConvertExpressionToDateTv(IEnumerable<TypedValue> values)
        {
            var tv = new TypedValueClass();

            // A date value found in the expression wins over any timestamp; of several matches,
            // the last one is used.
            var dateTv = values.LastOrDefault(v => v.DataType == MFDataType.MFDatatypeDate);

            if (dateTv != null)
            {
                tv.SetValue(MFDataType.MFDatatypeDate, dateTv.Value);
                return tv;
            }

            var timestampTv = values.LastOrDefault(v => v.DataType == MFDataType.MFDatatypeTimestamp);

            if (timestampTv != null)
            {
                // Timestamps are held in UTC, so the value is moved to the server's local zone
                // before the day is taken; 2024-03-09 23:30 UTC becomes 2024-03-10 on a UTC+2
                // server.
                var localTime = TimeZoneInfo.ConvertTimeFromUtc((DateTime)timestampTv.Value, TimeZoneInfo.Local);

                tv.SetValue(MFDataType.MFDatatypeDate, localTime.Date);

                return tv;
            }

            tv.SetValueToNULL(MFDataType.MFDatatypeDate);

            return tv;
        }

        /// <summary>
        /// Converts the typed value passed as expression into a time type value if any is passed from the expression.
        /// </summary>
        /// <param name="values">A list of <see cref="TypedValue"/>s.</param>
        /// <returns>A <see cref="TypedValue"/> of type time.</returns>
        private static TypedValue ConvertExpressionToTimeTv(IEnumerable<TypedValue> values)
        {
            var tv = new TypedValueClass();

            // A timestamp is checked before a plain time value, so when the expression yields
            // both, the time comes from the last timestamp shifted to local time.
            var timestampTv = values.LastOrDefault(v => v.DataType == MFDataType.MFDatatypeTimestamp);

            if (timestampTv != null)
            {
                var localTime = TimeZoneInfo.ConvertTimeFromUtc((DateTime)timestampTv.Value, TimeZoneInfo.Local);

                tv.SetValue(MFDataType.MFDatatypeTime, localTime);

                return tv;
            }

            var timeTv = values.LastOrDefault(v => v.DataType == MFDataType.MFDatatypeTime);

            if (timeTv != null)
            {
                tv.SetValue(MFDataType.MFDatatypeTime, timeTv.Value);

                return tv;
            }

            tv.SetValueToNULL(MFDataType.MFDatatypeTime);

            return tv;
        }

        #endregion Implementation
    }
}
