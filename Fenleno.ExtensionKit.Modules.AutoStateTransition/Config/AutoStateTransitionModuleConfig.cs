/*
 * Defines the module's configuration, where rules are grouped and the Rules property flattens all
 * groups into one sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules;

namespace Fenleno.ExtensionKit.Modules.AutoStateTransition.Config
{
    [DataContract]
    public abstract class AutoStateTransitionModuleConfig<R, A> : EKModuleConfig<A> where A : AdvancedModuleSettings, new() where R : AutoStateTransitionRule
    {
        [DataMember(Order = 1, Name = "RuleGroups")]
        [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        public virtual IEnumerable<AutoStateRuleGroup<R>> RuleGroups { get; set; } = new List<AutoStateRuleGroup<R>>();

        /// <summary>
        /// Not serialized. A null group contributes no rules, but a null RuleGroups makes Rules
        /// itself null.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<R> Rules => RuleGroups?.SelectMany(rg => rg?.Rules ?? Enumerable.Empty<R>());
    }

    [DataContract]
    public class Configuration : AutoStateTransitionModuleConfig<AutoStateTransitionRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// This override has no initializer, so on Configuration, RuleGroups stays null until it is
        /// set or deserialized.
        /// </summary>
        [DataMember(Order = 1, Name = "RuleGroups")]
        [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        public override IEnumerable<AutoStateRuleGroup<AutoStateTransitionRule>> RuleGroups { get; set; }
    }
}
