/*
 * Module configuration built on TriggerBasedModuleConfig with this module's rule group, rule and
 * settings types; RuleGroups is overridden only to attach editor and serialization attributes.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Libs.Logging;
using Fenleno.ExtensionKit.Module.Config;
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Config
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<EmbeddedDashboardsRuleGroup, EmbeddedDashboardsRule, AdvancedModuleSettings>
    {
        [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group"), DataMember(Order = 2, Name = "RuleGroups")]
        public override List<EmbeddedDashboardsRuleGroup> RuleGroups
        {
            // Getter and setter pass straight through to the base, so the list is stored there.
            get { return base.RuleGroups; }
            set { base.RuleGroups = value; }
        }
    }
}
