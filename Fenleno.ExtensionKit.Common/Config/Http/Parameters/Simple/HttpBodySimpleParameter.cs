/*
 * Turns one configured HTTP body parameter into a typed value for an object version, and then into
 * the text that goes into the request. GetValue checks that a mode is set and dispatches on
 * ParameterType to a per-type getter. The integer, decimal and text getters are overridden here so
 * that, in Dynamic mode, a value of a different ValueType is read and converted; every other case
 * falls back to the base class. FormatStringValue runs GetValue and hands the result to a per-type
 * formatter that applies the configured separator or format string, and ToString only stringifies
 * that output. Conversion and formatting failures surface as HttpBodySimpleParameterException with
 * the original exception attached.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Exceptions;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple
{
    /// <summary>
    /// Serialized as a data contract and edited in the configuration editor, where NameMember
    /// points the editor at the Name member for labelling each entry.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class HttpBodySimpleParameter : Parameter<HttpParameterType>
    {
        HttpParameterType _parameterType;
        string _decimalSeparator;
        /// <summary>
        /// Field initializers repeat the DefaultValue given in the editor attributes, so an
        /// instance built in code formats the same way as one created in the editor.
        /// </summary>
        string _dateFormat = "yyyy-MM-dd";
        /// <summary>
        /// The C# literal is hh\:mm\:ss; TimeSpan custom formats need the colons escaped, and hh
        /// here is the hour component, so 13:05:09 formats as "13:05:09".
        /// </summary>
        string _timeFormat = "hh\\:mm\\:ss";
        /// <summary>
        /// T is a literal separator between date and time, and zzz appends the UTC offset, for
        /// example +02:00.
        /// </summary>
        string _timestampFormat = "yyyy-MM-ddTHH:mm:sszzz";
        /// <summary>
        /// Read by the integer, decimal and text getters to decide which data type to request from
        /// the dynamic expression when Mode is Dynamic.
        /// </summary>
        Common.ValueType _valueType;
        string _numericValueFormat;
        string _dateValueFormat;
        string _timeValueFormat;
        string _timestampValueFormat;

        /// <summary>
        /// The serialized key is "Type", and every ShowWhen expression below compares against that
        /// key, so renaming it would leave the dependent fields permanently hidden.
        /// </summary>
        [DataMember(Order = 1, Name = "Type")]
        [JsonConfEditor(
            Label = "Parameter type",
            HelpText = "Parameter type.",
            IsRequired = true
        )]
        public override HttpParameterType ParameterType
        {
            get => _parameterType;
            set => _parameterType = value;
        }

        /// <summary>
        /// Shown for both Integer and Decimal, although only values that carry a fractional part
        /// are affected by it when NumberParameterToString formats them.
        /// </summary>
        [DataMember(Order = 2, Name = "DecimalSeparator")]
        [JsonConfEditor(
            Label = "Decimal separator",
            HelpText = "Decimal separator",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == \'Type\' && .value == \'Decimal\' } || ._children{ .key == \'Type\' && .value == \'Integer\' }}"
        )]
        public virtual string DecimalSeparator
        {
            get => _decimalSeparator;
            set => _decimalSeparator = value;
        }

        /// <summary>
        /// Members that share Order 2 are serialized in alphabetical order among themselves, as the
        /// data contract serializer does for equal orders.
        /// </summary>
        [DataMember(Order = 2, Name = "DateFormat")]
        [JsonConfEditor(
            Label = "Date format",
            HelpText = "Custom .NET DateTime format string.",
            IsRequired = false,
            Hidden = true,
            DefaultValue = "yyyy-MM-dd",
            ShowWhen = ".parent{ ._children{ .key == \'Type\' && .value == \'Date\' } }"
        )]
        public virtual string DateFormat
        {
            get => _dateFormat;
            set => _dateFormat = value;
        }

        /// <summary>
        /// Interpreted as a TimeSpan format, not a DateTime one, so literal characters such as
        /// colons must be escaped.
        /// </summary>
        [DataMember(Order = 2, Name = "TimeFormat")]
        [JsonConfEditor(
            Label = "Time format",
            HelpText = "Custom .NET TimeSpan format string.",
            IsRequired = false,
            Hidden = true,
            DefaultValue = "hh\\:mm\\:ss",
            ShowWhen = ".parent{ ._children{ .key == \'Type\' && .value == \'Time\' } }"
        )]
        public string TimeFormat
        {
            get => _timeFormat;
            set => _timeFormat = value;
        }

        [DataMember(Order = 2, Name = "TimestampFormat")]
        [JsonConfEditor(
            Label = "Timestamp format",
            HelpText = "Custom .NET DateTime format string.",
            IsRequired = false,
            Hidden = true,
            DefaultValue = "yyyy-MM-ddTHH:mm:sszzz",
            ShowWhen = ".parent{ ._children{ .key == \'Type\' && .value == \'Timestamp\' } }"
        )]
        public string TimestampFormat
        {
            get => _timestampFormat;
            set => _timestampFormat = value;
        }

        /// <summary>
        /// Not hidden, so it is always editable; when it is left at its default, none of the
        /// Dynamic conversion branches in the overridden getters match and the base getters are
        /// used.
        /// </summary>
        [DataMember(Order = 10, Name = "ValueType")]
        [JsonConfEditor(
            Label = "Value type",
            HelpText = "Value type.",
            IsRequired = false,
            DefaultValue = Common.ValueType.Unspecified
        )]
        public Common.ValueType ValueType
        {
            get => _valueType;
            set => _valueType = value;
        }

        /// <summary>
        /// Its ShowWhen also tests the Mode key, which belongs to the base parameter; the field
        /// only matters to GetTextValue for Text parameters in Dynamic mode with an Integer or
        /// Decimal ValueType.
        /// </summary>
        [DataMember(Order = 11, Name = "NumericValueFormat")]
        [JsonConfEditor(
            Label = "Number format",
            HelpText = "Number format",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == \'Type\' && .value == \'Text\' } && ._children{ .key == \'Mode\' && .value == \'Dynamic\' } && ._children{ .key == \'ValueType\' && (.value == \'Integer\' || .value == \'Decimal\') } }"
        )]
        public string NumericValueFormat
        {
            get => _numericValueFormat;
            set => _numericValueFormat = value;
        }

        [DataMember(Order = 11, Name = "DateValueFormat")]
        [JsonConfEditor(
            Label = "Date format",
            HelpText = "Date format",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == \'Type\' && .value == \'Text\' } && ._children{ .key == \'Mode\' && .value == \'Dynamic\' } && ._children{ .key == \'ValueType\' && .value == \'Date\' } }"
        )]
        public string DateValueFormat
        {
            get => _dateValueFormat;
            set => _dateValueFormat = value;
        }

        [DataMember(Order = 11, Name = "TimeValueFormat")]
        [JsonConfEditor(
            Label = "Time format",
            HelpText = "Time format",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == \'Type\' && .value == \'Text\' } && ._children{ .key == \'Mode\' && .value == \'Dynamic\' } && ._children{ .key == \'ValueType\' && .value == \'Time\' } }"
        )]
        public string TimeValueFormat
        {
            get => _timeValueFormat;
            set => _timeValueFormat = value;
        }

        [DataMember(Order = 11, Name = "TimestampValueFormat")]
        [JsonConfEditor(
            Label = "Timestamp format",
            HelpText = "Timestamp format",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == \'Type\' && .value == \'Text\' } && ._children{ .key == \'Mode\' && .value == \'Dynamic\' } && ._children{ .key == \'ValueType\' && .value == \'Timestamp\' } }"
        )]
        public string TimestampValueFormat
        {
            get => _timestampValueFormat;
            set => _timestampValueFormat = value;
        }

        /// <summary>
        /// Returns the raw typed value without formatting; FormatStringValue builds the outgoing
        /// text on top of this.
        /// </summary>
        public override object GetValue(ObjVerEx obj)
        {
            // Checked before dispatch so that none of the getters runs with an unset mode.
            if (Mode == null)
            {
                throw new HttpBodySimpleParameterException(
                    $"Parameter mode not set for parameter '{Name}'."
                );
            }

            switch (ParameterType)
            {
                case HttpParameterType.Text:
                    return this.GetTextValue(obj);
                case HttpParameterType.Boolean:
                    return this.GetBooleanValue(obj);
                case HttpParameterType.Integer:
                    return this.GetIntValue(obj);
                case HttpParameterType.Decimal:
                    return this.GetFloatValue(obj);
                case HttpParameterType.Date:
                    return this.GetDateValue(obj);
                case HttpParameterType.Time:
                    return this.GetTimeValue(obj);
                case HttpParameterType.Timestamp:
                    return this.GetDateTimeValue(obj);
                // Any ParameterType not listed above is read as a plain object by the base class.
                default:
                    return this.GetObjectValue(obj);
            }
        }

        /// <summary>
        /// Gets the default value of the parameter depending on the selected parameter type.
        /// </summary>
        public object DefaultValue
        {
            // Mirrors the switch in GetValue, pairing each parameter type with the base default of
            // the same kind; the integer and decimal getters here pass those same defaults to
            // GetDynamicValue.
            get
            {
                switch (ParameterType)
                {
                    case HttpParameterType.Text:
                        return DefaultStringValue;
                    case HttpParameterType.Boolean:
                        return DefaultBooleanValue;
                    case HttpParameterType.Integer:
                        return DefaultIntValue;
                    case HttpParameterType.Decimal:
                        return DefaultFloatValue;
                    case HttpParameterType.Date:
                        return DefaultDateValue;
                    case HttpParameterType.Time:
                        return DefaultTimeValue;
                    case HttpParameterType.Timestamp:
                        return DefaultDateTimeValue;
                    default:
                        return DefaultObjectValue;
                }
            }
        }

        /// <summary>
        /// Formats the specific value as a string.
        /// </summary>
        /// <param name="obj">The enclosing object version.</param>
        /// <returns>The formatted string.</returns>
        public override object FormatStringValue(ObjVerEx obj)
        {
            // Any exception from the typed getters propagates unchanged from here.
            object value = this.GetValue(obj);

            if (value == null)
            {
                // A missing value becomes an empty string rather than null, so ToString returns ""
                // in that case.
                return "";
            }

            switch (this.ParameterType)
            {
                case HttpParameterType.Integer:
                case HttpParameterType.Decimal:
                    return NumberParameterToString(value);
                case HttpParameterType.Boolean:
                    return BooleanParameterToString(value);
                case HttpParameterType.Date:
                    return DateParameterToString(value);
                case HttpParameterType.Time:
                    return TimeParameterToString(value);
                case HttpParameterType.Timestamp:
                    return TimestampParameterToString(value);
                case HttpParameterType.Text:
                    return TextParameterToString(value);
                // Unlisted types return the raw object, so ToString falls back to that object's
                // own ToString.
                default:
                    return value;
            }
        }

        /// <summary>
        /// Formats the current object as string.
        /// </summary>
        /// <returns>The formatted string.</returns>
        public override string ToString(ObjVerEx obj)
        {
            // Null comes back only when a formatter returns null, for example a date formatter
            // given a value that is not a DateTime.
            object value = this.FormatStringValue(obj);

            return value != null ? value.ToString() : null;
        }

        /// <summary>
        /// Returns a boxed Int64 (or null) rather than Int32; only the two Dynamic cases below are
        /// handled here.
        /// </summary>
        protected override object GetIntValue(ObjVerEx obj)
        {
            try
            {
                object conversionValue;

                if (Mode == ParameterMode.Dynamic &&
                    ValueType == Common.ValueType.Text)
                {
                    conversionValue =
                        this.GetDynamicValue(
                            obj,
                            MFDataType.MFDatatypeText /* String or formatted number to int */,
                            -1,
                            DefaultIntValue
                        );

                    var resultString = $"{conversionValue}";
                    // All whitespace is removed before parsing, so "1 234 567" becomes "1234567"
                    // and parses to 1234567; other group separators such as commas are not removed
                    // and cause a parse failure.
                    resultString = Regex.Replace(resultString, @"\s+", "");

                    if (!String.IsNullOrWhiteSpace(resultString))
                    {
                        return Int64.Parse(resultString);
                    }
                    // A blank expression result yields a boxed null instead of zero.
                    return default(Int64?);
                }

                if (Mode == ParameterMode.Dynamic &&
                    ValueType == Common.ValueType.Decimal)
                {
                    conversionValue =
                        this.GetDynamicValue(
                            obj,
                            MFDataType.MFDatatypeFloating /* Conversion from float to int */,
                            -1,
                            DefaultIntValue
                        );

                    if (conversionValue != null)
                    {
                        // Convert.ToInt64 rounds a floating value to the nearest integer, with
                        // halves going to the even neighbour: 2.5 becomes 2 and 3.5 becomes 4.
                        // Values outside the Int64 range throw OverflowException, which the catch
                        // below wraps.
                        return Convert.ToInt64(
                            conversionValue
                        );
                    }
                    return default(Int64?);
                }
            }
            catch (Exception e)
            {
                // Wraps failures from both the expression evaluation and the conversion, and names
                // the ValueType and expression so the configuration entry can be found.
                throw new HttpBodySimpleParameterException(
                    $"Error converting {ValueType} result of expression '{DynamicValue}' to integer number.",
                    e
                );
            }

            // Reached for non-Dynamic modes and for value types other than Text and Decimal.
            return base.GetIntValue(obj);
        }

        /// <summary>
        /// Only a Text ValueType is converted here; every other combination is left to the base
        /// getter.
        /// </summary>
        protected override object GetFloatValue(ObjVerEx obj)
        {
            try
            {
                if (Mode == ParameterMode.Dynamic &&
                    ValueType == Common.ValueType.Text)
                {
                    var resultFromDynamic = this.GetDynamicValue(
                        obj,
                        MFDataType.MFDatatypeText /* String or formatted number to Decimal */,
                        -1,
                        DefaultFloatValue
                    );

                    var resultString = $"{resultFromDynamic}";
                    // Whitespace is stripped as in GetIntValue, and Double.Parse then uses the
                    // current culture's decimal and group separators, so the same text can parse
                    // to different numbers under different cultures.
                    resultString = Regex.Replace(resultString, @"\s+", "");

                    if (!String.IsNullOrWhiteSpace(resultString))
                    {
                        // The result is a double, not a decimal, even though the parameter type is
                        // called Decimal.
                        return Double.Parse(resultString);
                    }
                    return default(Double?);
                }
            }
            catch (Exception e)
            {
                throw new HttpBodySimpleParameterException(
                    $"Error converting {ValueType} result of expression '{DynamicValue}' to floating point number.",
                    e
                );
            }

            return base.GetFloatValue(obj);
        }

        /// <summary>
        /// Checks the number, date, time and timestamp branches in that order; each branch needs
        /// its own format field set, Dynamic mode and the matching ValueType. Because ValueType
        /// holds a single value, at most one branch can apply. If none does, the base text getter
        /// runs.
        /// </summary>
        protected override object GetTextValue(ObjVerEx obj)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(NumericValueFormat))
                {
                    if ((Mode == ParameterMode.Dynamic &&
                         ValueType == Common.ValueType.Integer))
                    {
                        var result = this.GetDynamicValue(
                            obj,
                            MFDataType.MFDatatypeInteger64,
                            -1,
                            DefaultStringValue /* Formatted integer to formatted text */
                        );
                        if (result != null)
                        {
                            // The cast unboxes, so the dynamic result must be a boxed long; any
                            // other runtime type throws InvalidCastException, which is wrapped
                            // below. The format uses the current culture, so "N2" on 1234 gives
                            // "1,234.00" under en-US.
                            return ((long)result).ToString(NumericValueFormat);
                        }
                        return null;
                    }
                    if (Mode == ParameterMode.Dynamic &&
                        ValueType == Common.ValueType.Decimal)
                    {
                        var result = this.GetDynamicValue(
                            obj,
                            MFDataType.MFDatatypeFloating,
                            -1,
                            DefaultStringValue /* Formatted decimal to formatted text */
                        );
                        if (result != null)
                        {
                            // Same rule as the integer branch: the result must be a boxed double,
                            // and formatting follows the current culture.
                            return ((double)result).ToString(NumericValueFormat);
                        }
                        return null;
                    }
                }
                if (!String.IsNullOrWhiteSpace(DateValueFormat))
                {
                    if (Mode == ParameterMode.Dynamic &&
                        ValueType == Common.ValueType.Date)
                    {
                        var result = this.GetDynamicValue(
                            obj,
                            MFDataType.MFDatatypeDate,
                            -1,
                            DefaultStringValue /* Formatted date to formatted text */
                        );
                        if (result != null)
                        {
                            // Unlike DateParameterToString, no culture is passed here, so
                            // culture-dependent specifiers follow the current culture.
                            return ((DateTime)result).ToString(DateValueFormat);
                        }
                        return null;
                    }
                }
                if (!String.IsNullOrWhiteSpace(TimeValueFormat))
                {
                    if (Mode == ParameterMode.Dynamic &&
                        ValueType == Common.ValueType.Time)
                    {
                        var result = this.GetDynamicValue(
                            obj,
                            MFDataType.MFDatatypeTime,
                            -1,
                            DefaultStringValue /* Formatted time to formatted text */
                        );
                        if (result != null)
                        {
                            // Only the time-of-day part is kept and formatted as a TimeSpan, so
                            // TimeValueFormat needs escaped colons, just as TimeFormat does.
                            return ((DateTime)result).TimeOfDay.ToString(TimeValueFormat);
                        }
                        return null;
                    }
                }
                if (!String.IsNullOrWhiteSpace(TimestampValueFormat))
                {
                    if (Mode == ParameterMode.Dynamic &&
                        ValueType == Common.ValueType.Timestamp)
                    {
                        var result = this.GetDynamicValue(
                            obj,
                            MFDataType.MFDatatypeTimestamp,
                            -1,
                            DefaultStringValue /* Formatted timestamp to formatted text */
                        );
                        if (result != null)
                        {
                            return ((DateTime)result).ToString(TimestampValueFormat);
                        }
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                throw new HttpBodySimpleParameterException(
                    $"Error converting {ValueType} result of expression '{DynamicValue}' to formatted text.",
                    e
                );
            }

            return base.GetTextValue(obj);
        }

        protected override string NumberParameterToString(object value)
        {
            // The base result is used only as a null check; its string is discarded and the value
            // is formatted again below.
            if (value == null || base.NumberParameterToString(value) == null)
            {
                return null;
            }

            try
            {
                if (String.IsNullOrWhiteSpace(DecimalSeparator))
                {
                    // With no separator configured, the value's own ToString runs under the
                    // current culture.
                    return value.ToString();
                }

                // A fresh NumberFormatInfo carries culture-independent defaults, so only the
                // decimal separator differs from invariant formatting.
                NumberFormatInfo numberFormatInfo =
                    new NumberFormatInfo { NumberDecimalSeparator = DecimalSeparator };

                // Dynamic dispatch picks the runtime type's ToString(IFormatProvider) overload; a
                // double 1234.5 with separator "," gives "1234,5", while an Int64 has no
                // fractional part to separate. A type without that overload throws at run time,
                // and the error is wrapped below.
                return ((dynamic)value).ToString(numberFormatInfo);
            }
            catch (Exception e)
            {
                throw new HttpBodySimpleParameterException(
                    $"Invalid number format encountered when setting number value {value}.",
                    e
                );
            }
        }

        protected override string DateParameterToString(object value)
        {
            // A blank format hands the value to the base formatter instead of using the
            // invariant-culture path.
            if (String.IsNullOrWhiteSpace(DateFormat))
            {
                return base.DateParameterToString(value);
            }

            try
            {
                // Values that are not DateTime produce null rather than an exception.
                if (value != null && value is DateTime)
                {
                    DateTime result = (DateTime) value;
                    // The invariant culture keeps digits and literal separators identical on every
                    // server, whatever the thread culture is.
                    return result.ToString(DateFormat, CultureInfo.InvariantCulture);
                }

                return null;
            }
            catch (Exception e)
            {
                throw new HttpBodySimpleParameterException(
                    $"Invalid date format encountered when setting date value {value}.",
                    e
                );
            }
        }

        protected override string TimeParameterToString(object value)
        {
            // As with dates, a blank format defers to the base formatter.
            if (String.IsNullOrWhiteSpace(TimeFormat))
            {
                return base.TimeParameterToString(value);
            }

            try
            {
                // Accepts either a TimeSpan or a DateTime; for a DateTime only its TimeOfDay is
                // formatted, so both render alike under TimeFormat.
                if (value != null && value is TimeSpan)
                {
                    TimeSpan result = (TimeSpan)value;
                    return result.ToString(TimeFormat, CultureInfo.InvariantCulture);
                }
                else if (value != null && value is DateTime)
                {
                    DateTime result = (DateTime)value;
                    return result.TimeOfDay.ToString(TimeFormat, CultureInfo.InvariantCulture);
                }

                // Any other runtime type yields null.
                return null;
            }
            catch (Exception e)
            {
                // An invalid TimeSpan format, such as unescaped colons, raises FormatException,
                // which is wrapped here.
                throw new HttpBodySimpleParameterException(
                    $"Invalid time format encountered when setting time value {value}.",
                    e
                );
            }
        }

        protected override string TimestampParameterToString(object value)
        {
            // A blank format falls back to the base timestamp formatter.
            if (String.IsNullOrWhiteSpace(TimestampFormat))
            {
                return base.TimestampParameterToString(value);
            }

            try
            {
                // Only DateTime values are formatted; anything else, including a TimeSpan, yields
                // null.
                if (value is DateTime)
                {
                    DateTime result = (DateTime)value;
                    // With the default format, zzz writes the offset of the local time zone,
                    // following DateTime formatting rules.
                    return result.ToString(TimestampFormat, CultureInfo.InvariantCulture);
                }

                return null;
            }
            catch (Exception e)
            {
                throw new HttpBodySimpleParameterException(
                    $"Invalid timestamp format encountered when setting timestamp value {value}.",
                    e
                );
            }
        }
    }
}
