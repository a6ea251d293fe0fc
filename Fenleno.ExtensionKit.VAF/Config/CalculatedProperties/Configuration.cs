/*
 * Binds the calculated-properties module configuration to its rule type, CalculatedPropertyRule,
 * and to the shared AdvancedModuleSettings through the generic trigger-based base class.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Config.CalculatedProperties
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<CalculatedPropertyRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Overridden only to attach serialization order, name and editor label; the value is still
        /// stored in the base class property.
        /// </summary>
        [DataMember(Order = 2, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override IEnumerable<RuleGroup<CalculatedPropertyRule>> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
    }
}
