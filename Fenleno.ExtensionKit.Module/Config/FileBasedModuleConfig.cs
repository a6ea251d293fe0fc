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
    /// Base class for config taken a by file based module
    /// </summary>
    [DataContract]
    public abstract class FileBasedModuleConfig<R, A> : EKModuleConfig<A> where R : FileBasedRule where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Starts as an empty list so a config with no rule groups yields no rules instead of
        /// failing; the setter may still store null.
        /// </summary>
        private List<FileRuleGroup<R>> _rulesCollection = new List<FileRuleGroup<R>>();

        /// <summary>
        /// Rules collection
        /// </summary>
        [DataMember(Order = 1, Name = "RuleGroups")]
        [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        public virtual List<FileRuleGroup<R>> RuleGroups { get => _rulesCollection; set => _rulesCollection = value; }

        /// <summary>
        /// List of all rules collection afte enbaled group extraction
        /// </summary>
        [IgnoreDataMember]
        public virtual List<R> Rules => GetRules();

        /// <summary>
        /// Flattens rules of enabled groups only, in group order then rule order; disabled or null
        /// groups and null rules are dropped.
        /// </summary>
        private List<R> GetRules()
        {
            var rules = RuleGroups?.Where(g => g?.Enabled ?? false).SelectMany(rg => rg?.Rules ?? Enumerable.Empty<R>()).Where(rule => rule != null)?.ToList();

            // A null RuleGroups makes the chain yield null, so an empty list is returned instead;
            // callers never get null.
            if (rules == null) { rules = new List<R>(); }

            return rules;
        }
    }
}
