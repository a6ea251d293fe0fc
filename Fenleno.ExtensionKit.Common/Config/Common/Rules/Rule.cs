/*
 * Abstract base for configured rules: each rule carries a name, an optional alias and description,
 * an enabled flag and a configuration mode. These are data-contract members whose editor
 * attributes set how the configuration editor shows and checks them.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public abstract class Rule
    {
        /// <summary>
        /// Starts true, so a rule built in code is enabled until Enabled is set to false.
        /// </summary>
        private bool _enabled = true;

        [DataMember(Order = 0, Name = "Name")]
        [TextEditor(IsRequired = true, HelpText = "Unique rule name.")]
        public virtual string Name { get; set; }

        /// <summary>
        /// Hidden by default and shown only when the sibling ConfigurationMode entry is Advanced;
        /// shares serialization order 0 with Name.
        /// </summary>
        [DataMember(Order = 0, Name = "Alias")]
        [TextEditor(IsRequired = false, HelpText = "Unique rule alias.", Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual string Alias { get; set; }

        [DataMember(Order = 1, Name = "Description")]
        [MultilineTextEditor(IsRequired = false, HelpText = "Rule description.")]
        public string Description { get; set; }

        [DataMember(Order = 2, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether the rule is in use.")]
        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        /// <summary>
        /// The editor default is Simple, which keeps Alias hidden.
        /// </summary>
        [DataMember(Order = 3, Name = "ConfigurationMode")]
        [JsonConfEditor(Label = "Configuration mode", IsRequired = false,
            DefaultValue = ConfigurationMode.Simple,
            HelpText = "Display simple or advanced configuration options for rule.")]
        public ConfigurationMode ConfigurationMode { get; set; } 
    }
}
