/*
 * Configuration root for data transfer rules, grouped into rule groups on a trigger-based module
 * base.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<DataTransferRuleGroup, DataTransferRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Forwards to the base property and only adds the serialized name, order and editor
        /// labels.
        /// </summary>
        [DataMember(Name = "RuleGroups", Order = 2)]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override List<DataTransferRuleGroup> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
    }
}
