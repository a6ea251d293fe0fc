/*
 * Defines one orchestrator rule. It is a trigger-based rule whose settings are serialized as a
 * data contract and edited in the configuration editor. It holds a set of conditions and two lists
 * of orchestrated rules, labelled for when the conditions are satisfied and when they are not. The
 * serialized settings reach the base class through read-only overrides, so the base reads
 * execution mode and error handling from the stored values. IsValid checks one orchestrated rule
 * against the supplied property-, trigger- and file-based modules. ContainsFileBased tells whether
 * either list points at a file-based module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Module.Modules.FileBased;
using Fenleno.ExtensionKit.Module.Modules.PropertyBased;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Common.Config.Common;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.ObjVers;

namespace Fenleno.ExtensionKit.Modules.Orchestrator.Config
{
    /// <summary>
    /// OR fixes the element type of both orchestrated-rule lists and must derive from
    /// OrchestratedRuleBase, which supplies the RuleModule and RuleAlias read by IsValid and
    /// ContainsFileBased.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class OrchestratorRule<OR> : TriggerBasedRule where OR: OrchestratedRuleBase
    {
        /// <summary>
        /// Stores the trigger as the enum member name, so the editor option values must stay equal
        /// to the Trigger names produced by nameof.
        /// </summary>
        private string _triggerDropdown = nameof(Trigger.ObjectChanged);
        /// <summary>
        /// Nine trigger choices are offered; the backing field and DefaultValue both start at
        /// ObjectChanged, so an unset rule and the editor default agree.
        /// </summary>
        [DataMember(Order = 10, Name = "Trigger")]
        [JsonConfEditor(IsRequired = false, DefaultValue = nameof(Trigger.ObjectChanged), HelpText = "Type of event that triggers the execution of this rule.", Label = "Trigger type",
            TypeEditor = "options",
            Options = @"{selectOptions:[ { label:""Object created"", value:""" + nameof(Trigger.ObjectCreated) + @""" }," +
                @"{ label:""Object changed"", value:""" + nameof(Trigger.ObjectChanged) + @""" }," +
                @"{ label:""Object metadata changed"", value:""" + nameof(Trigger.ObjectMetadataChanged) + @""" }," +
                @"{ label:""Object changed state"", value:""" + nameof(Trigger.ObjectChangedState) + @""" }," +
                @"{ label:""Object entered state"", value:""" + nameof(Trigger.ObjectEnteredState) + @""" }," +
                @"{ label:""Object left state"", value:""" + nameof(Trigger.ObjectLeftState) + @""" }," +
                @"{ label:""On comment"", value:""" + nameof(Trigger.OnComment) + @""" }," +
                @"{ label:""Scheduled"", value:""" + nameof(Trigger.Scheduled) + @""" }," +
                @"{ label:""Run once"", value:""" + nameof(Trigger.RunOnce) + @""" } ]}")]
        public override string TriggerDropdown
        {
            get { return _triggerDropdown; }
            set { _triggerDropdown = value; }
        }


        /// <summary>
        /// Has no initializer, so the list stays null until configured; HideWhen hides it when the
        /// sibling keyed 'OrchestratorTrigger' holds a value other than ObjectChanged or
        /// ObjectMetadataChanged.
        /// </summary>
        private List<MonitoredPropertyCondition> _propertyList;
        [DataMember(Order = 11, Name = nameof(MonitoredProperties))]
        [JsonConfEditor(IsRequired = false, Hidden = false,
            HideWhen = ".parent._children{ .key == 'OrchestratorTrigger' && (.value != '" + nameof(Trigger.ObjectChanged) + "' && .value != '" + nameof(Trigger.ObjectMetadataChanged) + "') }",
            Label = "Monitored properties", ChildName = "Monitored property condition", HelpText = "Optional filter by properties on source object whose change triggers rule execution.")]
        public override List<MonitoredPropertyCondition> MonitoredProperties
        {
            get { return _propertyList; }
            set { _propertyList = value; }
        }

        /// <summary>
        /// Stored form of the execution mode, defaulting to EventHandler in the editor; the
        /// ExecutionMode override below returns it unchanged.
        /// </summary>
        [DataMember(Order = 100, Name = nameof(ExecutionMode))]
        [JsonConfEditor(Label = "Execution mode", IsRequired = false, DefaultValue = ExecutionMode.EventHandler,
            HelpText = "Defines when rule is executed: \n- " +
            nameof(ExecutionMode.EventHandler) + ": during object check in. \n- " +
            nameof(ExecutionMode.BackgroundTransaction) + ": in background transaction, after object has been checked in.")]
        public ExecutionMode ExecutionModeConfig { get; set; }


        /// <summary>
        /// Required in the editor; this class stores the conditions but does not evaluate them
        /// itself.
        /// </summary>
        [DataMember(Order = 101, Name = nameof(Conditions))]
        [JsonConfEditor(Label = "Orchestration conditions", IsRequired = true)]
        public Conditions Conditions { get; set; }

        /// <summary>
        /// Starts as an empty list so ContainsFileBased can call Any on a new instance without a
        /// null check.
        /// </summary>
        private IEnumerable<OR> _executeWhenConditionsTrue = new List<OR>();

        [DataMember(Order = 102, Name = nameof(ExecuteWhenConditionsTrue))]
        [JsonConfEditor(IsRequired = false, Label = "Execute when conditions are satisfied",
            ChildName = "Orchestrated rule", HelpText = "Orchestrated rules to execute when conditions are satisfied.")]
        public IEnumerable<OR> ExecuteWhenConditionsTrue
        {
            get { return _executeWhenConditionsTrue; }
            set { _executeWhenConditionsTrue = value; }
        }

        /// <summary>
        /// Same empty default as the true-branch list, for the same reason.
        /// </summary>
        private IEnumerable<OR> _executeWhenConditionsFalse = new List<OR>();

        [DataMember(Order = 103, Name = nameof(ExecuteWhenConditionsFalse))]
        [JsonConfEditor(IsRequired = false, Label = "Execute when conditions are not satisfied",
            ChildName = "Orchestrated rule", HelpText = "Orchestrated rules to execute when conditions are not satisfied.")]
        public IEnumerable<OR> ExecuteWhenConditionsFalse
        {
            get { return _executeWhenConditionsFalse; }
            set { _executeWhenConditionsFalse = value; }
        }

        /// <summary>
        /// Defaults to Stop; the editor keeps the field hidden and shows it only when the sibling
        /// ConfigurationMode value is Advanced.
        /// </summary>
        private ErrorHandlingBehaviour _errorHandlingBehaviourConfig = ErrorHandlingBehaviour.Stop;
        [DataMember(Order = 104, Name = nameof(ErrorHandlingBehaviour))]
        [JsonConfEditor(Label = "Error handling behavior", IsRequired = false, HelpText = "Defines how errors in event handlers are handled: \n- " +
            nameof(ErrorHandlingBehaviour.Continue) + ": log errors and continue execution. \n- " +
            nameof(ErrorHandlingBehaviour.Stop) + ": rollback transaction and show error message.", Hidden = true, DefaultValue = ErrorHandlingBehaviour.Stop,
            ShowWhen = ".parent._children{.key == '" + nameof(OrchestratorRule<OR>.ConfigurationMode) +
            "' && .value == '" + nameof(ConfigurationMode.Advanced) + "' }")]
        public ErrorHandlingBehaviour ErrorHandlingBehaviourConfig
        {
            get { return _errorHandlingBehaviourConfig; }
            set { _errorHandlingBehaviourConfig = value; }
        }

        /// <summary>
        /// IgnoreDataMember keeps this override out of serialization, so the value is stored once,
        /// under ExecutionModeConfig.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode
        {
            get
            {
                return ExecutionModeConfig;
            }
        }

        /// <summary>
        /// Exposes the configured error handling to the base rule without serializing it a second
        /// time.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour
        {
            get
            {
                return ErrorHandlingBehaviourConfig;
            }
        }

        /// <summary>
        /// Always returns Continue; ErrorHandlingBehaviourConfig has no effect on this value.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour
        {
            get
            {
                return ErrorHandlingBehaviour.Continue;
            }
        }


        /// <summary>
        /// Returns false with the first finding, checking in order that the module is set, the
        /// alias is set, the module key is known, the alias exists and the alias is unique; on
        /// success error is null. The one-element list means the loop body runs exactly once.
        /// </summary>
        public bool IsValid(OR ruleToExecute, IEnumerable<IPropertyBasedModule> propBasedModules,
            IEnumerable<ITriggerBasedModule> trigBasedModules, IEnumerable<IFileBasedModule> fileBasedModules, out ValidationFinding error)
        {
            foreach (OR orchestratedRule in new List<OR>() { ruleToExecute})
            {
                // A null ruleToExecute yields a null module through ?., so it fails here with an
                // empty alias in the message.
                if (string.IsNullOrWhiteSpace(orchestratedRule?.RuleModule))
                {
                    error = new ValidationFinding(ValidationFindingType.Error, Name, $"Module for orchestrated rule '{orchestratedRule?.RuleAlias}' not set.");
                    return false;
                }

                // Reached only when the module is set, so the message quotes the blank alias
                // itself.
                if (string.IsNullOrWhiteSpace(orchestratedRule?.RuleAlias))
                {
                    error = new ValidationFinding(ValidationFindingType.Error, Name, $"Alias for orchestrated rule '{orchestratedRule?.RuleAlias}' not set.");
                    return false;
                }
                    
                // Keys are compared by exact string equality; a null module list yields null, and
                // a key matching in more than one list makes each matching module searched below.
                IPropertyBasedModule propertyBasedModule = propBasedModules?.FirstOrDefault(m => m?.Key == orchestratedRule.RuleModule);
                ITriggerBasedModule triggerBasedModule = trigBasedModules?.FirstOrDefault(m => m?.Key == orchestratedRule.RuleModule);
                IFileBasedModule fileBasedModule = fileBasedModules?.FirstOrDefault(m => m?.Key == orchestratedRule.RuleModule);
                if (propertyBasedModule == null && triggerBasedModule == null && fileBasedModule == null)
                {
                    error = new ValidationFinding(ValidationFindingType.Error, Name, $"Unrecognized module '{orchestratedRule.RuleModule}' for orchestrated rule '{orchestratedRule.RuleAlias}'.");
                    return false;
                }
                    
                // Each lookup keeps every rule whose Alias equals RuleAlias so the Count checks
                // below can detect duplicates; a module absent from its list leaves the result
                // null.
                List<PropertyBasedRule> pbrs = propertyBasedModule?.GetOrchestratedRules()?
                    .Where(a => a?.Alias == orchestratedRule.RuleAlias).ToList();
                        
                List<TriggerBasedRule> tbrs = triggerBasedModule?.GetOrchestratedRules()?
                    .Where(a => a?.Alias == orchestratedRule.RuleAlias).ToList();
                        
                List<FileBasedRule> fbrs = fileBasedModule?.GetOrchestratedRules()?
                    .Where(a => a?.Alias == orchestratedRule.RuleAlias).ToList();

                // Example: a module found only among property-based modules, with no rule aliased
                // 'A', gives pbrs empty and tbrs and fbrs null, so this error is returned.
                if ((pbrs == null || !pbrs.Any()) && (tbrs == null || !tbrs.Any()) && (fbrs == null || !fbrs.Any()))
                {
                    error = new ValidationFinding(ValidationFindingType.Error, Name, $"No orchestrated rule with alias '{orchestratedRule.RuleAlias}' exists in '{orchestratedRule.RuleModule}' module.");
                    return false;
                }

                // Duplicates are counted per module kind only: one match in a property-based
                // module and one in a trigger-based module with the same key passes, while two
                // matches of the same kind fail.
                if ((pbrs != null && pbrs.Count > 1) || (tbrs != null && tbrs.Count > 1) || (fbrs?.Count > 1))
                {
                    error = new ValidationFinding(ValidationFindingType.Error, Name, $"Multiple rules with alias '{orchestratedRule.RuleAlias}' exist in '{orchestratedRule.RuleModule}' module.");
                    return false;
                }
            }

            error = null;
            return true;
        }

        /// <summary>
        /// Returns true if any rule in either list has a RuleModule equal to the key of a given
        /// file-based module; with both lists empty the result is false.
        /// </summary>
        public bool ContainsFileBased(IEnumerable<IFileBasedModule> fileBasedModules)
        {
            // The Select is deferred, so each Contains call enumerates fileBasedModules again.
            var ruleModules = fileBasedModules.Select(t => t.Key);
            if (ExecuteWhenConditionsTrue.Any(t => ruleModules.Contains(t.RuleModule)) || ExecuteWhenConditionsFalse.Any(t => ruleModules.Contains(t.RuleModule)))
                return true;

            return false;
        }
    }
}
