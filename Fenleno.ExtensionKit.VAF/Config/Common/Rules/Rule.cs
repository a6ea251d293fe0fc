/*
 * Serializable base settings for a rule: a name that the editor shows as the item label, a
 * description, an on/off switch and a simple or advanced display mode.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Rules
{
    [DataContract, JsonConfEditor(NameMember = "Name")]
    public class Rule
    {
        /// <summary>
        /// Virtual so a derived rule can override it and change its editor attributes, such as
        /// whether it is required.
        /// </summary>
        [DataMember(Order = 0, Name = "Name"), TextEditor(IsRequired = false, HelpText = "Unique rule name.")]
        virtual public string Name { get; set; }
        [DataMember(Order = 1, Name = "Description"), MultilineTextEditor(IsRequired = false, HelpText = "Rule description.")]
        public string Description { get; set; }
        /// <summary>
        /// Initialised to true so a newly created or unstored rule is active, matching the editor
        /// default.
        /// </summary>
        [DataMember(Order = 2, Name = "Enabled"), JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether the rule is in use.")]
        public bool Enabled { get; set; } = true;
        [DataMember(Order = 3, Name = "ConfigurationMode"), JsonConfEditor(Label = "Configuration mode", IsRequired = false, DefaultValue = ConfigurationMode.Simple, HelpText = "Display simple or advanced configuration options for rule.")]
        public ConfigurationMode ConfigurationMode { get; set; }
    }
}
