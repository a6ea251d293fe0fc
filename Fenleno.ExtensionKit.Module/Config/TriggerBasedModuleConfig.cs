/*
 * Holds a module's rule groups and offers lookups over them. Rules flattens the enabled groups
 * into one list, rebuilt on each read. The lookup methods scan all groups, enabled or not, in list
 * order and match by Name, so with duplicate names the first match wins.
 */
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
    /// Config taken a by trigger based module
    /// </summary>
    public class TriggerBasedModuleConfig<G, R, A> : EKModuleConfig<A> where G : RuleGroup<R> where R : Rule where A : AdvancedModuleSettings, new()
    {
        private List<G> _rulesCollection = new List<G>();

        /// <summary>
        /// Rules collection
        /// </summary>
        [DataMember(Order = 1, Name = "RuleGroups")]
        [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        public virtual List<G> RuleGroups { get => _rulesCollection; set => _rulesCollection = value; }

        /// <summary>
        /// List of all rules collection afte enbaled group extraction
        /// </summary>
        [IgnoreDataMember]
        public virtual List<R> Rules => GetRules();
        private List<R> GetRules()
        {
            // Null and disabled groups are dropped, a group with null Rules adds nothing, and null
            // rules are filtered out.
            var rules = RuleGroups?.Where(g => g?.Enabled ?? false).SelectMany(rg => rg?.Rules ?? Enumerable.Empty<R>()).Where(rule => rule != null)?.ToList();

            // The chain gives null only when RuleGroups is null, so callers always get a list,
            // empty in that case.
            if (rules == null) { rules = new List<R>(); }

            return rules;
        }

        /// <summary>
        /// Try get rule group from a rule
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        public RuleGroup<R> GetRuleGroup(R rule)
        {
            if (RuleGroups == null || rule == null) { return null; }

            foreach (var group in RuleGroups)
            {
                var ruleEx = group as RuleGroup<R>;
                if (ruleEx?.Rules == null) { continue; }

                foreach (var r in ruleEx.Rules)
                {
                    // Matching is by Name, not by reference, so the first group holding any rule
                    // with the same Name is returned.
                    if (r?.Name == rule.Name) { return ruleEx; }
                }
            }

            return null;
        }
        /// <summary>
        /// Try rule group name from a rule
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        public string GetRuleGroupName(R rule)
        {
            if (RuleGroups == null || rule == null) { return null; }

            int index = 0;
            foreach (var group in RuleGroups)
            {
                // The counter advances before the null-Rules skip, so it is the group's 1-based
                // position in RuleGroups; an unnamed third group yields "Group [3]".
                index += 1;
                var ruleEx = group as RuleGroup<R>;
                if (ruleEx?.Rules == null) { continue; }

                foreach (var r in ruleEx.Rules)
                {
                    if (r?.Name == rule.Name) { return string.IsNullOrWhiteSpace(group.Name) ? $"Group [{index}]" : group.Name; }
                }
            }

            return null;
        }

        /// <summary>
        /// Try rule group name from a group
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public string GetRuleGroupName(RuleGroup<R> group)
        {
            if (RuleGroups == null || group == null) { return null; }

            int index = 0;
            foreach (var g in RuleGroups)
            {
                index += 1;
                // Naming is handed to the group matched by Name, along with its 1-based position.
                if (g?.Name == group.Name) { return g.GetRuleGroupName(index); }
            }

            return null;
        }
    }
}
