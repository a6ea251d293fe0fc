/*
 * Named containers for rule lists: Group carries only the Name, and the three generic subclasses
 * differ only in which rule type their Rules list is constrained to.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Modules
{
    /// <summary>
    /// NameMember points the configuration editor at Name, so each group item is labelled by it.
    /// </summary>
    [DataContract, JsonConfEditor(NameMember = nameof(Name))]
    public class Group
    {
        /// <summary>
        /// Optional and not checked for uniqueness, so groups may be unnamed or share a name.
        /// </summary>
        [DataMember(Order = 0, Name = "Name"), TextEditor(IsRequired = false, HelpText = "Group name.")]
        virtual public string Name { get; set; }
    }

    public class PropertyGroup<P> : Group where P : Fenleno.ExtensionKit.Common.Config.Common.Rules.PropertyBasedRule
    {
        /// <summary>
        /// Initialised empty so a new group holds no rules rather than null; stored data can still
        /// make it null, which the module Rules views treat as empty.
        /// </summary>
        [DataMember(Order = 1, Name = "Rules"), JsonConfEditor(IsRequired = false, ChildName = "Rule", Label = "Rules")]
        virtual public IEnumerable<P> Rules { get; set; } = new List<P>();
    }

    public class RuleGroup<R> : Group where R : Fenleno.ExtensionKit.Common.Config.Common.Rules.Rule
    {
        [DataMember(Order = 1, Name = "Rules"), JsonConfEditor(IsRequired = false, ChildName = "Rule", Label = "Rules")]
        virtual public IEnumerable<R> Rules { get; set; } = new List<R>();
    }
    
    /// <summary>
    /// Used by state-based module configs; same shape as RuleGroup but limited to StateBasedRule.
    /// </summary>
    public class StateRuleGroup<R> : Group where R : StateBasedRule
    {
        [DataMember(Order = 1, Name = "Rules"), JsonConfEditor(IsRequired = false, ChildName = "Rule", Label = "Rules")]
        virtual public IEnumerable<R> Rules { get; set; } = new List<R>();
    }
}
