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
    /// Base class for config taken a by property based module
    /// </summary>
    public class PropertyBasedModuleConfig<P, A> : EKModuleConfig<A> where P : PropertyBasedRule where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Starts as an empty list so a config with no rule groups yields no rules; the setter may
        /// still store null.
        /// </summary>
        private List<PropertyGroup<P>> _rulesCollection = new List<PropertyGroup<P>>();

        /// <summary>
        /// Rules collection
        /// </summary>
        [DataMember(Order = 1, Name = "RuleGroups")]
        [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        public virtual List<PropertyGroup<P>> RuleGroups { get => _rulesCollection; set => _rulesCollection = value; }

        /// <summary>
        /// List of all rules collection afte enbaled group extraction
        /// </summary>
        [IgnoreDataMember]
        public virtual List<P> Rules => GetRules();

        /// <summary>
        /// Flattens rules of enabled groups only, in group order; disabled or null groups and null
        /// rules are skipped.
        /// </summary>
        private List<P> GetRules()
        {
            var rules = RuleGroups?.Where(g => g?.Enabled ?? false).SelectMany(rg => rg?.Rules ?? Enumerable.Empty<P>()).Where(rule => rule != null)?.ToList();

            // Null RuleGroups leaves rules null after the chain, so an empty list is returned and
            // callers never see null.
            if (rules == null) { rules = new List<P>(); }

            return rules;
        }
    }
}
