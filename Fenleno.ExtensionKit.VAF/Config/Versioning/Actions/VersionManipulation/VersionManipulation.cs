/*
 * Configures actions that change a version number by a fixed step. StepChangeVersionActionConfig
 * keeps a default value for each numbering type, the integer bounds and format for custom
 * numbering, and the integer format used by the two-part and semantic types. It turns the selected
 * VersionType into a default INumbering through DefaultValue and into step strings through
 * VersionChangeStep. The increment and decrement subclasses supply the part to change, the step
 * size and the custom part regex, each under its own JSON names. Every ShowWhen or HideWhen
 * expression ties a field's visibility in the editor to the sibling VersionType value.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Versioning.Actions.VersionManipulation
{
    using MFiles.VAF.Configuration;
    using System.Runtime.Serialization;
    using Fenleno.ExtensionKit.VAF.Common.Numbering;

    [DataContract]
    public abstract class StepChangeVersionActionConfig : NumberVersioningActionConfig
    {
        /// <summary>
        /// Field initializers match the editor DefaultValue attributes, so instances built in code
        /// start with the same defaults the editor shows. min relies on the implicit 0, which
        /// matches its editor default.
        /// </summary>
        private int defaultSimpleValue = 1;
        private string defaultTwoPartValue = "1.0";
        private string defaultSemanticValue = "1.0.0";
        private string defaultCustomValue;
        private string stepChangePartRegex;
        private int min;
        private int max = int.MaxValue;
        private string numberFormat;

        /// <summary>
        /// Abstract so that each subclass can attach its own data member name, label and help text
        /// to the version part and the step.
        /// </summary>
        public abstract SemanticNumberPart SemanticVersionPart { get; set; }

        public abstract TwoPartNumberPart TwoPartVersionPart { get; set; }

        public abstract int StepChange { get; set; }

        /// <summary>
        /// The four default values share Order 10; ShowWhen shows only the one that matches
        /// VersionType, but all four are serialized.
        /// </summary>
        [DataMember(Order = 10, Name = "SimpleValue")]
        [JsonConfIntegerEditor(IsRequired = false,
            DefaultValue = 1,
            Label = "Default value",
            HelpText = "Default version value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Simple' }")]
        public int DefaultSimpleValue
        {
            get
            {
                return this.defaultSimpleValue;
            }

            set
            {
                this.defaultSimpleValue = value;
            }
        }

        /// <summary>
        /// The editor mask accepts only digits, a dot and digits, such as "2.5". DefaultValue still
        /// parses the text and yields null if parsing fails.
        /// </summary>
        [DataMember(Order = 10, Name = "TwoPartValue")]
        [TextEditor(RegExMask = @"^\d+\.\d+$",
            IsRequired = false,
            DefaultValue = "1.0",
            Label = "Default value",
            HelpText = "Default two part version value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'TwoPart' }")]
        public string DefaultTwoPartValue
        {
            get
            {
                return this.defaultTwoPartValue;
            }

            set
            {
                this.defaultTwoPartValue = value;
            }
        }

        /// <summary>
        /// The mask requires three dot-separated digit groups, such as "1.4.2"; other text is
        /// stopped in the editor, and if it still fails to parse, DefaultValue returns null.
        /// </summary>
        [DataMember(Order = 10, Name = "SemanticValue")]
        [TextEditor(RegExMask = @"^\d+\.\d+\.\d+$",
            IsRequired = false,
            DefaultValue = "1.0.0",
            Label = "Default value",
            HelpText = "Default semantic version value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Semantic' }")]
        public string DefaultSemanticValue
        {
            get
            {
                return this.defaultSemanticValue;
            }

            set
            {
                this.defaultSemanticValue = value;
            }
        }

        /// <summary>
        /// Has no initializer or editor default, so it is null unless configured.
        /// </summary>
        [DataMember(Order = 10, Name = "CustomValue")]
        [TextEditor(Label = "Default value",
            HelpText = "Default Custom version value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }")]
        public string DefaultCustomValue
        {
            get
            {
                return this.defaultCustomValue;
            }

            set
            {
                this.defaultCustomValue = value;
            }
        }

        /// <summary>
        /// Virtual so that the subclasses can replace it with their own regex field, JSON name and
        /// label.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(StepChangePartRegex))]
        [TextEditor(Label = "Step change part regex",
            HelpText = "Step change part regex.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }")]
        public virtual string StepChangePartRegex
        {
            get
            {
                return this.stepChangePartRegex;
            }

            set
            {
                this.stepChangePartRegex = value;
            }
        }

        /// <summary>
        /// Builds the starting number for the selected VersionType. Simple always produces a value.
        /// TwoPart and Semantic return null when the text does not parse with Format; for example,
        /// "1.0" parses as two-part, while "1.x" gives null. Custom passes its text, Format and the
        /// Min and Max bounds to CustomNumbering, and any other type yields null. It is computed on
        /// each read and not serialized.
        /// </summary>
        [IgnoreDataMember]
        public INumbering DefaultValue
        {
            get
            {
                switch (this.VersionType)
                {
                    case NumberingType.Simple:
                        return new SimpleNumbering(DefaultSimpleValue);
                    case NumberingType.TwoPart:
                        return TwoPartNumbering.TryParse(DefaultTwoPartValue, this.Format, out TwoPartNumbering twopart)
                            ? (INumbering)twopart
                            : null;
                    case NumberingType.Semantic:
                        return SemanticNumbering.TryParse(DefaultSemanticValue, this.Format, out SemanticNumbering numbering)
                            ? (INumbering)numbering
                            : null;
                    case NumberingType.Custom:
                        // No parse check is made here, so how the custom text is handled is left
                        // to CustomNumbering.
                        return new CustomNumbering(DefaultCustomValue, this.Format, this.IntegerMin, this.IntegerMax);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Exposes Min and Max to the base class as the integer bounds, and DefaultValue passes the
        /// same values to CustomNumbering.
        /// </summary>
        public override int IntegerMin => this.Min;

        public override int IntegerMax => this.Max;

        /// <summary>
        /// Stored as "IntegerMin", so the JSON key differs from the C# property name.
        /// </summary>
        [DataMember(Order = 11, Name = "IntegerMin")]
        [JsonConfIntegerEditor(Label = "Min integer value",
            HelpText = "Minimum value of integer part of version. Decrementing maximum value will overflow to maximum value.",
            DefaultValue = 0,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }")]
        public int Min
        {
            get
            {
                return this.min;
            }

            set
            {
                this.min = value;
            }
        }

        /// <summary>
        /// Stored as "IntegerMax". It defaults to int.MaxValue, so custom integer parts have no
        /// practical upper bound unless one is configured.
        /// </summary>
        [DataMember(Order = 12, Name = "IntegerMax")]
        [JsonConfIntegerEditor(Label = "Max integer value",
            HelpText = "Maximum value of integer part of version. Incrementing maximum value will overflow to minimum value.",
            DefaultValue = int.MaxValue,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }")]
        public int Max
        {
            get
            {
                return this.max;
            }

            set
            {
                this.max = value;
            }
        }

        /// <summary>
        /// Returns NumberFormat. That is null until configured, because the field has no
        /// initializer even though the editor default is an empty string.
        /// </summary>
        [IgnoreDataMember]
        public override string Format => this.NumberFormat;

        /// <summary>
        /// Order 999 places it after the other members. It is hidden when VersionType is Simple,
        /// and the Simple case in DefaultValue does not use Format.
        /// </summary>
        [DataMember(Order = 999, Name = nameof(NumberFormat))]
        [JsonConfEditor(Label = "Integer format",
            HelpText = "Optional format specifier for integer parts of version. Two common format specifiers are # and 0." +
            "# is a digit placeholder that will remove all leading zeroes from number, and 0 is digit placeholder that will ensure all leading zeroes are present." +
            " \nTake note that # will remove all leading zeroes from integer value, even if the value of integer is 0. It is recommended to combine it with 0 placeholder." +
            "For example, number 123 formatted with ##### format specifier will be displayed as 123, while formatted with 00000 specifier it will be displayed as 00123. " +
            "\nNumber 0, formatted with # format specifier will amount to an empty string, but with #0 specifier, it will be displayed as 0.",
            IsRequired = false,
            DefaultValue = "",
            Hidden = false,
            HideWhen = ".parent._children{.key == 'VersionType' && .value == 'Simple' }")]
        public string NumberFormat
        {
            get
            {
                return this.numberFormat;
            }

            set
            {
                this.numberFormat = value;
            }
        }

        /// <summary>
        /// Plain integer text; for example, StepChange 3 gives "3".
        /// </summary>
        [IgnoreDataMember]
        public string SimpleStepChange => this.StepChange.ToString();

        /// <summary>
        /// Places the step in the chosen part and zero in the other; for example, Minor with
        /// StepChange 2 gives "0.2". Any enum value other than Major or Minor throws.
        /// </summary>
        [IgnoreDataMember]
        public string TwoPartStepChange
        {
            get
            {
                switch (this.TwoPartVersionPart)
                {
                    case TwoPartNumberPart.Major:
                        return $"{this.StepChange}.0";
                    case TwoPartNumberPart.Minor:
                        return $"0.{this.StepChange}";
                    default:
                        throw new System.ArgumentOutOfRangeException(nameof(this.TwoPartVersionPart), "Invalid version part set in configuration.");
                }
            }
        }

        /// <summary>
        /// Places the step in one of three parts; for example, Patch with StepChange 5 gives
        /// "0.0.5", and Major with 1 gives "1.0.0". Other enum values throw.
        /// </summary>
        [IgnoreDataMember]
        public string SemanticStepChange
        {
            get
            {
                switch (this.SemanticVersionPart)
                {
                    case SemanticNumberPart.Major:
                        return $"{this.StepChange}.0.0";
                    case SemanticNumberPart.Minor:
                        return $"0.{this.StepChange}.0";
                    case SemanticNumberPart.Patch:
                        return $"0.0.{this.StepChange}";
                    default:
                        throw new System.ArgumentOutOfRangeException(nameof(this.SemanticVersionPart), "Invalid version part set in configuration.");
                }
            }
        }

        /// <summary>
        /// Returns one element for Simple, TwoPart and Semantic. For Custom it returns two
        /// elements: the step as text and the part regex, which may be null. Any other type gives
        /// null. Reading it for TwoPart or Semantic runs the getters above, so an invalid version
        /// part makes it throw.
        /// </summary>
        [IgnoreDataMember]
        public string[] VersionChangeStep
        {
            get
            {
                switch (this.VersionType)
                {
                    case NumberingType.Simple:
                        return new[] { this.SimpleStepChange };
                    case NumberingType.TwoPart:
                        return new[] { this.TwoPartStepChange };
                    case NumberingType.Semantic:
                        return new[] { this.SemanticStepChange };
                    case NumberingType.Custom:
                        return new[] { this.StepChange.ToString(), this.StepChangePartRegex };
                    default:
                        return null;
                }
            }
        }
    }

    /// <summary>
    /// Binds the abstract members to the serialized names TwoPartVersionPart, SemanticVersionPart,
    /// IncrementPartRegex and Increment, with the labels used for incrementing.
    /// </summary>
    [DataContract]
    public class IncrementVersionActionConfig : StepChangeVersionActionConfig
    {
        /// <summary>
        /// Defaults match the editor: the major part and a step of 1.
        /// </summary>
        private SemanticNumberPart semanticVersionPart = SemanticNumberPart.Major;
        private TwoPartNumberPart twoPartVersionPart = TwoPartNumberPart.Major;
        private string incrementPartRegex;
        private int increment = 1;

        [DataMember(Order = 100, Name = nameof(TwoPartVersionPart))]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = TwoPartNumberPart.Major,
            Label = "Increment version part",
            HelpText = "TwoPart version part to increment when calculating next value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'TwoPart' }")]
        public override TwoPartNumberPart TwoPartVersionPart
        {
            get
            {
                return this.twoPartVersionPart;
            }

            set
            {
                this.twoPartVersionPart = value;
            }
        }

        [DataMember(Order = 100, Name = nameof(SemanticVersionPart))]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = SemanticNumberPart.Major,
            Label = "Increment version part",
            HelpText = "Semantic version part to increment when calculating next value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Semantic' }")]
        public override SemanticNumberPart SemanticVersionPart
        {
            get
            {
                return this.semanticVersionPart;
            }

            set
            {
                this.semanticVersionPart = value;
            }
        }

        [DataMember(Order = 101, Name = "IncrementPartRegex")]
        [JsonConfEditor(IsRequired = false,
            HelpText = "Increment part regex.",
            Label = "Increment part regex",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }")]
        public override string StepChangePartRegex
        {
            get
            {
                return this.incrementPartRegex;
            }

            set
            {
                this.incrementPartRegex = value;
            }
        }

        /// <summary>
        /// Has no Hidden or ShowWhen setting, so the step is shown for every version type; it feeds
        /// every branch of VersionChangeStep.
        /// </summary>
        [DataMember(Order = 101, Name = "Increment")]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = 1,
            HelpText = "Value of increment.",
            Label = "Increment value")]
        public override int StepChange
        {
            get
            {
                return this.increment;
            }

            set
            {
                this.increment = value;
            }
        }
    }

    /// <summary>
    /// Has the same shape and defaults as the increment config, but its step and regex are stored
    /// under Decrement-prefixed keys, so the two configurations keep separate JSON names.
    /// </summary>
    [DataContract]
    public class DecrementVersionActionConfig : StepChangeVersionActionConfig
    {
        private SemanticNumberPart semanticVersionPart = SemanticNumberPart.Major;
        private TwoPartNumberPart twoPartVersionPart = TwoPartNumberPart.Major;
        private string decrementPartRegex;
        private int decrement = 1;

        [DataMember(Order = 100, Name = nameof(TwoPartVersionPart))]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = TwoPartNumberPart.Major,
            Label = "Decrement version part",
            HelpText = "TwoPart version part to decrement when calculating next value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'TwoPart' }")]
        public override TwoPartNumberPart TwoPartVersionPart
        {
            get
            {
                return this.twoPartVersionPart;
            }

            set
            {
                this.twoPartVersionPart = value;
            }
        }

        [DataMember(Order = 100, Name = nameof(SemanticVersionPart))]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = SemanticNumberPart.Major,
            Label = "Decrement version part",
            HelpText = "Semantic version part to decrement when calculating next value.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Semantic' }")]
        public override SemanticNumberPart SemanticVersionPart
        {
            get
            {
                return this.semanticVersionPart;
            }

            set
            {
                this.semanticVersionPart = value;
            }
        }

        /// <summary>
        /// Stored as "DecrementPartRegex" and shown only for Custom, where VersionChangeStep
        /// returns it as the second element.
        /// </summary>
        [DataMember(Order = 101, Name = "DecrementPartRegex")]
        [JsonConfEditor(IsRequired = false,
            HelpText = "Decrement part regex.",
            Label = "Decrement part regex",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersionType' && .value == 'Custom' }")]
        public override string StepChangePartRegex
        {
            get
            {
                return this.decrementPartRegex;
            }

            set
            {
                this.decrementPartRegex = value;
            }
        }

        /// <summary>
        /// Stored as "Decrement" with a default of 1. The value is not checked for sign or range
        /// here.
        /// </summary>
        [DataMember(Order = 101, Name = "Decrement")]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = 1,
            HelpText = "Value of decrement.",
            Label = "Decrement value")]
        public override int StepChange
        {
            get
            {
                return this.decrement;
            }

            set
            {
                this.decrement = value;
            }
        }
    }
}
