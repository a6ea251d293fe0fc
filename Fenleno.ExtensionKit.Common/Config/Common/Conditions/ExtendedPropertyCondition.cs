/*
 * Configuration for a property-based condition that swaps the inherited ConditionFor choice for
 * DynamicValuesFrom, whose ValueFromExtended type adds a parent-object option to the source and
 * vault-search choices.
 */
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    [DataContract]
    [JsonConfEditor(
        NameMember = "Property"
        )]
    public class ExtendedPropertyCondition : PropertyConditionExt
    {
        /// <summary>
        /// [IgnoreDataMember] keeps ConditionFor out of the stored configuration, so only
        /// DynamicValuesFrom is read and written for this condition.
        /// </summary>
        [IgnoreDataMember]
        public override ValueFrom ConditionFor { get; set; }

        /// <summary>
        /// Gets or sets where from should values be obtained.
        /// </summary>
        [DataMember(Order = 1, Name = "DynamicValuesFrom")]
        [JsonConfEditor(
        Label = "Dynamic values from",
            IsRequired = false,
            DefaultValue = ValueFromExtended.Source,
            HelpText = "Whether to check this condition against trigger source object, against vault search or against parent object.")]
        public ValueFromExtended DynamicValuesFrom { get; set; }
    }
}
