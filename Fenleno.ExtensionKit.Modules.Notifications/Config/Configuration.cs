using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.Notifications.Config
{
    /// <summary>
    /// JSON serializable configuration for this module.
    /// </summary>
    [DataContract]
    public class Configuration<G, R, A> : TriggerBasedModuleConfig<G, R, A>
        where G : RuleGroup<R>
        where R : TriggerBasedRule
        where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// When serialized will be saved with the overridden name.
        /// </summary>
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override List<G> RuleGroups
        {
            // The getter and setter only pass through to the base list; the override exists so the
            // DataMember name, order and editor attributes apply to it.
            get => base.RuleGroups;
            set => base.RuleGroups = value;
        }
    }
}
