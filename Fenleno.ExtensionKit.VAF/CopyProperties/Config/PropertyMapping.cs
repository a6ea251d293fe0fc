/*
 * Pairs a target property definition with a typed value setter by overriding the Property and
 * Value members of PropertySetter, so the configuration editor gets target-specific labels and
 * validation. Both properties only store and return their backing fields, with no conversion.
 */
using MFiles.VAF.Configuration;

using System.Runtime.Serialization;

using Fenleno.VAF.Helpers.Config;
using Fenleno.VAF.Helpers.Serializers;

namespace Fenleno.ExtensionKit.VAF.CopyProperties.Config
{
    /// <summary>
    /// A property to set on target and the value to set it to.
    /// </summary> 
    /// 
    [DataContract]
    public class PropertyMapping : PropertySetter
    {

        /// <summary>
        /// Backing store for Property; it stays null until the configuration supplies a Target.
        /// </summary>
        private MFIdentifier propertyDef;

        /// <summary>
        /// Definition of target property.
        /// </summary>
        [DataMember(Order = 1, Name = "Target")]
        [JsonConfEditor(Label = "Target Property", HelpText = "Proeprty to set on target.")]
        [MFPropertyDef()]
        public sealed override MFIdentifier Property { get { return propertyDef; }
            set
            {
                propertyDef = value;
            }
        }

        /// <summary>
        /// Backing store for Value. The attribute's reference path binds the value editor to the
        /// sibling 'Target' entry, so the value type offered follows the chosen target property.
        /// Static values and both expression modes are accepted.
        /// </summary>
        private TypedValueSetter setter;

        /// <summary>
        /// Value to set on target property.
        /// </summary>
        [DataMember(Order = 2, Name = "Value")]
        [JsonConfEditor(Label = "Property Value", HelpText = "Property value to set on target. Placeholders in dynamic expression will be resolved against source object.")]
        [ValueSetter(IsRequired = true, AllowedModes = new[] { TypedValueSettingMode.DynamicExpression, TypedValueSettingMode.StaticExpression, TypedValueSettingMode.StaticValue }, PropertyDefReferencePath = ".parent._children{.key == 'Target' }", Options = "{ \"childOptions\":{ \"environment\": \"objectCreator_DefaultAndRules\" } }")]
        public override TypedValueSetter Value
        {
            get { return setter; }
            set
            {
                setter = value;
            }
        }

    }
}
