/*
 * Configures one SQL command parameter whose value type is a System.Data.DbType. GetValue requires
 * Mode to be set, then sorts the DbType into text, boolean, date, time, date-time, integer,
 * floating-point or untyped object, and calls the matching inherited getter with an M-Files object
 * version. GetStaticValue uses the same grouping but returns the stored property for that group
 * without any object. FormatStringValue and ToString build on GetValue to give its text, or null.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System;
using System.Data;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Integrations;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class SqlQueryParameter : Parameter<DbType>
    {
        /// <summary>
        /// Serialized as 'Type', the key that the ShowWhen expressions below match on. Renaming it
        /// hides both object value editors.
        /// </summary>
        [DataMember(Order = 1, Name = "Type")]
        [JsonConfEditor(
            Label = "Database type",
            HelpText = "Parameter database type.",
            IsRequired = true)]
        public override DbType ParameterType { get; set; }

        /// <summary>
        /// Editable only when Mode is not Dynamic and Type is Object or Binary. Those types fall to
        /// the default branch, where GetStaticValue returns this value.
        /// </summary>
        [DataMember(Order = 10, Name = "ObjectValue")]
        [TextEditor(
            Label = "Value",
            HelpText = "Parameter value.",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ " +
                ".key == 'Mode' && .value != '" + nameof(ParameterMode.Dynamic) + "' " +
                "} && " +
                "._children{ " +
                ".key == 'Type' && (.value == '" + nameof(DbType.Object) + "' || .value == '" + nameof(DbType.Binary) + "') " +
                "} " +
                "}")]
        public override object ObjectValue { get; set; }

        /// <summary>
        /// Shown only when Mode is Dynamic, DefaultValueMode is Specify and Type is Object or
        /// Binary.
        /// </summary>
        [DataMember(Order = 21, Name = "DefaultObjectValue")]
        [TextEditor(
            Label = "Explicit default value",
            HelpText = "Default parameter value.",
            Hidden = true,
            ShowWhen = ".parent { " +
                "._children{ " +
                ".key == 'Mode' && .value == '" + nameof(ParameterMode.Dynamic) + "' " +
                "} && " +
                "._children{ " +
                ".key == 'DefaultValueMode' && .value == '" + nameof(ValueMode.Specify) + "' " +
                "} &&" +
                "._children{ " +
                ".key == 'Type' && (.value == '" + nameof(DbType.Object) + "' || .value == '" + nameof(DbType.Binary) + "') " +
                "} " +
                "}")]
        public override object DefaultObjectValue { get; set; }

        /// <summary>
        /// Throws InvalidOperationException naming the parameter when Mode is null. Otherwise, for
        /// example, an Int64 parameter goes to GetIntValue and a Guid to GetTextValue.
        /// </summary>
        public override object GetValue(ObjVerEx obj)
        {
            if (!this.Mode.HasValue)
            {
                throw new InvalidOperationException("Parameter mode not set for parameter '" + Name + "'.");
            }
            switch (this.ParameterType)
            {
                case DbType.AnsiString:
                // Guid is grouped with the text types, so its value is fetched as text.
                case DbType.Guid:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                case DbType.Xml:

                    // Get string value
                    return this.GetTextValue(obj);

                case DbType.Boolean:

                    // Get boolean value
                    return this.GetBooleanValue(obj);

                case DbType.Date:

                    // Get date value
                    return this.GetDateValue(obj);

                case DbType.Time:

                    // Get time value
                    return this.GetTimeValue(obj);

                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:

                    // Get date-time value
                    return this.GetDateTimeValue(obj);

                case DbType.Byte:
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                // Signed and unsigned integer types of every width share the integer getter.
                case DbType.SByte:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:

                    // Get int value
                    return this.GetIntValue(obj);

                // Currency and Decimal share the floating-point getter with Double and Single.
                case DbType.Currency:
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                case DbType.VarNumeric:

                    // Get float value
                    return this.GetFloatValue(obj);

                // Object, Binary and any DbType not listed above land here.
                default: // Other data types

                    // Get object value without type casting
                    return this.GetObjectValue(obj);
            }
        }
        /// <summary>
        /// Uses the same null-Mode check and DbType grouping as GetValue, but returns the stored
        /// property for the group. Mode is only checked for presence, so a Dynamic parameter also
        /// gets its stored value here. The cases must stay in step with GetValue.
        /// </summary>
        public object GetStaticValue()
        {
            if (!this.Mode.HasValue)
            {
                throw new InvalidOperationException("Parameter mode not set for parameter '" + Name + "'.");
            }
            switch (this.ParameterType)
            {
                case DbType.AnsiString:
                case DbType.Guid:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                case DbType.Xml:

                    // Get string value
                    return this.StringValue;

                case DbType.Boolean:

                    // Get boolean value
                    return this.BooleanValue;

                case DbType.Date:

                    // Get date value
                    return this.DateValue;

                case DbType.Time:

                    // Get time value
                    return this.TimeValue;

                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:

                    // Get date-time value
                    return this.DateTimeValue;

                case DbType.Byte:
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                case DbType.SByte:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:

                    // Get int value
                    return this.IntValue;

                case DbType.Currency:
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                case DbType.VarNumeric:

                    // Get float value
                    return this.FloatValue;

                // Returns ObjectValue, the property the editor offers for Object and Binary types.
                default: // Other data types

                    // Get object value without type casting
                    return this.ObjectValue;
            }

        }
        /// <summary>
        /// Exceptions from GetValue pass through; a boolean true comes back as 'True'.
        /// </summary>
        public override object FormatStringValue(ObjVerEx obj)
        {
            // Get textual value with type cast
            object val = this.GetValue(obj);

            // Return null if given input is null
            return val == null ? null : val.ToString();
        }

        /// <summary>
        /// FormatStringValue already yields a string or null, so this only narrows the static type
        /// to string.
        /// </summary>
        public override string ToString(ObjVerEx obj)
        {
            // Get textual value
            object valStr = this.FormatStringValue(obj);

            // Return null if given input is null
            return valStr == null ? null : valStr.ToString();
        }
    }
}
