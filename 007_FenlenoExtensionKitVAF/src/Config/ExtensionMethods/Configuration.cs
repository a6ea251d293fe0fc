using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;

namespace Fenleno.ExtensionKit.VAF.Config.ExtensionMethods
{
    /// <summary>
    /// Extension-method module configuration; each rule group holds ExtensionMethodRule items run
    /// by triggers.
    /// </summary>
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<ExtensionMethodRule, Common.AdvancedModuleSettings>
    {
        /// <summary>
        /// Overridden only to attach the serialization name, order and editor labels; storage stays
        /// in the base class.
        /// </summary>
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override IEnumerable<RuleGroup<ExtensionMethodRule>> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
    }
}
