using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules
{
    /// <summary>
    /// A group of rules that all have the same settings.
    /// </summary>
    /// <typeparam name="R">The type of the rules.</typeparam>
    public class AutoStateRuleGroup<R> : Fenleno.ExtensionKit.Common.Config.Common.Group
        where R : AutoStateTransitionRule
    {
        /// <summary>
        /// Empty list by default, so a group with no rules in the configuration yields nothing
        /// rather than null.
        /// </summary>
        [DataMember(Name = "Rules", Order = 2)]
        [JsonConfEditor(IsRequired = false, ChildName = "Rule", Label = "Rules")]
        public virtual IEnumerable<R> Rules { get; set; } = new List<R>();
    }
}
