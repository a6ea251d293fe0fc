/*
 * Module configuration for trigger-based rules, stored as named RuleGroup lists, with a Rules view
 * that flattens them and skips null groups and null rule lists.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Modules
{
    public class TriggerBasedModuleConfig<R, A> : EKModuleConfig<A> where R : Fenleno.ExtensionKit.Common.Config.Common.Rules.Rule where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Empty by default; setting it to null makes Rules null rather than empty.
        /// </summary>
        [DataMember(Order = 1, Name = "RuleGroups"), JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        virtual public IEnumerable<RuleGroup<R>> RuleGroups { get; set; } = new List<RuleGroup<R>>();
        [IgnoreDataMember]
        public IEnumerable<R> Rules => RuleGroups?.SelectMany(rg => rg?.Rules ?? Enumerable.Empty<R>());
    }
}
