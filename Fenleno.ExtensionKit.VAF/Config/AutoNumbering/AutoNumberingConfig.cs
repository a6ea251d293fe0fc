/*
 * Defines the settings for an auto-numbering module. Configuration holds the rule groups edited
 * through the M-Files configuration editor, and AutoNumberingConfig holds one settings object per
 * numbering type. The NumberingType value inherited from NumberingConfigBase decides which of the
 * four settings objects the editor shows and which one Config returns, so callers read Config
 * rather than the four typed properties.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common.Numbering;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.AutoNumbering
{
    /// <summary>
    /// Overrides RuleGroups only to attach editor and serialization attributes; the property's type
    /// comes from the generic base, which pairs auto-numbering property rules with advanced module
    /// settings.
    /// </summary>
    [DataContract]
    public class Configuration : PropertyBasedModuleConfig<AutoNumberingPropertyRule, Common.AdvancedModuleSettings>
    {
        [MFiles.VAF.Configuration.JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        [DataMember(Order = 11, Name = "RuleGroups")]
        public override System.Collections.Generic.IEnumerable<Common.Modules.PropertyGroup<AutoNumberingPropertyRule>> RuleGroups { get; set; }
    }

    [DataContract]
    public class AutoNumberingConfig : NumberingConfigBase
    {
        /// <summary>
        /// Field initializers give every numbering type a settings object from construction, so
        /// Config returns null for the four listed types only if a setter assigned null.
        /// </summary>
        private NumberingTypes.SimpleNumberingConfig simpleConfig = new NumberingTypes.SimpleNumberingConfig();
        private NumberingTypes.TwoPartNumberingConfig twoPartConfig = new NumberingTypes.TwoPartNumberingConfig();
        private NumberingTypes.SemanticNumberingConfig semanticConfig = new NumberingTypes.SemanticNumberingConfig();
        private NumberingTypes.CustomNumberingConfig customConfig = new NumberingTypes.CustomNumberingConfig();

        /// <summary>
        /// All four properties share Order 10 and differ only in their serialized name; each is
        /// hidden in the editor unless the sibling NumberingType key holds the matching value, e.g.
        /// TwoPartValue shows only when NumberingType is 'TwoPart'.
        /// </summary>
        [DataMember(Order = 10, Name = "SimpleValue")]
        [MFiles.VAF.Configuration.JsonConfEditor(IsRequired = false, Label = "Property value", HelpText = "Property value.", Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Simple' }")]
        public virtual NumberingTypes.SimpleNumberingConfig SimpleConfig { get => simpleConfig; set => simpleConfig = value; }

        [DataMember(Order = 10, Name = "TwoPartValue")]
        [MFiles.VAF.Configuration.JsonConfEditor(IsRequired = false, Label = "Property value", HelpText = "Property value.", Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'TwoPart' }")]
        public virtual NumberingTypes.TwoPartNumberingConfig TwoPartConfig { get => twoPartConfig; set => twoPartConfig = value; }

        [DataMember(Order = 10, Name = "SemanticValue")]
        [MFiles.VAF.Configuration.JsonConfEditor(IsRequired = false, Label = "Property value", HelpText = "Property value.", Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Semantic' }")]
        public virtual NumberingTypes.SemanticNumberingConfig SemanticConfig { get => semanticConfig; set => semanticConfig = value; }

        [DataMember(Order = 10, Name = "CustomValue")]
        [MFiles.VAF.Configuration.JsonConfEditor(IsRequired = false, Label = "Property value", HelpText = "Property value.", Hidden = true, ShowWhen = ".parent._children{.key == 'NumberingType' && .value == 'Custom' }")]
        public virtual NumberingTypes.CustomNumberingConfig CustomConfig { get => customConfig; set => customConfig = value; }

        /// <summary>
        /// Excluded from serialization because it stores nothing itself; it only points at one of
        /// the four stored objects, chosen each time it is read.
        /// </summary>
        [IgnoreDataMember]
        public NumberingTypes.AutoNumberingConfig Config
        {
            get
            {
                // Example: with NumberingType set to Semantic the getter returns SemanticConfig;
                // changing NumberingType later changes the result without copying any settings
                // between the objects.
                switch (NumberingType)
                {
                    case global::Fenleno.ExtensionKit.VAF.Common.Numbering.NumberingType.Simple: return SimpleConfig;
                    case global::Fenleno.ExtensionKit.VAF.Common.Numbering.NumberingType.TwoPart: return TwoPartConfig;
                    case global::Fenleno.ExtensionKit.VAF.Common.Numbering.NumberingType.Semantic: return SemanticConfig;
                    case global::Fenleno.ExtensionKit.VAF.Common.Numbering.NumberingType.Custom: return CustomConfig;
                    default: break;
                }

                // Any NumberingType value without a case above yields null, so callers must check
                // the result before using it.
                return null;
            }
        }
    }
}
