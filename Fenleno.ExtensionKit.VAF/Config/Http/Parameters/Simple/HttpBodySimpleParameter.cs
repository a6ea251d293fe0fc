/*
 * Resolves a configured HTTP body parameter to a typed value for an M-Files object version and
 * renders it as text. GetValue picks a typed getter from ParameterType. The getters here handle
 * dynamic values whose declared ValueType differs from the target type, by parsing or formatting
 * them, and pass every other case to the base class. FormatStringValue calls GetValue and then
 * hands the result to one of the *ParameterToString overrides, which apply the decimal separator
 * and the date, time and timestamp patterns. The editor attributes show each value or format field
 * only when its sibling Type, Mode, DefaultValueMode and ValueType entries match.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Integrations;
using MFiles.VAF.Configuration;
using ValueType = Fenleno.ExtensionKit.VAF.Config.Common.ValueType;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple
{
    /// <summary>
    /// Serialized configuration entry whose editor label comes from Name. Each HttpParameterType
    /// has its own fixed value field (order 10), shown only outside Dynamic mode. It also has its
    /// own explicit default field (order 21), shown only in Dynamic mode with DefaultValueMode set
    /// to Specify. Getters and defaults are chosen with the same ParameterType switch, so a new
    /// type needs a case in GetValue, DefaultValue and FormatStringValue.
    /// </summary>
    [DataContract()]
    [JsonConfEditor(NameMember = "Name")]
    public class HttpBodySimpleParameter : Parameter<HttpParameterType>
    {
        /// <summary>
        /// Drives every switch in this class and every ShowWhen condition below, so changing it
        /// changes both which field is read and which fields the editor displays.
        /// </summary>
        [DataMember(Order = 1, Name = "Type")]
        [JsonConfEditor(Label = "Parameter type", HelpText = "Parameter type.", IsRequired = true)]
        public override HttpParameterType ParameterType { get; set; }

        /// <summary>
        /// Used by NumberParameterToString for both Integer and Decimal types. When left blank,
        /// numbers are written with the current culture's separator instead.
        /// </summary>
        [DataMember(Order = 2, Name = "DecimalSeparator")]
        [JsonConfEditor(Label = "Decimal separator", HelpText = "Decimal separator",
            IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Type' && .value == 'Decimal' } || ._children{ .key == 'Type' && .value == 'Integer' }}")]
        public virtual string DecimalSeparator { get; set; }

        /// <summary>
        /// Pattern applied with the invariant culture in DateParameterToString. If it is blank, the
        /// base conversion is used instead.
        /// </summary>
        [DataMember(Order = 2, Name = "DateFormat")]
        [JsonConfEditor(Label = "Date format", HelpText = "Custom .NET DateTime format string.",
            IsRequired = false, Hidden = true, DefaultValue = "yyyy-MM-dd",
            ShowWhen = ".parent{ ._children{ .key == 'Type' && .value == 'Date' } }")]
        public virtual string DateFormat { get; set; } = "yyyy-MM-dd";

        /// <summary>
        /// The colons are escaped because custom TimeSpan format strings reject unescaped literal
        /// characters. With this default, a span of 1 hour, 5 minutes and 9 seconds renders as
        /// "01:05:09".
        /// </summary>
        [DataMember(Order = 2, Name = "TimeFormat")]
        [JsonConfEditor(Label = "Time format", HelpText = "Custom .NET TimeSpan format string.",
            IsRequired = false, Hidden = true, DefaultValue = "hh\\:mm\\:ss",
            ShowWhen = ".parent{ ._children{ .key == 'Type' && .value == 'Time' } }")]
        public string TimeFormat { get; set; } = @"hh\:mm\:ss";

        /// <summary>
        /// The "zzz" specifier writes the value's UTC offset in the form +hh:mm. The "T" is a
        /// literal separator between the date and time parts.
        /// </summary>
        [DataMember(Order = 2, Name = "TimestampFormat")]
        [JsonConfEditor(Label = "Timestamp format", HelpText = "Custom .NET DateTime format string.",
            IsRequired = false, Hidden = true, DefaultValue = "yyyy-MM-ddTHH:mm:sszzz",
            ShowWhen = ".parent{ ._children{ .key == 'Type' && .value == 'Timestamp' } }")]
        public string TimestampFormat { get; set; } = "yyyy-MM-ddTHH:mm:sszzz";

        /// <summary>
        /// Fixed text value, editable only when Mode is not Dynamic and Type is Text.
        /// </summary>
        [DataMember(Order = 10, Name = "StringValue")]
        [TextEditor(Label = "Value", HelpText = "Parameter value.", Hidden = true,
                    ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && .value == 'Text' } }")]
        public override string StringValue { get; set; }

        /// <summary>
        /// Initialized to an empty string so a Text parameter's explicit default is never null
        /// unless set so.
        /// </summary>
        [DataMember(Order = 21, Name = "DefaultStringValue")]
        [TextEditor(Label = "Explicit default value", HelpText = "Default parameter value.",
                    DefaultValue = "", Hidden = true,
                    ShowWhen = ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' }" +
                                         " && ._children{ .key == 'Type' && .value == 'Text' } }")]
        public override string DefaultStringValue { get; set; } = "";

        [DataMember(Order = 10, Name = "BooleanValue")]
        [JsonConfEditor(Label = "Value", HelpText = "Parameter value.", Hidden = true,
                        ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && .value == 'Boolean' } }")]
        public override bool? BooleanValue { get; set; }

        [DataMember(Order = 21, Name = "DefaultBooleanValue")]
        [JsonConfEditor(Label = "Explicit default value", HelpText = "Default parameter value.", Hidden = true,
                        ShowWhen = ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' }" +
                                             " && ._children{ .key == 'Type' && .value == 'Boolean' } }")]
        public override bool? DefaultBooleanValue { get; set; }

        [DataMember(Order = 10, Name = "DateValue")]
        [JsonConfEditor(Label = "Value", HelpText = "Parameter value.", TypeEditor = "date", Hidden = true,
                        ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && .value == 'Date' } }")]
        public override DateTime? DateValue { get; set; }

        [DataMember(Order = 21, Name = "DefaultDateValue")]
        [JsonConfEditor(Label = "Explicit default value", HelpText = "Default parameter value.", TypeEditor = "date",
                        Hidden = true,
                        ShowWhen = ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' }" +
                                             " && ._children{ .key == 'Type' && .value == 'Date' } }")]
        public override DateTime? DefaultDateValue { get; set; }

        [DataMember(Order = 10, Name = "TimeValue")]
        [JsonConfEditor(Label = "Value", HelpText = "Parameter value.", TypeEditor = "time", Hidden = true,
                        ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && .value == 'Time' } }")]
        public override TimeSpan? TimeValue { get; set; }

        [DataMember(Order = 21, Name = "DefaultTimeValue")]
        [JsonConfEditor(Label = "Explicit default value", HelpText = "Default parameter value.", TypeEditor = "time",
                        Hidden = true,
                        ShowWhen = ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' }" +
                                             " && ._children{ .key == 'Type' && .value == 'Time' } }")]
        public override TimeSpan? DefaultTimeValue { get; set; }

        [DataMember(Order = 10, Name = "DateTimeValue")]
        [JsonConfEditor(Label = "Value", HelpText = "Parameter value.", TypeEditor = "timestamp", Hidden = true,
                        ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && .value == 'Timestamp' } }")]
        public override DateTime? DateTimeValue { get; set; }

        [DataMember(Order = 21, Name = "DefaultDateTimeValue")]
        [JsonConfEditor(Label = "Explicit default value", HelpText = "Default parameter value.", TypeEditor = "timestamp",
                        Hidden = true,
                        ShowWhen = ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' }" +
                                             " && ._children{ .key == 'Type' && .value == 'Timestamp' } }")]
        public override DateTime? DefaultDateTimeValue { get; set; }

        [DataMember(Order = 10, Name = "IntValue")]
        [JsonConfIntegerEditor(Label = "Value", HelpText = "Parameter value.",
                               Hidden = true,
                               ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && .value == 'Integer' } }")]
        public override long? IntValue { get; set; }

        [DataMember(Order = 21, Name = "DefaultIntValue")]
        [JsonConfIntegerEditor(Label = "Explicit default value", HelpText = "Default parameter value.",
                               Hidden = true,
                               ShowWhen = ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' }" +
                                                     " && ._children{ .key == 'Type' && .value == 'Integer' } }")]
        public override long? DefaultIntValue { get; set; }

        [DataMember(Order = 10, Name = "FloatValue")]
        [JsonConfFloatEditor(Label = "Value", HelpText = "Parameter value.",
                             Hidden = true,
                             ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && .value == 'Decimal' } }")]
        public override float? FloatValue { get; set; }

        [DataMember(Order = 21, Name = "DefaultFloatValue")]
        [JsonConfFloatEditor(Label = "Explicit default value", HelpText = "Default parameter value.",
                             Hidden = true,
                             ShowWhen = ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' }" +
                                                   " && ._children{ .key == 'Type' && .value == 'Decimal' } }")]
        public override float? DefaultFloatValue { get; set; }

        /// <summary>
        /// Excluded from serialization, so it can only be set in code. GetValue and DefaultValue
        /// reach it only through the default switch branch, for a ParameterType outside the seven
        /// named cases.
        /// </summary>
        [IgnoreDataMember]
        public override object ObjectValue { get; set; }

        [IgnoreDataMember]
        public override object DefaultObjectValue { get; set; }

        /// <summary>
        /// Declares what kind of value the dynamic expression yields. GetIntValue, GetFloatValue
        /// and GetTextValue compare it with ParameterType to decide whether a parse or format step
        /// is needed before falling back to the base getter.
        /// </summary>
        [DataMember(Order = 10, Name = "ValueType")]
        [JsonConfEditor(Label = "Value type", HelpText = "Value type.", IsRequired = false,
                        DefaultValue = ValueType.Unspecified)]
        public ValueType ValueType { get; set; }

        /// <summary>
        /// Applies only when a Text parameter's dynamic expression yields an Integer or Decimal
        /// value. It is a .NET numeric format string passed to ToString by GetTextValue.
        /// </summary>
        [DataMember(Order = 11, Name = "NumericValueFormat")]
        [JsonConfEditor(Label = "Number format", HelpText = "Number format",
            IsRequired = false, Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Type' && .value == 'Text' } && ._children{ .key == 'Mode' && .value == 'Dynamic' } && " +
            "._children{ .key == 'ValueType' && (.value == 'Integer' || .value == 'Decimal') } }")]
        public string NumericValueFormat { get; set; }

        /// <summary>
        /// Date counterpart of NumericValueFormat, applied in GetTextValue with the current
        /// culture.
        /// </summary>
        [DataMember(Order = 11, Name = "DateValueFormat")]
        [JsonConfEditor(Label = "Date format", HelpText = "Date format",
            IsRequired = false, Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Type' && .value == 'Text' } && ._children{ .key == 'Mode' && .value == 'Dynamic' } && " +
            "._children{ .key == 'ValueType' && .value == 'Date' } }")]
        public string DateValueFormat { get; set; }

        /// <summary>
        /// Applied to the time-of-day part of the dynamic value, so it follows TimeSpan format
        /// rules and needs escaped separators.
        /// </summary>
        [DataMember(Order = 11, Name = "TimeValueFormat")]
        [JsonConfEditor(Label = "Time format", HelpText = "Time format",
            IsRequired = false, Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Type' && .value == 'Text' } && ._children{ .key == 'Mode' && .value == 'Dynamic' } && " +
            "._children{ .key == 'ValueType' && .value == 'Time' } }")]
        public string TimeValueFormat { get; set; }

        [DataMember(Order = 11, Name = "TimestampValueFormat")]
        [JsonConfEditor(Label = "Timestamp format", HelpText = "Timestamp format",
            IsRequired = false, Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Type' && .value == 'Text' } && ._children{ .key == 'Mode' && .value == 'Dynamic' } && " +
            "._children{ .key == 'ValueType' && .value == 'Timestamp' } }")]
        public string TimestampValueFormat { get; set; }

        /// <summary>
        /// Throws before any lookup when Mode is unset, so a misconfigured parameter fails with its
        /// Name rather than returning a misleading null.
        /// </summary>
        public override object GetValue(ObjVerEx obj)
        {
            if (Mode == null)
                throw new Exception($"Parameter mode not set for parameter '{Name}'.");

            // Each type maps to its own virtual getter. Text, Integer and Decimal are overridden
            // below to add conversions; the rest go straight to the base class.
            switch (ParameterType)
            {
                case HttpParameterType.Text:
                    return GetTextValue(obj);
                case HttpParameterType.Boolean:
                    return GetBooleanValue(obj);
                case HttpParameterType.Integer:
                    return GetIntValue(obj);
                case HttpParameterType.Decimal:
                    return GetFloatValue(obj);
                case HttpParameterType.Date:
                    return GetDateValue(obj);
                case HttpParameterType.Time:
                    return GetTimeValue(obj);
                case HttpParameterType.Timestamp:
                    return GetDateTimeValue(obj);
                default:
                    return GetObjectValue(obj);
            }
        }

        /// <summary>
        /// Returns the explicit default field that matches ParameterType. Like GetValue, it throws
        /// when Mode is unset. It does no conversion, so for a Decimal parameter it yields the
        /// stored float? as is.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                if (Mode == null)
                    throw new Exception($"Parameter mode not set for parameter '{Name}'.");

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
        /// Produces the string sent in the body. A null value becomes an empty string, not null, so
        /// callers always get text for missing values. Any other value is passed to the type's
        /// formatter, except unknown types, which return the raw object.
        /// </summary>
        public override object FormatStringValue(ObjVerEx obj)
        {
            var val = GetValue(obj);

            if (val == null)
                return "";

            switch (ParameterType)
            {
                case HttpParameterType.Integer:
                case HttpParameterType.Decimal:
                    // Integer and Decimal share one formatter, so DecimalSeparator also affects
                    // integer output when the value is fractional-capable.
                    return NumberParameterToString(val);
                case HttpParameterType.Boolean:
                    return BooleanParameterToString(val);
                case HttpParameterType.Date:
                    return DateParameterToString(val);
                case HttpParameterType.Time:
                    return TimeParameterToString(val);
                case HttpParameterType.Timestamp:
                    return TimestampParameterToString(val);
                case HttpParameterType.Text:
                    return TextParameterToString(val);
                default:
                    return val;
            }
        }

        /// <summary>
        /// Relies on FormatStringValue never returning null for a null value, so the
        /// null-conditional only matters when a formatter itself returns null.
        /// </summary>
        public override string ToString(ObjVerEx obj)
        {
            var val = FormatStringValue(obj);
            return val?.ToString();
        }

        /// <summary>
        /// Converts a dynamic expression result to a long when its declared ValueType is not
        /// already Integer. Only failures in the two conversion branches are wrapped with the
        /// expression text. The base fallback runs outside the try block, so its errors propagate
        /// unchanged.
        /// </summary>
        protected override object GetIntValue(ObjVerEx obj)
        {
            try
            {
                if (Mode == ParameterMode.Dynamic &&
                    ValueType == ValueType.Text)
                {
                    // Use explicit conversion if mode is dynamic.
                    var rawStrVal = GetDynamicValue(obj, MFDataType.MFDatatypeText, -1, DefaultIntValue)?.ToString() ?? "";
                    // All whitespace is removed before parsing, so "1 234 567" becomes "1234567"
                    // and parses to 1234567. Int64.Parse uses the current culture and rejects a
                    // decimal point.
                    var strVal = Regex.Replace(rawStrVal, @"\s+", "");
                    // An expression that yields only spaces becomes null instead of a parse error.
                    return string.IsNullOrWhiteSpace(strVal) ?
                        (long?)null :
                        Int64.Parse(strVal);
                }

                if (Mode == ParameterMode.Dynamic &&
                    ValueType == ValueType.Decimal)
                {
                    // Convert.ToInt64 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4, and
                    // values outside the long range throw OverflowException, which the catch below
                    // wraps.
                    var val = GetDynamicValue(obj, MFDataType.MFDatatypeFloating, -1, DefaultIntValue);
                    return val == null ?
                       (long?)null :
                       Convert.ToInt64(val);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error converting {ValueType} result of expression '{DynamicValue}' " +
                    $"to integer number.", ex);
            }

            return base.GetIntValue(obj);
        }

        /// <summary>
        /// Only a Text ValueType gets special handling here; a dynamic Integer result for a Decimal
        /// parameter goes to the base getter. The parsed result is a double, not the float used by
        /// FloatValue.
        /// </summary>
        protected override object GetFloatValue(ObjVerEx obj)
        {
            try
            {
                if (Mode == ParameterMode.Dynamic &&
                    ValueType == ValueType.Text)
                {
                    var rawStrVal = GetDynamicValue(obj, MFDataType.MFDatatypeText, -1, DefaultFloatValue)?.ToString() ?? "";
                    // Whitespace is stripped as in GetIntValue. double.Parse then uses the current
                    // culture, so whether "3,5" means three and a half or thirty-five depends on
                    // the server culture.
                    var strVal = Regex.Replace(rawStrVal, @"\s+", "");
                    // Use explicit double conversion if mode is dynamic.
                    return string.IsNullOrWhiteSpace(strVal) ?
                        (double?)null :
                        double.Parse(strVal);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error converting {ValueType} result of expression '{DynamicValue}' " +
                    $"to floating point number.", ex);
            }

            return base.GetFloatValue(obj);
        }

        /// <summary>
        /// Formats a dynamic non-text result as text when a format string exists for its ValueType.
        /// Each branch needs Mode Dynamic, a non-blank format and the matching ValueType. Without a
        /// format, the base getter handles the value.
        /// </summary>
        protected override object GetTextValue(ObjVerEx obj)
        {
            try
            {
                if (Mode == ParameterMode.Dynamic &&
                    !string.IsNullOrWhiteSpace(NumericValueFormat) &&
                    ValueType == ValueType.Integer)
                {
                    // The explicit cast requires the dynamic lookup to return a boxed long or
                    // null; another boxed numeric type throws InvalidCastException, which is
                    // wrapped below.
                    var val = (long?)GetDynamicValue(obj, MFDataType.MFDatatypeInteger64, -1, DefaultStringValue);
                    // ToString(format) uses the current culture, so with NumericValueFormat "N2",
                    // 1234.5 prints as "1,234.50" under an English culture.
                    return val?.ToString(NumericValueFormat);
                }

                if (Mode == ParameterMode.Dynamic &&
                    !string.IsNullOrWhiteSpace(NumericValueFormat) &&
                    ValueType == ValueType.Decimal)
                {
                    var val = (double?)GetDynamicValue(obj, MFDataType.MFDatatypeFloating, -1, DefaultStringValue);
                    return val?.ToString(NumericValueFormat);
                }

                if (Mode == ParameterMode.Dynamic &&
                    !string.IsNullOrWhiteSpace(DateValueFormat) &&
                    ValueType == ValueType.Date)
                {
                    var val = (DateTime?)GetDynamicValue(obj, MFDataType.MFDatatypeDate, -1, DefaultStringValue);
                    return val?.ToString(DateValueFormat);
                }

                if (Mode == ParameterMode.Dynamic &&
                    !string.IsNullOrWhiteSpace(TimeValueFormat) &&
                    ValueType == ValueType.Time)
                {
                    // The time is requested as a DateTime and only its TimeOfDay is formatted, so
                    // TimeValueFormat follows TimeSpan format rules rather than DateTime ones.
                    var val = (DateTime?)GetDynamicValue(obj, MFDataType.MFDatatypeTime, -1, DefaultStringValue);
                    return val?.TimeOfDay.ToString(TimeValueFormat);
                }

                if (Mode == ParameterMode.Dynamic &&
                    !string.IsNullOrWhiteSpace(TimestampValueFormat) &&
                    ValueType == ValueType.Timestamp)
                {
                    var val = (DateTime?)GetDynamicValue(obj, MFDataType.MFDatatypeTimestamp, -1, DefaultStringValue);
                    return val?.ToString(TimestampValueFormat);
                }
            }
            catch (Exception ex)
            {
                // The message names the declared ValueType and the expression, which is the most
                // useful context when a configured format string is invalid.
                throw new Exception($"Error converting {ValueType} result of expression '{DynamicValue}' " +
                    $"to formatted text.", ex);
            }

            return base.GetTextValue(obj);
        }

        /// <summary>
        /// Returns null when the value is null or when the base conversion yields null, so
        /// unsupported values stay null rather than being forced to text.
        /// </summary>
        protected override string NumberParameterToString(object value)
        {
            if (value == null ||
                base.NumberParameterToString(value) == null)
                return null;

            try
            {
                if (string.IsNullOrWhiteSpace(DecimalSeparator))
                {
                    // The dynamic cast dispatches to the runtime type's ToString, so a long,
                    // double or float each use their own formatting with the current culture.
                    return ((dynamic)value).ToString();
                }
                else
                {
                    // A new NumberFormatInfo starts from culture-independent settings, and only
                    // the decimal separator is replaced. With DecimalSeparator "," the value 3.75
                    // prints as "3,75".
                    var numberFormatInfo = new NumberFormatInfo()
                    {
                        NumberDecimalSeparator = DecimalSeparator
                    };

                    return ((dynamic)value).ToString(numberFormatInfo);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Invalid number format encountered when setting number value {value}.", ex);
            }
        }

        /// <summary>
        /// Formats with the invariant culture so month names and calendar do not vary with the
        /// server culture. A non-DateTime value yields null instead of the base conversion.
        /// </summary>
        protected override string DateParameterToString(object value)
        {
            if (string.IsNullOrWhiteSpace(DateFormat))
                return base.DateParameterToString(value);

            try
            {
                // The null check is redundant with the type test but harmless; anything other than
                // a DateTime falls through to null.
                if (value != null && value is DateTime)
                {
                    var val = (DateTime)value;
                    return val.ToString(DateFormat, CultureInfo.InvariantCulture);
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception($"Invalid date format encountered when setting date value {value}.", ex);
            }
        }

        /// <summary>
        /// Accepts both TimeSpan and DateTime, because the dynamic getter returns a DateTime for
        /// time values while the fixed TimeValue is a TimeSpan. Both are written through TimeSpan
        /// formatting with the invariant culture.
        /// </summary>
        protected override string TimeParameterToString(object value)
        {
            if (string.IsNullOrWhiteSpace(TimeFormat))
                return base.TimeParameterToString(value);

            try
            {
                if (value != null && value is TimeSpan)
                {
                    var val = (TimeSpan)value;
                    return val.ToString(TimeFormat, CultureInfo.InvariantCulture);
                }

                if (value != null && value is DateTime)
                {
                    var val = (DateTime)value;
                    return val.TimeOfDay.ToString(TimeFormat, CultureInfo.InvariantCulture);
                }

                return null;
            }
            catch (Exception ex)
            {
                // A TimeFormat containing unescaped literals such as a bare colon raises
                // FormatException here, which is wrapped with the value for context.
                throw new Exception($"Invalid time format encountered when setting time value {value}.", ex);
            }
        }

        /// <summary>
        /// Mirrors DateParameterToString with the timestamp pattern. The type test alone excludes
        /// null, so a null value also yields null.
        /// </summary>
        protected override string TimestampParameterToString(object value)
        {
            if (string.IsNullOrWhiteSpace(TimestampFormat))
                return base.TimestampParameterToString(value);

            try
            {
                if (value is DateTime)
                {
                    var val = (DateTime)value;
                    return val.ToString(TimestampFormat, CultureInfo.InvariantCulture);
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception($"Invalid timestamp format encountered when setting timestamp value {value}.", ex);
            }
        }
    }
}
