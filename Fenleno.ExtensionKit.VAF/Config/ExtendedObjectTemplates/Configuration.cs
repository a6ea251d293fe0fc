/*
 * Defines the ExtendedObjectTemplates module configuration: rule groups, each holding template
 * rules, are serialized under the key "Rules", and a non-serialized Rules view flattens all groups
 * into one rule sequence for the code that evaluates them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;

namespace Fenleno.ExtensionKit.VAF.Config.ExtendedObjectTemplates
{
    public class ObjectTemplateRuleGroup : Group
    {
        private IEnumerable<ExtendedObjectTemplatesRule> m_Rules = new List<ExtendedObjectTemplatesRule>();

        [DataMember(Order = 1, Name = "Rules")]
        [JsonConfEditor(IsRequired = false, ChildName = "Rule", Label = "Rules")]
        public IEnumerable<ExtendedObjectTemplatesRule> Rules { get => m_Rules; set => m_Rules = value; }
    }

    [DataContract]
    public class Configuration : EKModuleConfig<Common.AdvancedModuleSettings>
    {
        private IEnumerable<ObjectTemplateRuleGroup> m_RuleGroups = new List<ObjectTemplateRuleGroup>();

        /// <summary>
        /// Gets or sets the rule groups
        /// </summary>
        [DataMember(Order = 10, Name = "Rules")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public IEnumerable<ObjectTemplateRuleGroup> RuleGroups
        {
            get => m_RuleGroups;
            set => m_RuleGroups = value;
        }

        [IgnoreDataMember]
        public IEnumerable<ExtendedObjectTemplatesRule> Rules
        {
            get
            {
                // With no groups configured this yields null rather than an empty sequence, so
                // callers must check for null before enumerating.
                if (RuleGroups == null) return null;
                // The query is deferred: groups are read when it is enumerated, and null groups
                // are skipped.
                return from rg in RuleGroups
                       where rg != null
                       from rule in rg.Rules
                       select rule;
            }
        }
    }
}
