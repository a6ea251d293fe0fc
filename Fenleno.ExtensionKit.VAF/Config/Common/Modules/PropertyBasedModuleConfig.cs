/*
 * Generic module configuration that keeps its rules in named PropertyGroup lists: RuleGroups is
 * the stored form, and Rules is a read-only flattened view computed from it on each access.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Modules
{
    /// <summary>
    /// P is the rule type every group holds and A is the advanced settings type inherited from
    /// EKModuleConfig.
    /// </summary>
    public class PropertyBasedModuleConfig<P, A> 
              : EKModuleConfig<A>
                where P : Fenleno.ExtensionKit.Common.Config.Common.Rules.PropertyBasedRule
                where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Starts as an empty list, so a new config flattens to no rules; Rules returns null only
        /// when this is set to null.
        /// </summary>
        [DataMember(Order = 1, Name = "RuleGroups"), JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        virtual public IEnumerable<PropertyGroup<P>> RuleGroups { get; set; } = new List<PropertyGroup<P>>();
        /// <summary>
        /// Flattened, unserialized view of all rules. A null group or null Rules list adds no
        /// rules.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<P> Rules => RuleGroups?.SelectMany(pg => pg?.Rules ?? Enumerable.Empty<P>());
    }
}
