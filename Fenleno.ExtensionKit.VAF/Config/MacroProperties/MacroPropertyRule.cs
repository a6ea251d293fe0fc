/*
 * Defines a macro-property rule: the automatic property rule base plus a placeholder expression
 * for the value and an optional set of macro-specific advanced settings.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.MacroProperties
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class MacroPropertyRule : AutomaticPropertyRule
    {
        /// <summary>
        /// Overrides the base flag only to rebind its serialization and editor attributes. It keeps
        /// its own backing field rather than calling base.
        /// </summary>
        [DataMember(Order = 7, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(IsRequired = false, Label = "Update metadata in file",
            HelpText = "Update metadata in file.", Hidden = true, DefaultValue = false, ShowWhen = ".parent{ ._children{ (.key == 'ConfigurationMode' && .value == 'Advanced') }}")]
        public override bool UpdateMetadataInFiles { get => updateMetadataInFiles; set => updateMetadataInFiles = value; }
        private bool updateMetadataInFiles;

        /// <summary>
        /// Stored under the key Value. The placeholderText editor is used for the expression, and
        /// this is the only member of the class marked IsRequired.
        /// </summary>
        [DataMember(Order = 10, Name = "Value")]
        [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = true, Label = "Property value", HelpText = "Calculated property value expression.")]
        public string Value { get => valueExpression; set => valueExpression = value; }
        private string valueExpression;

        /// <summary>
        /// Typed as this namespace's AdvancedModuleSettings, which adds ExpressionType; it stays
        /// null until configured.
        /// </summary>
        [DataMember(Order = 11, Name = "AdvancedSettings")]
        [JsonConfEditor(Label = "Advanced settings", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public AdvancedModuleSettings AdvancedModuleSettings { get => advancedSettings; set => advancedSettings = value; }
        private AdvancedModuleSettings advancedSettings;
    }
}
