/*
 * Configuration model for one entry that sets a vault property to a value. It is serialized as a
 * data contract, and the VAF configuration editor labels each entry by its Property member.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;

namespace Fenleno.VAF.Helpers.Config
{
    [Serializable]
    [DataContract]
    [JsonConfEditor(NameMember = "Property")]
    public class PropertySetter
    {
        [MFPropertyDef]
        [DataMember(Order = 1, Name = "Property")]
        public virtual MFIdentifier Property { get; set; }

        /// <summary>
        /// The editor finds this value's property definition through the sibling key 'Property', so
        /// the value's type follows the chosen property. A value is required, and only static
        /// values, list values or list selections are accepted.
        /// </summary>
        [DataMember(Order = 2, Name = "Value")]
        [ValueSetter(PropertyDefReferencePath = ".parent._children{.key == 'Property' }", IsRequired = true, AllowedModes = new[] {
                    TypedValueSettingMode.SettingStaticValue,
                    TypedValueSettingMode.SettingListValue,
                    TypedValueSettingMode.SettingListSelection })]
        public virtual TypedValueSetter Value { get; set; }

    }
}
