/*
 * Binds the document approval module to the generic state-based module configuration, typing its
 * rules as DocumentApprovalRule and its advanced settings as AdvancedModuleSettings.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;

namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval
{
    /// <summary>
    /// Module configuration.
    /// </summary>
    [DataContract]
    public class Configuration : StateBasedModuleConfig<DocumentApprovalRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Overrides the base member to give rule groups of DocumentApprovalRule their serialized
        /// name and editor labels.
        /// </summary>
        [DataMember(Order = 1, Name = "RuleGroups")]
        [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        public override IEnumerable<StateRuleGroup<DocumentApprovalRule>> RuleGroups { get; set; }
    }
}
