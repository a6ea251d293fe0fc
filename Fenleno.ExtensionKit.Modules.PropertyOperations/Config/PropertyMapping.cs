using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Config;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Config
{
    /// <summary>
    /// One target property and the value to write into it.
    /// </summary>
    [DataContract]
    public class PropertyMapping : PropertySetter
    {
        /// <summary>
        /// MFiles property ID for target property.
        /// </summary>
        [DataMember(Order = 1, Name = "Target")]
        [JsonConfEditor(Label="Target Property", HelpText = "Property to set on target.")]
        [MFPropertyDef]
        public sealed override MFIdentifier Property { get; set; }

        /// <summary>
        /// Value to set to target property. Supports dynamic values with placeholders.
        /// In dynamic values, placeholders are evaluated against source object.
        /// </summary>
        [DataMember(Order = 2, Name = "Value")]
        [JsonConfEditor(Label="Property Value", HelpText = "Property value to set on target. Placeholders in dynamic expression will be resolved against source object.")]
        [ValueSetter(IsRequired = true, PropertyDefReferencePath = ".parent._children{.key == 'Target' }",
            Options = "{ \"childOptions\":{ \"environment\": \"objectCreator_DefaultAndRules\" } }",
            AllowedModes = new[]
            {
                TypedValueSettingMode.DynamicValue,
                TypedValueSettingMode.Value,
                TypedValueSettingMode.ConfigurationParameter,
            })]
        public override TypedValueSetter Value { get; set; }
    }
}
