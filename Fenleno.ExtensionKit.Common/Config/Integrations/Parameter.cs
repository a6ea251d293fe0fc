/*
 * Spreads a configured parameter's value over typed, nullable storage slots and controls which of
 * them the configuration editor shows. The sibling Type key picks a slot family: text, Boolean,
 * date, time, timestamp, integer or floating point. The sibling Mode picks between a fixed value
 * (any mode other than Dynamic) and an explicit default (Dynamic mode with DefaultValueMode
 * Specify). For any one Type, at most one value editor and one default editor are visible. That is
 * why Order 10 can be shared by every value slot and Order 21 by every default slot. Every slot
 * overrides a ParameterBase<T> member, so readers must use the slot matching Type.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;

namespace Fenleno.ExtensionKit.Common.Config.Integrations
{
    /// <summary>
    /// T is passed through to ParameterBase&lt;T&gt; and not used by any member here, and the class
    /// is abstract, so concrete parameter types derive from it.
    /// </summary>
    public abstract class Parameter<T> : ParameterBase<T>
    {
        /// <summary>
        /// Text slot for fixed values. The same list of text-like types (Text, String, AnsiString,
        /// the two fixed-length variants, Guid and Xml) is repeated in the ExpandPlaceholders and
        /// DefaultStringValue conditions, so adding a type means editing all three strings.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(StringValue))]
        [TextEditor(
            Label = "Value",
            HelpText = "Parameter value.",
            Hidden = true,
            ShowWhen =
                ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && (.value == 'Text' || .value == 'String' || .value == 'AnsiString' || .value == 'StringFixedLength' || .value == 'AnsiStringFixedLength' || .value == 'Guid' || .value == 'Xml') } }"
        )]
        public override string StringValue { get; set; }

        /// <summary>
        /// Unlike the value slots, its condition ignores Mode, so the switch appears for a
        /// text-like Type in both fixed and Dynamic modes.
        /// </summary>
        [DataMember(Order = 11, Name = nameof(ExpandPlaceholders))]
        [JsonConfEditor(
            Label = "Expand placeholders",
            HelpText = "Expand placeholders in text value.",
            Hidden = true,
            DefaultValue = false,
            ShowWhen =
                ".parent { ._children{ .key == 'Type' && (.value == 'Text' || .value == 'String' || .value == 'AnsiString' || .value == 'StringFixedLength' || .value == 'AnsiStringFixedLength' || .value == 'Guid' || .value == 'Xml') } }"
        )]
        public override bool ExpandPlaceholders { get; set; } = false;

        /// <summary>
        /// Initialized to an empty string, matching the editor default, so a freshly constructed
        /// instance reports empty rather than null.
        /// </summary>
        [DataMember(Order = 21, Name = nameof(DefaultStringValue))]
        [TextEditor(
            Label = "Explicit default value",
            HelpText = "Default parameter value.",
            DefaultValue = "",
            Hidden = true,
            ShowWhen =
                ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' } && ._children{ .key == 'Type' && ( .value == 'Text' || .value == 'String' || .value == 'AnsiString' || .value == 'StringFixedLength' || .value == 'AnsiStringFixedLength' || .value == 'Guid' || .value == 'Xml')  } }"
        )]
        public override string DefaultStringValue { get; set; } = "";

        /// <summary>
        /// Nullable so that an unset value can be told apart from false. It is shown only for Type
        /// Boolean outside Dynamic mode.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(BooleanValue))]
        [JsonConfEditor(
            Label = "Value",
            HelpText = "Parameter value.",
            Hidden = true,
            ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && .value == 'Boolean' } }"
        )]
        public override bool? BooleanValue { get; set; }

        /// <summary>
        /// Boolean explicit default, shown only in Dynamic mode with DefaultValueMode Specify. Null
        /// means no default was given.
        /// </summary>
        [DataMember(Order = 21, Name = nameof(DefaultBooleanValue))]
        [JsonConfEditor(
            Label = "Explicit default value",
            HelpText = "Default parameter value.",
            Hidden = true,
            ShowWhen =
                ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' } && ._children{ .key == 'Type' && .value == 'Boolean' } }"
        )]
        public override bool? DefaultBooleanValue { get; set; }

        /// <summary>
        /// Date slot using the date editor. It and DateTimeValue both use DateTime?, split by Type:
        /// Date lands here, while Timestamp, DateTime, DateTime2 and DateTimeOffset land in
        /// DateTimeValue.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(DateValue))]
        [JsonConfEditor(
            Label = "Value",
            HelpText = "Parameter value.",
            TypeEditor = "date",
            Hidden = true,
            ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && .value == 'Date' } }"
        )]
        public override DateTime? DateValue { get; set; }

        /// <summary>
        /// Date default for Dynamic mode. Null means no explicit date was given.
        /// </summary>
        [DataMember(Order = 21, Name = nameof(DefaultDateValue))]
        [JsonConfEditor(
            Label = "Explicit default value",
            HelpText = "Default parameter value.",
            TypeEditor = "date",
            Hidden = true,
            ShowWhen =
                ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' } && ._children{ .key == 'Type' && .value == 'Date' } }"
        )]
        public override DateTime? DefaultDateValue { get; set; }

        /// <summary>
        /// A time of day kept as TimeSpan? and edited with the time editor, only for Type Time.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(TimeValue))]
        [JsonConfEditor(
            Label = "Value",
            HelpText = "Parameter value.",
            TypeEditor = "time",
            Hidden = true,
            ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && .value == 'Time' } }"
        )]
        public override TimeSpan? TimeValue { get; set; }

        /// <summary>
        /// Time default, with the same Dynamic and Specify conditions as the other defaults.
        /// </summary>
        [DataMember(Order = 21, Name = nameof(DefaultTimeValue))]
        [JsonConfEditor(
            Label = "Explicit default value",
            HelpText = "Default parameter value.",
            TypeEditor = "time",
            Hidden = true,
            ShowWhen =
                ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' } && ._children{ .key == 'Type' && .value == 'Time' } }"
        )]
        public override TimeSpan? DefaultTimeValue { get; set; }

        /// <summary>
        /// Even Type DateTimeOffset is stored in a plain DateTime?, so the slot itself keeps no
        /// offset.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(DateTimeValue))]
        [JsonConfEditor(
            Label = "Value",
            HelpText = "Parameter value.",
            TypeEditor = "timestamp",
            Hidden = true,
            ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && (.value == 'Timestamp'|| .value == 'DateTime' || .value == 'DateTime2' || .value == 'DateTimeOffset' ) } }"
        )]
        public override DateTime? DateTimeValue { get; set; }

        /// <summary>
        /// Timestamp default, with the same four Type names and the same DateTime? storage as
        /// DateTimeValue.
        /// </summary>
        [DataMember(Order = 21, Name = nameof(DefaultDateTimeValue))]
        [JsonConfEditor(
            Label = "Explicit default value",
            HelpText = "Default parameter value.",
            TypeEditor = "timestamp",
            Hidden = true,
            ShowWhen =
                ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' } && ._children{ .key == 'Type' && (.value == 'Timestamp'|| .value == 'DateTime' || .value == 'DateTime2' || .value == 'DateTimeOffset' ) } }"
        )]
        public override DateTime? DefaultDateTimeValue { get; set; }

        /// <summary>
        /// All nine integer types share this long? slot, so the storage does not narrow to the
        /// named type. For example, a Byte parameter can still hold 300 here.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(IntValue))]
        [JsonConfIntegerEditor(
            Label = "Value",
            HelpText = "Parameter value.",
            Hidden = true,
            ShowWhen =
                ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && ( .value == 'Integer' || .value == 'Byte' || .value == 'SByte' || .value == 'Int16' || .value == 'UInt16' || .value == 'Int32' || .value == 'UInt32' || .value == 'Int64' || .value == 'UInt64') } }"
        )]
        public override long? IntValue { get; set; }

        /// <summary>
        /// Integer default, stored in the same long? slot type across all nine integer Type names.
        /// </summary>
        [DataMember(Order = 21, Name = nameof(DefaultIntValue))]
        [JsonConfIntegerEditor(
            Label = "Explicit default value",
            HelpText = "Default parameter value.",
            Hidden = true,
            ShowWhen =
                ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' } && ._children{ .key == 'Type' && ( .value == 'Integer' || .value == 'Byte' || .value == 'SByte' || .value == 'Int16' || .value == 'UInt16' || .value == 'Int32' || .value == 'UInt32' || .value == 'Int64' || .value == 'UInt64') } }"
        )]
        public override long? DefaultIntValue { get; set; }

        /// <summary>
        /// Decimal, Currency, Single, Double and VarNumeric all share this float? slot, which keeps
        /// roughly seven significant digits. For example, 123456789 given for a Double is stored as
        /// 123456792.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(FloatValue))]
        [JsonConfFloatEditor(
            Label = "Value",
            HelpText = "Parameter value.",
            Hidden = true,
            ShowWhen =
                ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && (.value == 'Decimal' || .value == 'Currency' || .value == 'Single' || .value == 'Double' || .value == 'VarNumeric' ) } }"
        )]
        public override float? FloatValue { get; set; }

        /// <summary>
        /// Same float? storage and rounding as FloatValue, used for the Dynamic-mode default.
        /// </summary>
        [DataMember(Order = 21, Name = nameof(DefaultFloatValue))]
        [JsonConfFloatEditor(
            Label = "Explicit default value",
            HelpText = "Default parameter value.",
            Hidden = true,
            ShowWhen =
                ".parent { ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DefaultValueMode' && .value == 'Specify' } && ._children{ .key == 'Type' && (.value == 'Decimal' || .value == 'Currency' || .value == 'Single' || .value == 'Double' || .value == 'VarNumeric' ) } }"
        )]
        public override float? DefaultFloatValue { get; set; }

        /// <summary>
        /// Left out of serialization and given no editor, so it exists only at run time and is not
        /// restored when the configuration is loaded.
        /// </summary>
        [IgnoreDataMember]
        public override object ObjectValue { get; set; }

        /// <summary>
        /// Runtime-only counterpart for the default value, also left out of serialization.
        /// </summary>
        [IgnoreDataMember]
        public override object DefaultObjectValue { get; set; }
    }
}
