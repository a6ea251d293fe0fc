/*
 * Resolves the value of one configured integration parameter for a vault object, either in Static
 * mode, where subclass-supplied properties hold the value, or in Dynamic mode, where the value is
 * computed from the object. Each typed getter switches on Mode, and Dynamic mode goes through
 * GetDynamicValue. That method dispatches on DynamicType to an expression, property, email
 * address, file name or file content lookup, then falls back through GetDefaultValue. A file set
 * with SetSelectedFile takes precedence over the configured file selector until it is replaced.
 * The remaining protected helpers turn resolved values into strings.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.ConfigurationMapper;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.ExtensionKit.Common.Helpers;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.EmailAddress;

namespace Fenleno.ExtensionKit.Common.Config.Integrations
{
    /// <summary>
    /// Serialized as a data contract; the configuration editor labels each parameter entry by its
    /// Name.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public abstract class ParameterBase<T>
    {
        #region Exposed configurations

        [DataMember(Order = 0, Name = "Name")]
        [JsonConfEditor(Label = "Parameter name", HelpText = "Parameter name.", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Each subclass fixes this member's type through T; it is virtual so a subclass can
        /// redeclare it.
        /// </summary>
        [DataMember(Order = 1, Name = "Type")]
        [JsonConfEditor(Label = "Parameter type", HelpText = "Parameter type.", IsRequired = true)]
        public virtual T ParameterType { get; set; }

        /// <summary>
        /// Nullable: a null Mode reaches the default branch of every typed getter below and throws
        /// InvalidOperationException.
        /// </summary>
        [DataMember(Order = 5, Name = "Mode")]
        [JsonConfEditor(Label = "Parameter mode", HelpText = "Parameter mode.", IsRequired = true)]
        public ParameterMode? Mode { get; set; }

        /// <summary>
        /// Must be set whenever Mode is Dynamic, because GetDynamicValue throws if it is unset; the
        /// editor shows it only in that mode.
        /// </summary>
        [DataMember(Order = 6, Name = "DynamicParameterType")]
        [JsonConfEditor(Label = "Dynamic parameter type", HelpText = "Dynamic parameter type.", Hidden = true, ShowWhen = ".parent._children{ .key == 'Mode' && .value == 'Dynamic' }")]
        public DynamicParameterType? DynamicType { get; set; }

        /// <summary>
        /// The four Order 7 members are alternatives: the editor shows only the one matching
        /// DynamicType, and GetDynamicValue reads only that one.
        /// </summary>
        [DataMember(Order = 7, Name = "DynamicProperty")]
        [JsonConfEditor(Label = "Parameter value", HelpText = "Parameter value.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DynamicParameterType' && .value == 'Property' } }")]
        public DynamicProperty DynamicPropertyValue { get; set; }

        [DataMember(Order = 7, Name = "DynamicEmailAddress")]
        [JsonConfEditor(Label = "Parameter value", HelpText = "Parameter value.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DynamicParameterType' && .value == 'EmailAddress' } }")]
        public DynamicEmailAddress DynamicEmailAddress { get; set; }

        [DataMember(Order = 7, Name = "DynamicValue")]
        [JsonConfEditor(TypeEditor = "placeholderText", Label = "Parameter value", HelpText = "Parameter value.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DynamicParameterType' && .value == 'Expression' } }")]
        public string DynamicValue { get; set; }

        /// <summary>
        /// Read by both the File and Filename dynamic types; a file passed to SetSelectedFile takes
        /// precedence over it.
        /// </summary>
        [DataMember(Order = 7, Name = "FilesSelector")]
        [JsonConfEditor(Label = "File", HelpText = "This setting is not used when variable is array item.", IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DynamicParameterType' && (.value == 'File' || .value == 'Filename') } }")]
        public ObjectFileSelector ObjectFileSelector { get; set; }

        /// <summary>
        /// Consulted only by the File dynamic type, to choose the form in which the file content is
        /// returned.
        /// </summary>
        [DataMember(Order = 8, Name = "FileRepresentation")]
        [JsonConfEditor(Label = "File representation", HelpText = "File representation.", IsRequired = false, DefaultValue = FileRepresentation.Base64, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DynamicParameterType' && .value == 'File' } }")]
        public FileRepresentation FileRepresentation { get; set; }

        /// <summary>
        /// Applied by GetDefaultValue: Null discards any configured default and Specify returns it.
        /// The typed getters apply it to their Default* value before the lookup, and
        /// GetDynamicValue applies it again when the lookup yields nothing.
        /// </summary>
        [DataMember(Order = 20, Name = "DefaultValueMode")]
        [JsonConfEditor(Label = "Parameter default value", HelpText = "Default parameter value to use when value is not set in vault. Can be null, or specified explicitly.", DefaultValue = DefaultValueMode.Null, Hidden = true, ShowWhen = ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } }")]
        public DefaultValueMode DefaultValueMode { get; set; }

        #endregion

        #region Exposed properties

        /// <summary>
        /// Subclasses provide the storage for these pairs. Static mode returns the plain value as
        /// is, and Dynamic mode uses the matching Default* value as the fallback.
        /// ExpandPlaceholders is read only by GetTextValue.
        /// </summary>
        public abstract String StringValue { get; set; }
        public abstract String DefaultStringValue { get; set; }
        public abstract Boolean ExpandPlaceholders { get; set; }

        public abstract Boolean? BooleanValue { get; set; }
        public abstract Boolean? DefaultBooleanValue { get; set; }

        public abstract DateTime? DateValue { get; set; }
        public abstract DateTime? DefaultDateValue { get; set; }

        public abstract TimeSpan? TimeValue { get; set; }
        public abstract TimeSpan? DefaultTimeValue { get; set; }

        public abstract DateTime? DateTimeValue { get; set; }
        public abstract DateTime? DefaultDateTimeValue { get; set; }

        public abstract Int64? IntValue { get; set; }
        public abstract Int64? DefaultIntValue { get; set; }

        public abstract float? FloatValue { get; set; }
        public abstract float? DefaultFloatValue { get; set; }

        /// <summary>
        /// Read by GetObjectValue, whose Dynamic branch passes DefaultObjectValue directly rather
        /// than through GetDefaultValue.
        /// </summary>
        public abstract Object ObjectValue { get; set; }
        public abstract Object DefaultObjectValue { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Implemented by subclasses; the protected typed getters below resolve Static or Dynamic
        /// values for them to use.
        /// </summary>
        public abstract Object GetValue(ObjVerEx obj);

        // Method that converts parameter's value to string.
        public abstract String ToString(ObjVerEx obj);

        // Method that formats parameter's string value into expected format for External API.
        public abstract Object FormatStringValue(ObjVerEx obj);

        #endregion

        #region Privately accessible properties

        /// <summary>
        /// Per-instance file override that persists across calls until SetSelectedFile replaces it;
        /// setting it back to null restores use of the selector.
        /// </summary>
        private ObjectFile selectedFile;

        #endregion

        #region Public methods

        public void SetSelectedFile(ObjectFile file)
        {
            this.selectedFile = file;
        }

        /// <summary>
        /// An explicitly set file wins; otherwise the configured selector resolves a file from obj
        /// on every call, and the result is null when neither exists.
        /// </summary>
        public ObjectFile GetSelectedFile(ObjVerEx obj)
        {
            return (this.selectedFile ?? (this.ObjectFileSelector?.GetSelectedFile(obj)));
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Method to quote input string.
        /// </summary>
        /// <param name="input">Input string.</param>
        /// <returns>Quoted string.</returns>
        protected static string Quote(String input) => $"\"{input}\"";

        #region "Dynamic" values
        /// <summary>
        /// dataType and valueListID reach only the expression lookup, while defaultValue serves as
        /// the in-branch fallback for the expression and property lookups. Example: with
        /// DefaultValueMode Specify and defaultValue 5, an expression that resolves to null yields
        /// 5 inside the branch, and 5 is returned. With mode Null, a Filename lookup that finds no
        /// file yields null, and GetDefaultValue then returns null.
        /// </summary>
        protected object GetDynamicValue(ObjVerEx obj, MFDataType dataType = MFDataType.MFDatatypeUninitialized, int valueListID = -1, Object defaultValue = null)
        {
            // Checked before anything else, so a missing DynamicType fails even when obj is null.
            if (!this.DynamicType.HasValue)
                throw new InvalidOperationException("Dynamic parameter type is not set in configuration!");

            // Resolved even for types that never use it; only the Filename and File branches read
            // it.
            var selectedFile = GetSelectedFile(obj); // Get selected file for maximum efficiency.

            Object value;
            switch (this.DynamicType ?? DynamicParameterType.Expression)
            {
                case DynamicParameterType.Expression:
                    {
                        value = GetDynamicValueExpression(obj, dataType, valueListID, defaultValue);
                        break;
                    }
                case DynamicParameterType.Property:
                    {
                        value = GetDynamicValueProperty(obj, defaultValue);
                        break;
                    }
                case DynamicParameterType.EmailAddress:
                    {
                        value = GetDynamicEmailAddress(obj);
                        break;
                    }
                case DynamicParameterType.Filename:
                    {
                        // Null when no file is selected, which leads to the mode-based default
                        // below.
                        value = (selectedFile?.GetNameForFileSystem());
                        break;
                    }
                case DynamicParameterType.File:
                    {
                        value = GetDynamicValueFile(obj, selectedFile);
                        break;
                    }
                default:
                    // Reached for any DynamicParameterType value that has no branch here.
                    throw new InvalidOperationException("Unrecognized dynamic parameter type is set in configuration!");
            }

            // DBNull is treated like null, so either one falls through to the mode-based default;
            // an empty string counts as a value and is returned.
            if ((value != null) && (!(value is DBNull))) // If not null.
                return value;

            return GetDefaultValue(DefaultValueMode, defaultValue);
        }

        private Object GetDynamicValueProperty(ObjVerEx obj, Object defaultValue)
        {
            var prop = this.DynamicPropertyValue;

            // With no DynamicPropertyValue configured, or when it yields null, the supplied
            // defaultValue is returned instead.
            var value = (prop?.GetValue(obj)) ?? defaultValue;
            if (value == null)
                value = defaultValue;

            return value;
        }

        private Object GetDynamicValueFile(ObjVerEx obj, ObjectFile selectedFile)
        {
            // FileRepresentation picks the output form; a null obj passes a null vault.
            return new ObjectFileRepresentation { FileRepresentation = this.FileRepresentation }.GetFileRepresentation(selectedFile, obj?.Vault);
        }

        private Object GetDynamicEmailAddress(ObjVerEx obj)
        {
            // A null address list becomes an empty array, and addresses are joined by a semicolon
            // with no space, so two addresses A and B give "A;B". An empty list gives an empty
            // string, which GetDynamicValue returns as a value instead of applying a default.
            var addresses = EmailAddressParser.GetAddresses(obj, this.DynamicEmailAddress)?.ToArray() ?? new string[0];
            return string.Join(";", addresses);
        }

        private Object GetDynamicValueExpression(ObjVerEx obj, MFDataType dataType, int valueListID, Object defaultValue)
        {
            Object value = null;

            // Without an object there is nothing to evaluate, so the default is returned directly.
            if (obj != null)
            {
                // DynamicValue is passed with the requested data type and value list ID; the
                // resulting TypedValue's Value is taken, or null if no TypedValue came back.
                var typedValue = TypedValueCreate.CreateDynamicTypedValue(obj, DynamicValue, dataType, valueListID, true);

                value = (typedValue != null ? typedValue.Value : null);
            }

            return (value != null ? value : defaultValue);
        }
        #endregion

        /// <summary>
        /// Method to get (dynamic) default value.
        /// </summary>
        /// <param name="mode">Default value mode.</param>
        /// <param name="specifiedValue">(Dynamic) default value.</param>
        /// <returns>Default value.</returns>
        protected virtual object GetDefaultValue(DefaultValueMode mode, Object specifiedValue)
        {
            // Null ignores specifiedValue; Specify returns it unchanged, even when it is itself
            // null; any other mode throws.
            switch (mode)
            {
                case DefaultValueMode.Null: return null;
                case DefaultValueMode.Specify: return specifiedValue;
                default: throw new ArgumentOutOfRangeException(nameof(mode), mode, "Invalid default value mode.");
            }
        }

        #region Value type specific getters

        #region "static" value getters

        /// <summary>
        /// Object values are requested with the multi-line text data type.
        /// </summary>
        protected virtual object GetObjectValue(ObjVerEx obj)
        {
            switch (this.Mode)
            {
                case ParameterMode.Static: return this.ObjectValue;
                case ParameterMode.Dynamic: return GetDynamicValue(obj, MFDataType.MFDatatypeMultiLineText, -1, this.DefaultObjectValue);
                default: throw new InvalidOperationException($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        /// <summary>
        /// Method that returns <see cref="String"/> value, regardless of it's defining type (static or dynamic).
        /// </summary>
        /// <param name="obj">External parameters.</param>
        /// <returns><see cref="String"/> value or undefined.</returns>
        protected virtual object GetTextValue(ObjVerEx obj)
        {
            switch (this.Mode)
            {
                // Placeholders are expanded only when ExpandPlaceholders is set; in that case a
                // null obj gives null rather than the raw text.
                case ParameterMode.Static: return (!this.ExpandPlaceholders) ? this.StringValue : obj?.ExpandPlaceholderText(this.StringValue);
                case ParameterMode.Dynamic:
                    {
                        // The configured default is filtered through DefaultValueMode first, so in
                        // Null mode DefaultStringValue is never used.
                        var dynamicStringValue = GetDynamicValue(obj, MFDataType.MFDatatypeMultiLineText, -1, GetDefaultValue(this.DefaultValueMode, this.DefaultStringValue));

                        // When expanding, a null dynamic value is expanded as an empty string;
                        // without expansion the value is returned unconverted, so it need not be a
                        // string.
                        return (!this.ExpandPlaceholders) ? dynamicStringValue : obj?.ExpandPlaceholderText((dynamicStringValue != null) ? dynamicStringValue.ToString() : String.Empty);
                    }
                default: throw new InvalidOperationException($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        /// <summary>
        /// Method that returns <see cref="Int64"/> value, regardless of it's defining type (static or dynamic).
        /// </summary>
        /// <param name="obj">External parameters.</param>
        /// <returns><see cref="Int64"/> value or undefined.</returns>
        protected virtual object GetIntValue(ObjVerEx obj)
        {
            // Follows the text pattern without placeholder handling: Static returns IntValue as
            // is, possibly null, and Dynamic requests a 64-bit integer.
            switch (this.Mode)
            {
                case ParameterMode.Static: return this.IntValue;
                case ParameterMode.Dynamic: return GetDynamicValue(obj, MFDataType.MFDatatypeInteger64, -1, GetDefaultValue(this.DefaultValueMode, this.DefaultIntValue));
                default: throw new InvalidOperationException($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        /// <summary>
        /// Method that returns <see cref="float"/> value, regardless of it's defining type (static or dynamic).
        /// </summary>
        /// <param name="obj">External parameters.</param>
        /// <returns><see cref="float"/> value or undefined.</returns>
        protected virtual object GetFloatValue(ObjVerEx obj)
        {
            // Dynamic mode requests the floating-point data type; Static may return null when
            // FloatValue is unset.
            switch (this.Mode)
            {
                case ParameterMode.Static: return this.FloatValue;
                case ParameterMode.Dynamic: return GetDynamicValue(obj, MFDataType.MFDatatypeFloating, -1, GetDefaultValue(this.DefaultValueMode, this.DefaultFloatValue));
                default: throw new InvalidOperationException($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        /// <summary>
        /// Method that returns <see cref="Boolean"/> value, regardless of it's defining type (static or dynamic).
        /// </summary>
        /// <param name="obj">External parameters.</param>
        /// <returns><see cref="Boolean"/> value or undefined.</returns>
        protected virtual object GetBooleanValue(ObjVerEx obj)
        {
            // Dynamic mode requests the Boolean data type; Static may return null when
            // BooleanValue is unset.
            switch (this.Mode)
            {
                case ParameterMode.Static: return this.BooleanValue;
                case ParameterMode.Dynamic: return GetDynamicValue(obj, MFDataType.MFDatatypeBoolean, -1, GetDefaultValue(this.DefaultValueMode, this.DefaultBooleanValue));
                default: throw new InvalidOperationException($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        /// <summary>
        /// Method that returns <see cref="DateTime"/> (date) value, regardless of it's defining type (static or dynamic).
        /// </summary>
        /// <param name="obj">External parameters.</param>
        /// <returns><see cref="DateTime"/> (date) value or undefined.</returns>
        protected virtual object GetDateValue(ObjVerEx obj)
        {
            // The date, timestamp and time getters differ only in the data type requested and in
            // which Default* value is passed.
            switch (this.Mode)
            {
                case ParameterMode.Static: return this.DateValue;
                case ParameterMode.Dynamic: return GetDynamicValue(obj, MFDataType.MFDatatypeDate, -1, GetDefaultValue(this.DefaultValueMode, this.DefaultDateValue));
                default: throw new InvalidOperationException($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        /// <summary>
        /// Method that returns <see cref="DateTime"/> (datetime) value, regardless of it's defining type (static or dynamic).
        /// </summary>
        /// <param name="obj">External parameters.</param>
        /// <returns><see cref="DateTime"/> (datetime) value or undefined.</returns>
        protected virtual object GetDateTimeValue(ObjVerEx obj)
        {
            switch (this.Mode)
            {
                case ParameterMode.Static: return this.DateTimeValue;
                case ParameterMode.Dynamic: return GetDynamicValue(obj, MFDataType.MFDatatypeTimestamp, -1, GetDefaultValue(this.DefaultValueMode, this.DefaultDateTimeValue));
                default: throw new InvalidOperationException($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        /// <summary>
        /// Method that returns <see cref="TimeSpan"/> value, regardless of it's defining type (static or dynamic).
        /// </summary>
        /// <param name="obj">External parameters.</param>
        /// <returns><see cref="TimeSpan"/> value or undefined.</returns>
        protected virtual object GetTimeValue(ObjVerEx obj)
        {
            switch (this.Mode)
            {
                case ParameterMode.Static: return this.TimeValue;
                case ParameterMode.Dynamic: return GetDynamicValue(obj, MFDataType.MFDatatypeTime, -1, GetDefaultValue(this.DefaultValueMode, this.DefaultTimeValue));
                default: throw new InvalidOperationException($"Unrecognized {typeof(ParameterMode)} type: {this.Mode}.");
            }
        }

        #endregion

        #region Parameter's ToString methods

        /// <summary>
        /// Method that returns <see cref="Object"/>'s ToString value (<see langword="null"/>-safe).
        /// </summary>
        /// <param name="value">Any value.</param>
        /// <returns>Value.ToString() or <see langword="null"/>.</returns>
        protected virtual string TextParameterToString(object value) => value?.ToString();
        /// <summary>
        /// A null value, or one that OtherHelpers.IsNumber rejects, gives null; accepted numbers
        /// use ToString with the current culture, unlike the invariant formats used for dates
        /// below.
        /// </summary>
        protected virtual string NumberParameterToString(object value)
        {
            if ((value == null) || (!OtherHelpers.IsNumber(value)))
                return null;

            return value.ToString();
        }

        /// <summary>
        /// Non-boolean values give null; "True"/"False" become "true"/"false".
        /// </summary>
        protected virtual string BooleanParameterToString(object value)
            => value is bool b ? b.ToString().ToLower() : null;

        /// <summary>
        /// Non-DateTime values give null; dates are written as ISO dates ("2015-04-16").
        /// </summary>
        protected virtual string DateParameterToString(object value)
            => value is DateTime d ? d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : null;

        /// <summary>
        /// TimeSpan or the time of day of a DateTime, as "HH:mm:ss"; other values give null.
        /// </summary>
        protected virtual string TimeParameterToString(object value)
            => value is TimeSpan t ? t.ToString(@"hh\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture)
             : value is DateTime d ? d.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) : null;

        /// <summary>
        /// Non-DateTime values give null; timestamps are written as ISO 8601 ("2015-04-16T12:00:00").
        /// </summary>
        protected virtual string TimestampParameterToString(object value)
            => value is DateTime d ? d.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) : null;
        #endregion

        #endregion

        #endregion
    }
}
