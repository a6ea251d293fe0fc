/*
 * Holds one macro property rule for the VAF configuration editor: a required value expression and
 * optional advanced settings, added to the property chosen through the base rule, with the editor
 * naming each rule after that property.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Config;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Property))]
    public class MacroPropertyRule : PropertyBasedRule
    {
        private string _value;
        private AdvancedSettings _advancedSettings;

        /// <summary>
        /// Required in the editor; the string is an expression rather than a literal value, which
        /// is why it uses the placeholderText editor instead of a plain text box.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(Value))]
        [JsonConfEditor(
            TypeEditor = "placeholderText",
            IsRequired = true,
            Label = "Property value",
            HelpText = "Calculated property value expression.")]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        [DataMember(Order = 11, Name = nameof(AdvancedSettings))]
        [JsonConfEditor(Label = "Advanced settings", IsRequired = false)]
        public AdvancedSettings AdvancedSettings
        {
            get { return _advancedSettings; }
            set { _advancedSettings = value; }
        }
    }
}
