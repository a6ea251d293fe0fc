/*
 * Extends the property-calculation rule settings with a default value and a daily recalculation
 * flag. Both are serialized through the data contract and stay hidden in the configuration editor
 * until the sibling ConfigurationMode entry is set to Advanced.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public abstract class AutomaticPropertyRule : PropertyBasedRule
    {
        /// <summary>
        /// A newly constructed rule holds a Fixed-mode setter rather than null.
        /// </summary>
        private TypedValueSetter _defaultValue = new TypedValueSetter { Mode = TypedValueSettingMode.Fixed };

        /// <summary>
        /// The reference path ties the setter to the sibling Property entry. The allowed modes
        /// limit it to a fixed value or a value read from a property.
        /// </summary>
        [DataMember(Order = 10, Name = "DefaultValue")]
        [ValueSetter(Label = "Default value", HelpText = "Optional default value for property.",
            AllowedModes = new[] { TypedValueSettingMode.Fixed, TypedValueSettingMode.PropertyValue },
            IsRequired = false,
            DefaultValue = null,
            PropertyDefReferencePath = ".parent._children{.key == 'Property' }",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual TypedValueSetter DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        /// <summary>
        /// Off by default, matching the editor's DefaultValue.
        /// </summary>
        private bool _recalculateDaily = false;

        [DataMember(Order = 11, Name = "RecalculateDaily")]
        [JsonConfEditor(DefaultValue = false, Label = "Recalculate daily", HelpText = "If set to true, property will be recalculated daily between midnight and 1 am.",
        Hidden = true,
        ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual bool RecalculateDaily
        {
            get
            {
                return _recalculateDaily;
            }
            set
            {
                _recalculateDaily = value;
            }
        }
    }
}
