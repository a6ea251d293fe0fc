/*
 * Defines one named SQL parameter whose DbType decides how its value is produced. GetValue
 * resolves the value against an object through type-specific getters such as GetTextValue, while
 * GetStaticValue returns the matching stored value without any object. Both methods sort DbType
 * members into the same groups: text, boolean, date, time, date-time, integer, floating point, and
 * everything else. The two switches must therefore be changed together. FormatStringValue and
 * ToString both build on GetValue.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Helpers;
using MFCommon = MFiles.VAF.Common;
using DbType = System.Data.DbType;
using MfIdentifier = MFiles.VAF.Configuration.MFIdentifier;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class SqlQueryParameter : Fenleno.ExtensionKit.Common.Config.Integrations.Parameter<DbType>
    {
        [DataMember(Order = 1, Name = "Type")]
        [JsonConfEditor(Label = "Database type", HelpText ="Parameter database type.", IsRequired = true)]
        public override DbType ParameterType { get; set; }

        /// <summary>
        /// Shown only for DbType.Date. DateTime, DateTime2 and DateTimeOffset parameters do not
        /// show this field in the editor.
        /// </summary>
        [DataMember(Order = 2, Name = "Format")]
        [JsonConfEditor(
            Label = "Format", 
            HelpText = "See more about C# date format specifiers at the following links: \r\n- Standard date and time format strings: https://learn.microsoft.com/en-us/dotnet/standard/base-types/standard-date-and-time-format-strings \r\n- Custom date and time format strings: https://learn.microsoft.com/en-us/dotnet/standard/base-types/custom-date-and-time-format-strings",
            IsRequired = false,
            ShowWhen = ".parent{ ._children{ .key == 'Type' && ( .value == 'Date') } }")]
        public string Format { get; set; }

        /// <summary>
        /// Shown only for non-dynamic modes when the type is Object or Binary, which are the types
        /// that reach the default branches below.
        /// </summary>
        [DataMember(Order = 10, Name = "ObjectValue")]
        [TextEditor(    Label = "Value", 
                        HelpText = "Parameter value.", 
                        Hidden = true, 
                        ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && (.value == 'Object' || .value == 'Binary') } }")]
        public override object ObjectValue { get; set; }

        /// <summary>
        /// The dynamic-mode counterpart of ObjectValue, shown only when DefaultValueMode is Specify
        /// and the type is again Object or Binary.
        /// </summary>
        [DataMember(Order = 21, Name = "DefaultObjectValue")]
        [TextEditor(Label = "Explicit default value",
            HelpText = "Default parameter value.",
            Hidden = true,
            ShowWhen = ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' } &&._children{ .key == 'Type' && (.value == 'Object' || .value == 'Binary') } }")]
        public override object DefaultObjectValue { get; set; }

        public override object GetValue(MFCommon.ObjVerEx obj)
        {
            // Mode is nullable, and a parameter without a mode throws here, naming the parameter,
            // before any type-based lookup takes place.
            if (!Mode.HasValue)
            {
                throw new InvalidOperationException($"Parameter mode not set for parameter '{Name}'.");
            }

            switch (ParameterType)
            {
                // Guid goes through the same text getter as the string and Xml types.
                case DbType.AnsiString:
                case DbType.Guid:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                case DbType.Xml:
                    return GetTextValue(obj);

                case DbType.Boolean:
                    return GetBooleanValue(obj);

                // Date and Time each have their own getter, separate from the three date-time
                // types below.
                case DbType.Date:
                    return GetDateValue(obj);

                case DbType.Time:
                    return GetTimeValue(obj);

                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    return GetDateTimeValue(obj);

                // Signed and unsigned integers of every width share one getter, so Byte and UInt64
                // are resolved the same way.
                case DbType.Byte:
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                case DbType.SByte:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
                    return GetIntValue(obj);

                // Currency and the decimal and floating types all share the floating-point getter.
                case DbType.Currency:
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                case DbType.VarNumeric:
                    return GetFloatValue(obj);

                // Object, Binary and any other DbType not listed above fall back to the generic
                // object getter.
                default:
                    return GetObjectValue(obj);
            }
        }

        /// <summary>
        /// Takes no object, so it returns the stored field for the type's group as it stands, for
        /// example IntValue for an Int32 parameter. It still requires Mode to be set, although the
        /// mode does not otherwise affect the result.
        /// </summary>
        public object GetStaticValue()
        {
            if (!Mode.HasValue)
            {
                throw new InvalidOperationException($"Parameter mode not set for parameter '{Name}'.");
            }

            // The groups must match those in GetValue one for one; otherwise static and resolved
            // values for the same type would come from different fields.
            switch (ParameterType)
            {
                case DbType.AnsiString:
                case DbType.Guid:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                case DbType.Xml:
                    return StringValue;

                case DbType.Boolean:
                    return BooleanValue;

                case DbType.Date:
                    return DateValue;

                case DbType.Time:
                    return TimeValue;

                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    return DateTimeValue;

                case DbType.Byte:
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                case DbType.SByte:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
                    return IntValue;

                case DbType.Currency:
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                case DbType.VarNumeric:
                    return FloatValue;

                default:
                    return ObjectValue;
            }
        }

        /// <summary>
        /// Returns null when the resolved value is null and otherwise its ToString result, so an
        /// int value of 5 gives "5".
        /// </summary>
        public override object FormatStringValue(MFCommon.ObjVerEx obj)
        {
            return GetValue(obj)?.ToString();
        }

        /// <summary>
        /// Converts the result of FormatStringValue to text again, which returns the same text for
        /// the string it produces.
        /// </summary>
        public override string ToString(MFCommon.ObjVerEx obj)
        {
            return FormatStringValue(obj)?.ToString();
        }
    }
}
