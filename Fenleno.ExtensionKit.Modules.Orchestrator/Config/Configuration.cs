/*
 * Defines the orchestrator module's configuration as trigger-based module config whose groups and
 * rules are typed by the orchestrated rule type OR.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Modules.Orchestrator.Config
{
    [DataContract] 
    public class Configuration<OR> : 
        TriggerBasedModuleConfig<OrchestratorRuleGroup<OR>, OrchestratorRule<OR>, AdvancedModuleSettings>
        where OR : OrchestratedRuleBase
    {
        /// <summary>
        /// Overridden only to attach the serialization name and editor attributes; the list itself
        /// stays stored in the base class.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(RuleGroups))]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override System.Collections.Generic.List<OrchestratorRuleGroup<OR>> RuleGroups
        {
            get => base.RuleGroups;
            set => base.RuleGroups = value;
        }
    }
}
