/*
 * Top-level module configuration that binds the shared trigger-based base to this module's rule
 * group, rule and advanced-settings types.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Config
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<CreateObjectRuleGroup, CreateObjectRule, Common.Config.Common.AdvancedModuleSettings>
    {
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override List<CreateObjectRuleGroup> RuleGroups
        {
            // Storage stays in the base class. The override exists only to attach this module's
            // serialization name and editor label to RuleGroups.
            get { return base.RuleGroups; }
            set { base.RuleGroups = value; }
        }
    }
}
