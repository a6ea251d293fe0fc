/*
 * Holds a module configuration's rule groups, which are serialized as "RuleGroups" and edited as a
 * list of "Group" entries, and exposes the rules of all groups as one flat sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Module.Config
{
    public class TriggerBasedModuleConfig<R, A>
        : EKModuleConfig<A>
        where R : Rule
        where A : AdvancedModuleSettings, new()
    {
        private IEnumerable<RuleGroup<R>> _ruleGroups = new List<RuleGroup<R>>();

        [DataMember(Order = 1, Name = "RuleGroups")]
        [JsonConfEditor(
            Label = "Rule groups",
            IsRequired = false,
            ChildName = "Group"
        )]
        public virtual IEnumerable<RuleGroup<R>> RuleGroups
        {
            get => _ruleGroups;
            
            set => _ruleGroups = value;
        }

        [IgnoreDataMember]
        public IEnumerable<R> Rules =>
            RuleGroups?.SelectMany(rg => rg?.Rules ?? Enumerable.Empty<R>());
    }
}
