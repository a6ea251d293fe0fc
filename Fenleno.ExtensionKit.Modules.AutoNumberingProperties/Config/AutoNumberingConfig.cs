/*
 * Holds the numbering settings for one rule. There is one settings object for each numbering kind:
 * simple, two-part, semantic and custom. Each is serialized under its own name. The configuration
 * editor keeps each one hidden until the sibling NumberingType value names its kind. The Config
 * property then picks the active settings object from the NumberingType setting inherited from the
 * base class.
 */
namespace Fenleno.ExtensionKit.Modules.AutoNumberingProperties.Config
{
    using System.Runtime.Serialization;
    using MFiles.VAF.Configuration;
    using Fenleno.ExtensionKit.Common.Config.AutoNumbering.NumberingTypes;
    using Fenleno.ExtensionKit.Common.Config.Common.Numbering;
    using NumberingTypeValue = Fenleno.ExtensionKit.Common.Numbering.NumberingType;

    [DataContract]
    public class AutoNumberingConfig : NumberingConfigBase
    {
        /// <summary>
        /// Each of the four value properties starts as an empty settings object. A kind that is not
        /// selected still serializes its defaults, and switching the type in the editor shows a
        /// ready object.
        /// </summary>
        [DataMember(Order = 10, Name = "SimpleValue")]
        [JsonConfEditor(IsRequired = false, Label = "Property value", HelpText = "Property value.",
            Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Simple' }")]
        public virtual SimpleNumberingConfig SimpleConfig { get; set; } = new SimpleNumberingConfig();

        [DataMember(Order = 10, Name = "TwoPartValue")]
        [JsonConfEditor(IsRequired = false, Label = "Property value", HelpText = "Property value.",
            Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'TwoPart' }")]
        public virtual TwoPartNumberingConfig TwoPartConfig { get; set; } = new TwoPartNumberingConfig();

        [DataMember(Order = 10, Name = "SemanticValue")]
        [JsonConfEditor(IsRequired = false, Label = "Property value", HelpText = "Property value.",
            Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Semantic' }")]
        public virtual SemanticNumberingConfig SemanticConfig { get; set; } = new SemanticNumberingConfig();

        [DataMember(Order = 10, Name = "CustomValue")]
        [JsonConfEditor(IsRequired = false, Label = "Property value", HelpText = "Property value.",
            Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Custom' }")]
        public virtual CustomNumberingConfig CustomConfig { get; set; } = new CustomNumberingConfig();

        /// <summary>
        /// Config is derived, so it is kept out of serialization. For example, when NumberingType
        /// is Semantic it returns SemanticConfig as the common AutoNumberingTypeConfig. Any type
        /// not listed in the switch gives null, so callers must handle a null result.
        /// </summary>
        [IgnoreDataMember]
        public AutoNumberingTypeConfig Config => NumberingType switch
        {
            NumberingTypeValue.Simple => SimpleConfig,
            NumberingTypeValue.TwoPart => TwoPartConfig,
            NumberingTypeValue.Semantic => SemanticConfig,
            NumberingTypeValue.Custom => CustomConfig,
            _ => null
        };
    }
}
