/*
 * Extends the base property setter with three stored settings: where the value is taken from,
 * whether a property missing on the target is added as an additional property, and when an
 * existing target value may be replaced.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    /// <summary>
    /// Adds the source choice, additional-property handling and overwrite policy to a property
    /// setter.
    /// </summary>
    public class PropertySetterWithBehavior : PropertySetter
    {
        private ValueFrom _ValueFrom;
        /// <summary>
        /// The Name values fix the keys in stored configuration, so renaming the C# property is
        /// harmless, but changing a Name leaves earlier saved values unread.
        /// </summary>
        [DataMember(Order = 2, Name = "ValueFrom")]
        [JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = ValueFrom.Source)]
        public ValueFrom ValueFrom { get => _ValueFrom; set => _ValueFrom = value; }

        /// <summary>
        /// Defaults to false in both the field initializer and the editor, so a configuration that
        /// omits Additional keeps it off.
        /// </summary>
        private bool _AdditionalProperty = false;
        [DataMember(Order = 100, Name = "Additional")]
        [JsonConfEditor(Label = "Add as additional property", IsRequired = false, DefaultValue = false,
            HelpText = "Whether to add property to object as additional property when it does not exist on target.")]
        public bool AdditionalProperty { get => _AdditionalProperty; set => _AdditionalProperty = value; }

        /// <summary>
        /// Always is the default, so without configuration existing values are overwritten, empty
        /// ones included.
        /// </summary>
        private UpdateOptions _Update = UpdateOptions.Always;
        [DataMember(Order = 101, Name = "Update")]
        [JsonConfEditor(Label = "Update option", HelpText = "This flag indicates under which condition this rule will be executed.\n1. Always.\n2. Only when target is empty (do not override).\n3. Only when source value is not empty (do not update with empty value).", IsRequired = false, DefaultValue = UpdateOptions.Always)]
        public UpdateOptions Update { get => _Update; set => _Update = value; }
    }
}
