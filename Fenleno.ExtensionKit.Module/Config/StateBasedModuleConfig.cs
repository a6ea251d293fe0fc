using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Module.Config
{
    /// <summary>
    /// Base class for config taken a by state based module
    /// </summary>
    [DataContract]
    public abstract class StateBasedModuleConfig<R, A> : EKModuleConfig<A> where R : StateBasedRule where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Starts empty so a config with no rule groups yields no rules; the setter may still store
        /// null.
        /// </summary>
        private List<StateRuleGroup<R>> _rulesCollection = new List<StateRuleGroup<R>>();

        /// <summary>
        /// Rules collection
        /// </summary>
        [DataMember(Order = 1, Name = "RuleGroups")]
        [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        public virtual List<StateRuleGroup<R>> RuleGroups { get => _rulesCollection; set => _rulesCollection = value; }
        /// <summary>
        /// List of all rules collection afte enbaled group extraction
        /// </summary>
        [IgnoreDataMember]
        public virtual List<R> Rules => GetRules();
        /// <summary>
        /// Only rules of enabled groups are returned, in group order; null groups and null rules
        /// are dropped.
        /// </summary>
        private List<R> GetRules()
        {
            var rules = RuleGroups?.Where(g => g?.Enabled ?? false).SelectMany(rg => rg?.Rules ?? Enumerable.Empty<R>()).Where(rule => rule != null)?.ToList();

            // A null RuleGroups makes the chain null, so this guarantees a non-null list.
            if (rules == null) { rules = new List<R>(); }

            return rules;
        }

    }
}
