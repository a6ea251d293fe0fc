/*
 * Defines the property-calculation module's configuration by specializing the generic
 * trigger-based module configuration with this module's rule group, rule and advanced settings
 * types.
 */
using MFiles.VAF.Configuration;

using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;

using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Config
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<PropertyCalculationRuleGroup, PropertyCalculationRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// The override only attaches serialization order and editor metadata; storage stays in the
        /// base property.
        /// </summary>
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override List<PropertyCalculationRuleGroup> RuleGroups
        {
            get { return base.RuleGroups; }
            set { base.RuleGroups = value; }
        }
    }
}
