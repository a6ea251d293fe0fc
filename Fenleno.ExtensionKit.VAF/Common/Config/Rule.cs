/*
 * Holds the settings that every rule shares: a required name, an on/off switch that starts
 * enabled, and a choice between simple and advanced configuration.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public class Rule
    {
        [DataMember(Order = 0, Name = "Name")]
        [TextEditor(HelpText = "Custom rule name.", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// The field initializer makes a newly created rule enabled until configuration says
        /// otherwise.
        /// </summary>
        bool _enabled = true;

        [DataMember(Order = 1, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether the rule is in use.")]
        public bool Enabled { get => _enabled; set => _enabled = value; }


        /// <summary>
        /// ObjectRule's editor expressions match this serialized name to decide when its advanced
        /// search settings are shown.
        /// </summary>
        [DataMember(Order = 2, Name = "ConfigurationMode")]

        /// <summary>
        /// Option to select configuration mode (simple or advanced)
        /// </summary>
        [JsonConfEditor(Label = "Configuration mode", IsRequired = false, DefaultValue = ConfigurationMode.Simple, HelpText = "Display simple or advanced configuration options for rule.")]
        public ConfigurationMode ConfigurationMode { get; set; }

    }
}
