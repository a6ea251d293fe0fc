using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Modules
{
    /// <summary>
    /// Module config whose rules are state based, organised in groups.
    /// </summary>
    [DataContract]
    public abstract class StateBasedModuleConfig<R, A> 
              : EKModuleConfig<A>
              where R : StateBasedRule
              where A : AdvancedModuleSettings, new()
    {
        [DataMember(Order = 1, Name = "RuleGroups"), JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        virtual public IEnumerable<StateRuleGroup<R>> RuleGroups { get; set; } = new List<StateRuleGroup<R>>();
        /// <summary>
        /// Flattens all groups into one sequence and is not serialized. Null when RuleGroups is
        /// null; a null group or null Rules list adds no rules.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<R> Rules => RuleGroups?.SelectMany(rg => rg?.Rules ?? Enumerable.Empty<R>());
    }
}
