/*
 * Top-level settings for the Word integration module. It fixes the generic trigger-based module
 * configuration to Word rule groups and rules, and re-declares RuleGroups so it can carry its own
 * editor label and serialized name.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Config
{
    [DataContract]
    public class Configuration
        : TriggerBasedModuleConfig<WordIntegrationRuleGroup, WordIntegrationsRule, AdvancedModuleSettings>
    {
        [JsonConfEditor(IsRequired = false,
            Label = "Rule groups",
            ChildName = "Group"
        )]
        [DataMember(Name = "RuleGroups", Order = 2)]
        public override System.Collections.Generic.List<WordIntegrationRuleGroup> RuleGroups
        {
            // Both accessors go straight to the base, so only the attributes differ from the
            // inherited member.
            get => base.RuleGroups;
            set => base.RuleGroups = value;
        }
    }
}
