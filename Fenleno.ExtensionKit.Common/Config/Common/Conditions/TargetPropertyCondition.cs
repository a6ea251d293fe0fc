/*
 * Configures a property condition whose DynamicValueFrom setting, which defaults to Source, picks
 * the trigger source or the target object. The inherited ConditionFor is overridden and marked so
 * it is left out of serialization, and the editor names each entry by its Property.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    [DataContract]
    [JsonConfEditor(NameMember = "Property")]
    public class TargetPropertyCondition : PropertyConditionExt
    {
        [IgnoreDataMember]
        public override ValueFrom ConditionFor
        {
            get; set;
        }

        [DataMember(Order = 1, Name = "DynamicValueFrom")]
        [JsonConfEditor(Label = "Dynamic value from", IsRequired = false, DefaultValue = ValueFromExt2.Source, HelpText = "Whether to check this condition against trigger source object or against target object.")]
        public ValueFromExt2 DynamicValueFrom { get; set; }
    }
}
