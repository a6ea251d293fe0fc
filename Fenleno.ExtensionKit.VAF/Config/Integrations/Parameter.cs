using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Core;

using MFilesAPI;

using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VaultTranslate.Base;

namespace Fenleno.ExtensionKit.VAF.Config.Integrations
{
    /// <summary>
    /// Parameter which can be mapped to page attribute field.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public abstract class Parameter<T>
    {
        /// <summary>
        /// Backing field for <see cref="Name"/> property.
        /// </summary>
        private string _name;

        /// <summary>
        /// Backing property for <see cref="ParameterType"/> property.
        /// </summary>
        private T _type;

        /// <summary>
        /// Backing field for <see cref="Mode"/> property.
        /// </summary>
        private ParameterMode? _mode;

        /// <summary>
        /// Backing filed for <see cref="DynamicType"/> property.
        /// </summary>
        private DynamicParameterType? _dynamicType;

        /// <summary>
        /// Backing field for <see cref="DynamicProperty"/> property.
        /// </summary>
        private DynamicProperty _dynamicPropertyValue;

        /// <summary>
        /// Backing field for <see cref="DynamicValue"/> property.
        /// </summary>
        private string _dynamicValue;

        /// <summary>
        /// Backing field for <see cref="DefaultValueMode"/> property.
        /// </summary>
        private DefaultValueMode _defaultValueMode;

        /// <summary>
        /// Parameter name.
        /// </summary>
        [DataMember(Order = 0, Name = "Name")]
        [JsonConfEditor(
            Label = "Parameter name",
            HelpText = "Parameter name.",
            IsRequired = true)]
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// Parameter type.
        /// </summary>
        [DataMember(Order = 1, Name = "Type")]
        [JsonConfEditor(
            Label = "Parameter type",
            HelpText = "Parameter type.",
            IsRequired = true)]
        public virtual T ParameterType
        {
            get { return this._type; }
            set { this._type = value; }
        }

        /// <summary>
        /// Gets or sets <see cref="StringValue"/> value.
        /// </summary>
        /// <value>
        /// Returned value is always string.
        /// </value>

        public abstract string StringValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="DefaultStringValue"/> value.
        /// </summary>
        /// <value>
        /// Returned value is always string.
        /// </value>
        public abstract string DefaultStringValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="BooleanValue"/> value.
        /// </summary>
        /// <value>
        /// Returned value is always boolean.
        /// </value>
        public abstract bool? BooleanValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="DefaultBooleanValue"/> value.
        /// </summary>
        /// <value>
        /// Returned value is always boolean or nothing (null).
        /// </value>
        public abstract bool? DefaultBooleanValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="DateValue"/> value.
        /// </summary>
        /// <value>
        /// Returned value is always date.
        /// </value>
        public abstract DateTime? DateValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="DefaultDateValue"/> value.
        /// </summary>
        /// <value>
        /// Returned value is always date or nothing (null).
        /// </value>
        public abstract DateTime? DefaultDateValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="TimeValue"/> value.
        /// </summary>
        /// <value>
        /// Returned value is always date.
        /// </value>
        public abstract TimeSpan? TimeValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="DefaultTimeValue"/> value.
        /// </summary>
        /// <value>
        /// Returned value is always time or nothing (null).
        /// </value>
        public abstract TimeSpan? DefaultTimeValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="DateTimeValue"/> value.
        /// </summary>
        /// <value>
        /// Returned value is always datetime.
        /// </value>
        public abstract DateTime? DateTimeValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="DefaultDateTimeValue"/> value.
        /// </summary>
        /// <value>
        /// Returned value is always datetime or nothing (null).
        /// </value>
        public abstract DateTime? DefaultDateTimeValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="IntValue"/> value.
        /// </summary>
        /// <value>
        /// 
        /// Returned value is always int / long.
        /// </value>
        public abstract long? IntValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="DefaultIntValue"/> value.
        /// </summary>
        /// <value>
        /// Returned value is always int / long or nothing (null).
        /// </value>
        public abstract long? DefaultIntValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="FloatValue"/> value.
        /// </summary>/
        /// <value>
        /// Returned value is always float.
        /// </value>
        public abstract float? FloatValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="DefaultFloatValue"/> value.
        /// </summary>
        /// <value>
        /// Returned value is always float or nothing (null).
        /// </value>
        public abstract float? DefaultFloatValue { get; set; }

        /// <remarks>
        /// Generic object parameter can be handled in way that user wants, so no functionalities for setting generic object parameter are implemented yet.
        /// If user have custom implementation that treats his parameter somehow, we can always set it to do so.
        /// </remarks>
        public abstract object ObjectValue { get; set; }

        /// <summary>
        /// Gets or sets <see cref="DefaultObjectValue"/> value.
        /// </summary>
        /// <remarks>
        /// Generic object parameter can be handled in way that user wants, so no functionalities for setting generic object parameter are implemented yet.
        /// If user have custom implementation that treats his parameter somehow, we can always set it to do so.
        /// </remarks>
        public abstract object DefaultObjectValue { get; set; }

        /// <summary>
        /// Parameter mode.
        /// </summary>
        [DataMember(Order = 5, Name = "Mode")]
        [JsonConfEditor(
            Label = "Parameter mode",
            HelpText = "Parameter mode.",
            IsRequired = true)]
        public ParameterMode? Mode
        {
            get { return this._mode; }
            set { this._mode = value; }
        }

        /// <summary>
        /// Dynamic parameter type. Relevant only in case of <see cref="ParameterMode"/> is <see cref="ParameterMode.Dynamic">Dynamic</see>.
        /// </summary>
        [DataMember(Order = 6, Name = "DynamicParameterType")]
        [JsonConfEditor(
            Label = "Dynamic parameter type",
            HelpText = "Dynamic parameter type.",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'Mode' && .value == 'Dynamic' }")]
        public DynamicParameterType? DynamicType
        {
            get { return this._dynamicType; }
            set { this._dynamicType = value; }
        }

        /// <summary>
        /// Dynamic value using m-files property which value will be used for parameter value. Relevant only in case of <see cref="DynamicParameterType"/> is <see cref="DynamicParameterType.Property">Object Property</see>.
        /// </summary>
        [DataMember(Order = 7, Name = "DynamicProperty")]
        [JsonConfEditor(
            Label = "Parameter value",
            HelpText = "Parameter value.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DynamicParameterType' && .value == 'Property' } }")]
        public DynamicProperty DynamicPropertyValue
        {
            get { return this._dynamicPropertyValue; }
            set { this._dynamicPropertyValue = value; }
        }

        /// <summary>
        /// Dynamic script which will return value for parameter. Relevant only in case of <see cref="DynamicParameterType"/> is <see cref="DynamicParameterType.Expression">Expression Script</see>.
        /// </summary>
        [DataMember(Order = 7, Name = "DynamicValue")]
        [JsonConfEditor(
            TypeEditor = "placeholderText",
            Label = "Parameter value",
            HelpText = "Parameter value.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DynamicParameterType' && .value == 'Expression' } }")]
        public string DynamicValue
        {
            get { return this._dynamicValue; }
            set { this._dynamicValue = value; }
        }

        /// <summary>
        /// Default value mode for dynamic parameters.
        /// Relevant only if <see cref="Parameter{T}.Mode"/> is set to <see cref="ParameterMode.Dynamic">Dynamic</see>.
        /// </summary>
        [DataMember(Order = 20, Name = "DefaultValueMode")]
        [JsonConfEditor(
            Label = "Parameter default value",
            HelpText = "Default parameter value to use when value is not set in vault. Can be null, or specified explicitly.",
            DefaultValue = DefaultValueMode.Null,
            Hidden = true,
            ShowWhen = ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } }")]
        public DefaultValueMode DefaultValueMode
        {
            get { return this._defaultValueMode; }
            set { this._defaultValueMode = value; }
        }

        /// <summary>
        /// Returns value for configured parameter.
        /// </summary>
        /// <param name="obj">Object version.</param>
        /// <returns>Parameter value.</returns>
        public abstract object GetValue(ObjVerEx obj);
        /// <summary>
        /// Renders the value for the given object version as text; implementations decide the
        /// format for each parameter type.
        /// </summary>
        public abstract string ToString(ObjVerEx obj);

        /// <summary>
        /// Converts parameter value to string. For example, format date parameter values and check and convert number value that user entered.
        /// </summary>
        /// <returns>Formated string value of parameter.</returns>
        public abstract object FormatStringValue(ObjVerEx obj);

        /// <summary>
        /// Surrounds <paramref name="input"/> with quotation marks.
        /// </summary>
        /// <param name="input">Input to be surrounded.</param>
        /// <returns>Quoted input.</returns>
        protected static string Quote(string input)
        {
            return $"\"{input}\"";
        }

        /// <summary>
        /// Gets dynamic value for parameter.
        /// </summary>
        /// <param name="obj">Object version.</param>
        /// <param name="dataType">Data type of dynamic value.</param>
        /// <param name="valueListID">Value list ID which will be checked if <paramref name="dataType"/> of dynamic value is <see cref="MFDataType.MFDatatypeLookup">Lookup</see> or <see cref="MFDataType.MFDatatypeMultiSelectLookup">MultiLookup</see>.</param>
        /// <param name="defaultValue">Default value to return when the value of internal parameter is null or DBNull.</param>
        /// <returns>Dynamic parameter value.</returns>
        protected object GetDynamicValue(ObjVerEx obj, MFDataType dataType, int valueListID, object defaultValue)
        {
            // Fails fast when dynamic mode is chosen but no dynamic type is configured, instead of
            // silently returning the default value.
            if (this.DynamicType == null)
            {
                throw new Exception("Dynamic parameter type is not set in configuration!");
            }

            object value;

            // Expression and Property are the only dynamic sources handled here; any other enum
            // value reaches the final else and throws.
            if (this.DynamicType == DynamicParameterType.Expression)
            {
                // Without an object version there is nothing to evaluate the expression against,
                // so the value becomes null and the configured default applies below.
                if (obj == null)
                {
                    value = null;
                }
                else
                {
                    // The expression is evaluated against the object as the requested M-Files data
                    // type; valueListID matters only for lookup and multi-select lookup types, and
                    // every caller in this class passes -1.
                    MFilesAPI.TypedValue typedValue = Fenleno.VAF.Helpers.Extensions.TypedValue.TypedValueCreate.CreateDynamicTypedValue(obj, this.DynamicValue, dataType, valueListID, true);

                    // A missing typed value and a typed value holding null both end up as null, so
                    // the default handling below treats them alike.
                    value = typedValue?.Value == null ? null : typedValue.Value;
                }
            }
            else if (this.DynamicType == DynamicParameterType.Property)
            {
                // A null DynamicPropertyValue yields null rather than throwing, so an unset
                // property also falls through to the default value.
                value = this.DynamicPropertyValue?.GetValue(obj);
            }
            else
            {
                throw new Exception("Unrecognized dynamic parameter type is set in configuration!");
            }

            // Vault values can come back as DBNull instead of null; both count as empty so the
            // default mode decides the result.
            if (value == null || value is DBNull)
            {
                // Only empty dynamic values reach the default; static values are returned as they
                // are, even when null.
                value = this.GetDefaultValue(this.DefaultValueMode, defaultValue);
            }

            return value;
        }

        /// <summary>
        /// Null mode always returns null and ignores specifiedValue, so a configured default takes
        /// effect only in Specify mode. Any other enum value throws ArgumentOutOfRangeException.
        /// </summary>
        protected virtual object GetDefaultValue(DefaultValueMode mode, object specifiedValue)
        {
            switch (mode)
            {
                case DefaultValueMode.Null:
                    return null;

                case DefaultValueMode.Specify:
                    return specifiedValue;

                default:
                    // An undefined DefaultValueMode, for example an integer cast into the enum,
                    // ends up here rather than being treated as Null.
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, "Invalid default value mode.");
            }
        }

        /// <summary>
        /// Object values are requested as text, since the dynamic source has no generic object data
        /// type.
        /// </summary>
        protected virtual object GetObjectValue(ObjVerEx obj)
        {
            // A null Mode matches neither case and throws, so Mode must be set even though the
            // property is nullable. The same rule holds for every Get...Value method below.
            switch (this.Mode)
            {
                case ParameterMode.Static:
                    return ObjectValue;

                case ParameterMode.Dynamic:
                    // Text is the requested dynamic type for object parameters; the result is
                    // whatever the expression or property returns.
                    return GetDynamicValue(obj, MFDataType.MFDatatypeText, -1, DefaultObjectValue);

                default:
                    throw new Exception($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        /// <summary>
        /// Gets text/string value.
        /// </summary>
        /// <returns> 
        /// Boolean:    False <br/>
        /// Date:       16.4.2015 12:00:00 <br/>
        /// Number:     -13.4523 <br/>
        /// Text:       "Some text" <br/>
        /// </returns>
        protected virtual object GetTextValue(ObjVerEx obj)
        {
            switch (this.Mode)
            {
                case ParameterMode.Static:
                    return StringValue;

                case ParameterMode.Dynamic:
                    // Dynamic text is requested as MFDatatypeText; an empty result falls back to
                    // DefaultStringValue only when DefaultValueMode is Specify.
                    return GetDynamicValue(obj, MFDataType.MFDatatypeText, -1, DefaultStringValue);

                default:
                    throw new Exception($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        protected virtual object GetIntValue(ObjVerEx obj)
        {
            switch (this.Mode)
            {
                case ParameterMode.Static:
                    return IntValue;

                case ParameterMode.Dynamic:
                    // Integers are requested as 64-bit to match the long? type of IntValue and
                    // DefaultIntValue.
                    return GetDynamicValue(obj, MFDataType.MFDatatypeInteger64, -1, DefaultIntValue);

                default:
                    throw new Exception($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        protected virtual object GetFloatValue(ObjVerEx obj)
        {
            switch (this.Mode)
            {
                case ParameterMode.Static:
                    return FloatValue;

                case ParameterMode.Dynamic:
                    // Floating values come from the vault as MFDatatypeFloating, while the static
                    // value and the default are float?; the returned object's type can therefore
                    // differ between modes.
                    return GetDynamicValue(obj, MFDataType.MFDatatypeFloating, -1, DefaultFloatValue);

                default:
                    throw new Exception($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        protected virtual object GetBooleanValue(ObjVerEx obj)
        {
            switch (this.Mode)
            {
                case ParameterMode.Static:
                    return BooleanValue;

                case ParameterMode.Dynamic:
                    return GetDynamicValue(obj, MFDataType.MFDatatypeBoolean, -1, DefaultBooleanValue);

                default:
                    throw new Exception($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        protected virtual object GetDateValue(ObjVerEx obj)
        {
            switch (this.Mode)
            {
                case ParameterMode.Static:
                    return DateValue;

                case ParameterMode.Dynamic:
                    // Date-only values use MFDatatypeDate; full timestamps go through
                    // GetDateTimeValue with MFDatatypeTimestamp.
                    return GetDynamicValue(obj, MFDataType.MFDatatypeDate, -1, DefaultDateValue);

                default:
                    throw new Exception($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        protected virtual object GetDateTimeValue(ObjVerEx obj)
        {
            switch (this.Mode)
            {
                case ParameterMode.Static:
                    return DateTimeValue;

                case ParameterMode.Dynamic:
                    // Timestamps include the time of day, unlike GetDateValue, which requests a
                    // date-only value.
                    return GetDynamicValue(obj, MFDataType.MFDatatypeTimestamp, -1, DefaultDateTimeValue);

                default:
                    throw new Exception($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        protected virtual object GetTimeValue(ObjVerEx obj)
        {
            switch (this.Mode)
            {
                case ParameterMode.Static:
                    return TimeValue;

                case ParameterMode.Dynamic:
                    // Time-of-day values use MFDatatypeTime, and the static and default values
                    // here are TimeSpan? rather than DateTime?.
                    return GetDynamicValue(obj, MFDataType.MFDatatypeTime, -1, DefaultTimeValue);

                default:
                    throw new Exception($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        protected virtual string TextParameterToString(object value)
        {
            // Null stays null, so callers can tell a missing value apart from an empty string.
            return value == null ? null : value.ToString();
        }

        protected virtual string DateParameterToString(object value)
        {
            // Any non-DateTime value, such as a string read from the vault, gives null rather than
            // an error. DateTime values are formatted as ISO dates with the invariant culture, so
            // 16 April 2015 12:00 becomes "2015-04-16" and the time part is dropped.
            return value == null ? null : value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : null;
        }

        protected virtual string NumberParameterToString(object value)
        {
            // Values that OtherHelpers.IsNumber rejects give null. Accepted numbers use ToString
            // with the current culture, so the decimal separator depends on the thread's culture.
            return value == null ? null : Fenleno.ExtensionKit.Common.Helpers.OtherHelpers.IsNumber(value) ? value.ToString() : null;
        }

        /// <summary>
        /// Converts boolean parameter to string with no empty space. For example, return "true" instead of "True".
        /// </summary>
        /// <param name="value">Boolean value to convert to string.</param>
        /// <returns>Boolean value converted to string.</returns>
        protected virtual string BooleanParameterToString(object value)
        {
            // Non-boolean values give null. Lowercasing turns "True" and "False" into "true" and
            // "false", the spelling that JSON and similar formats expect.
            return value == null ? null : value is bool ? ((bool)value).ToString().ToLower() : null;
        }
    }
}
