/*
 * Declares the module's serialized configuration root by closing the generic trigger-based module
 * configuration over the Excel integration rule group, rule and advanced settings types.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<ExcelIntegrationRuleGroup, ExcelIntegrationRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// The override only adds serialization order and editor metadata; the list itself stays
        /// stored in the base class.
        /// </summary>
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override List<ExcelIntegrationRuleGroup> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
    }
}
