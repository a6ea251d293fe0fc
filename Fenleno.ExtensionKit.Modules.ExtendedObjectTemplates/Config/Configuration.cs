/*
 * Holds this module's settings: rule groups read from the configuration JSON under the key
 * "Rules", plus a flattened view of every rule they contain, which callers can scan without
 * walking the groups.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates.Config
{
    /// <summary>
    /// Configuration.
    /// </summary>

    [DataContract]
    public class Configuration: EKModuleConfig<AdvancedModuleSettings>
    {
       
        /// <summary>
        /// List of rule groups.
        /// </summary>
        [DataMember(Order = 10, Name = "Rules")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group" )]
        public IEnumerable<ExtendedObjectTemplateRuleGroup> RuleGroups { get; set; } = new List<ExtendedObjectTemplateRuleGroup>();

        /// <summary>
        /// Not serialized. Group order and rule order are kept. A null group or a group with null
        /// Rules adds nothing. If RuleGroups itself is null, this returns null rather than an empty
        /// sequence.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<ExtendedObjectTemplatesRule> Rules => RuleGroups?.SelectMany(rg => rg?.Rules ?? Enumerable.Empty<ExtendedObjectTemplatesRule>());
    }
}
