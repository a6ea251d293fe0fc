/*
 * Top-level configuration of the archiving module, built on the trigger-based module config with
 * archiving rule groups and advanced settings.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Archiving.Config
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<ArchivingRuleGroup, ArchivingRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Overridden only to attach the data contract and editor attributes; the value stays
        /// stored in the base property.
        /// </summary>
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        public override List<ArchivingRuleGroup> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
    }
}
