/*
 * Binds the generic trigger-based module configuration to the HTTP rule group, rule and advanced
 * settings types. RuleGroups is overridden only to attach serialization and editor attributes, and
 * the value stays in the base property.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Config
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<HttpIntegrationRuleGroup, HttpIntegrationRule, AdvancedModuleSettings>
    {
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override List<HttpIntegrationRuleGroup> RuleGroups
        {
            get => base.RuleGroups;

            set => base.RuleGroups = value;
        }
    }
}
