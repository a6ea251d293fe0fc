/*
 * Exposes a trigger-based module's rule groups to the JSON configuration editor under the label
 * "Rule groups", showing each entry as "Group". Reads and writes go straight to the base property,
 * so the override only adds serialization and editor metadata.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.Notifications.Config
{
    [DataContract]
    public class Configuration<R, A> : TriggerBasedModuleConfig<R, A>
        where R : TriggerBasedRule
        where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Order = 2 sets this member's position in data contract serialization. IsRequired = false
        /// lets the editor accept a configuration that has no rule groups.
        /// </summary>
        [DataMember(Name = nameof(RuleGroups), Order = 2)]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override IEnumerable<RuleGroup<R>> RuleGroups
        {
            get { return base.RuleGroups; }
            set { base.RuleGroups = value; }
        }
    }
}
