/*
 * Configures the ExtensionMethods module as a trigger-based module whose rule groups contain
 * ExtensionMethodRule entries; the override only re-declares RuleGroups to give it serialization
 * order 2 and its editor label, storing through the base property.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.VAF.Config.ExtensionMethods
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<RuleGroup<ExtensionMethodRule>, ExtensionMethodRule, Fenleno.ExtensionKit.Common.Config.Common.AdvancedModuleSettings>
    {
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override List<RuleGroup<ExtensionMethodRule>> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
    }
}
