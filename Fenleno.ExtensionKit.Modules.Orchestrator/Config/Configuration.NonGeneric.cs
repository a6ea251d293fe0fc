using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Module;
using Fenleno.ExtensionKit.Module.Config;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Orchestrator.Config
{
	/// <summary>
	/// Module configuration.
	/// </summary>
	[DataContract]
	public class Configuration : TriggerBasedModuleConfig<OrchestratorRuleGroup, OrchestratorRule, Common.Config.Common.AdvancedModuleSettings>
	{
		/// <summary>
		/// Rule groups.
		/// </summary>
		[DataMember(Order = 2, Name = "RuleGroups")]
		[JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
		public override IEnumerable<OrchestratorRuleGroup> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
	}

	/// <summary>
	/// Definition of rules to execute.
	/// </summary>
	[DataContract]
	[JsonConfEditor(NameMember = "RuleAlias")]
	public class OrchestratedRule
	{
		/// <summary>
		/// Module that defines the rule to execute.
		/// </summary>
		[DataMember(Order = 1, Name = "RuleModule")]
		[JsonConfEditor(IsRequired = true, TypeEditor = "options", Options =
			"{selectOptions:[\"Extended property calculations\","
			+ "\"Extended property operations\",\"Extended e-mail notifications\",\"Extended object creation\","
			+ "\"Extended validation\",\"SQL integration\",\"HTTP integration\",\"Extended versioning\","
			+ "\"Extension methods\",\"Extended reporting\"]}",
			HelpText = "Module of rule to execute.")]
		public string RuleModule { get; set; }

		/// <summary>
		/// Alias of rule to execute.
		/// </summary>
		[DataMember( Order = 2, Name = "RuleAlias" )]
		[JsonConfEditor(IsRequired = true, Label="Rule alias", HelpText="Alias of rule to execute.")]
		public string RuleAlias { get; set; }

		/// <summary>
    /// Error handling of the executed rule.
    /// </summary>
		[DataMember( Order = 3, Name = "OnError" )]
		[JsonConfEditor(IsRequired=false, DefaultValue=ErrorHandlingBehaviour.Continue, Label="On error", HelpText="Rule error handling.")]
		public ErrorHandlingBehaviour OnError { get; set; } = ErrorHandlingBehaviour.Continue;

		/// <summary>
    /// Object that the rule will be triggered on.
    /// </summary>
		[DataMember( Order = 4, Name = "RuleSourceType" )]
		[JsonConfEditor(Label="Rule source", DefaultValue=OrchestratedSource.Source, HelpText="Object that the rule will be triggered on. \n - Source: Orchestrator rule source \n - VaultSearch: Orchestrator rule vault search result \n - Specify: Another object. ")]
		public OrchestratedSource RuleSourceType { get; set; }

		/// <summary>
		/// Serch conditions to find objects that the rule will be triggered on.
		/// </summary>
		[DataMember(Order = 5, Name = "ExplicitSource")]
		[JsonConfEditor(IsRequired = false, Label="Rule source object", HelpText="Search conditions to find object that the rule will be triggered on.", Hidden=true, ShowWhen=".parent._children{ .key == 'RuleSourceType' && .value == 'Specify' }")]
		public TriggerSourceObjWithDynamicConditions ExplicitSource { get; set; }

		/// <summary>
		/// Return the object that the rule should be executed on.
		/// </summary>
		/// <param name="source">Source object of orchestrator rule.</param>
		/// <param name="searchResult">Search result of orchestrator rule.</param>
		/// <param name="searchTimeoutInSeconds">Timeout of the search for a specified object.</param>
		public ObjVerEx GetSource( ObjVerEx source, ObjVerEx searchResult, int searchTimeoutInSeconds )
		{
			switch( this.RuleSourceType )
			{
				case OrchestratedSource.Source:
					return source;
				case OrchestratedSource.VaultSearch:
					return searchResult;
				case OrchestratedSource.Specify:
					// With no search conditions configured there is nothing to find, so null is
					// returned rather than an error.
					if( this.ExplicitSource == null ) { return null; }
					// Only the first match is used, even when the conditions match several
					// objects; the search is relative to the orchestrator's source object.
					return this.ExplicitSource.FindFirst( source, searchTimeoutInSeconds );
			}

			// Reached only when the stored value is not one of the three enum members, such as a
			// number written into the JSON by hand.
			throw new ArgumentOutOfRangeException( nameof(RuleSourceType), "Invalid rule source type set in config." );
		}
	}

	/// <summary>
	/// Represents a rule that is a collection of scripts that run whenever a specified event occurs.
	/// </summary>
	[DataContract]
  [JsonConfEditor( NameMember = "Name" )]
  public class OrchestratorRule: TriggerBasedRule
    {
		/// <summary>
		/// Backing field so that a rule without a stored trigger behaves as "ObjectChanged",
		/// matching the editor default.
		/// </summary>
		private string _Trigger = "ObjectChanged";

		/// <summary>
		/// Rule trigger type, to be shown in dropdown.
		/// </summary>
		[DataMember(Order = 10, Name = "Trigger")]
		[JsonConfEditor(IsRequired = false, DefaultValue = "ObjectChanged", Label="Trigger type", HelpText="Type of event that triggers the execution of this rule.", TypeEditor = "options", Options = "{selectOptions:[ { label:\"Object created\", value:\"ObjectCreated\" },{ label:\"Object changed\", value:\"ObjectChanged\" },{ label:\"Object changed state\", value:\"ObjectChangedState\" },{ label:\"Object entered state\", value:\"ObjectEnteredState\" },{ label:\"On comment\", value:\"OnComment\" },{ label:\"Scheduled\", value:\"Scheduled\" },{ label:\"Run once\", value:\"RunOnce\" } ]}")]
		public override string TriggerDropdown { get => _Trigger; set { _Trigger = value; } }

		/// <summary>
		/// Properties to monitor.
		/// </summary>
		[DataMember(Order = 11, Name = "MonitoredProperties")]
		[JsonConfEditor(
			IsRequired = false,
			Hidden = false,
			HideWhen = ".parent._children{ .key == 'Trigger' && .value != 'ObjectChanged' }",
			Label = "Monitored properties",
			ChildName = "Monitored property condition",
			HelpText = "Optional filter by properties on source object whose change triggers rule execution.")]
		public override List<MonitoredPropertyCondition> MonitoredProperties { get; set; }

		/// <summary>
		/// Rule execution mode.
		/// </summary>
		[DataMember(Order = 100, Name = "ExecutionMode")]
		[JsonConfEditor(Label="Execution mode", IsRequired=false, DefaultValue = ExecutionMode.EventHandler, HelpText = "Defines when rule is executed: \n- EventHandler: during object check in. \n- Background: in background, after object has been checked in.")]
		public ExecutionMode ExecutionModeConfig { get; set; }

		/// <summary>
		/// Excluded from serialization so the base property does not write a second member; the
		/// stored value lives in ExecutionModeConfig.
		/// </summary>
		[IgnoreDataMember]
		public override ExecutionMode ExecutionMode => ExecutionModeConfig;

		/// <summary>
		/// Always 0, which is Stop in the local enum; per-step handling comes from each
		/// OrchestratedRule's OnError instead.
		/// </summary>
		[IgnoreDataMember]
		public override Common.Config.Common.Rules.ErrorHandlingBehaviour ErrorHandlingBehaviour { get { return 0; } }
		/// <summary>
		/// Conditions.
		/// </summary>
		[DataMember(Order = 101, Name = nameof(Conditions))]
		[JsonConfEditor(Label = "Orchestration conditions", IsRequired = true)]
		public Conditions Conditions { get; set; }

    /// <summary>
    /// Rules to execute when all Conditions are met.
    /// </summary>
		[DataMember( Order = 102, Name = "ExecuteWhenConditionsTrue" )]
		[JsonConfEditor(IsRequired=false, Label = "Execute when conditions are satisfied", ChildName = "Orchestrated rule", HelpText= "Orchestrated rules to execute when conditions are satisfied.")]
		public IEnumerable<OrchestratedRule> ExecuteWhenConditionsTrue { get; set; } = new List<OrchestratedRule>();

		/// <summary>
    /// Rules to execute when at least one condition is not met.
    /// </summary>
		[DataMember( Order = 103, Name = "ExecuteWhenConditionsFalse" )]
		[JsonConfEditor(IsRequired=false, Label = "Execute when conditions are not satisfied", ChildName = "Orchestrated rule", HelpText= "Orchestrated rules to execute when conditions are not satisfied.")]
		public IEnumerable<OrchestratedRule> ExecuteWhenConditionsFalse { get; set; }  = new List<OrchestratedRule>();

		/// <summary>
		/// Checks that a configured rule reference resolves to exactly one rule in exactly one
		/// known module. Returns false with a finding on the first failing check, in this order:
		/// module set, alias set, module known, alias found, alias unique.
		/// </summary>
		public bool IsValid( OrchestratedRule ruleToExecute, IEnumerable<ITriggerBasedModule> _modules, out ValidationFinding error )
		{
			error = null;

			// The null-conditional also covers a null reference, so every later check can
			// dereference ruleToExecute.
			if( string.IsNullOrWhiteSpace( ruleToExecute?.RuleModule ) )
			{
				error = new ValidationFinding( ValidationFindingType.Error, this.Name, $"Module for orchestrated rule '{ ruleToExecute?.RuleAlias }' not set." );
				return false;
			}

			if( string.IsNullOrWhiteSpace( ruleToExecute.RuleAlias ) )
			{
				// The alias in this message is always blank or whitespace, since that is what
				// triggered it.
				error = new ValidationFinding( ValidationFindingType.Error, this.Name, $"Alias for orchestrated rule '{ ruleToExecute.RuleAlias }' not set." );
				return false;
			}

			// Modules are matched by Name against the editor's option label, so the option strings
			// must stay equal to the module names; the comparison is case-sensitive.
			var module = _modules?.FirstOrDefault(m => m?.Name == ruleToExecute.RuleModule);
			if ( module == null )
			{
				error = new ValidationFinding( ValidationFindingType.Error, this.Name, $"Unrecognized module '{ ruleToExecute.RuleModule }' for orchestrated rule '{ ruleToExecute.RuleAlias }'." );
				return false;
			}

			// A module returning null is treated the same as one returning no rules.
			var foundRules = module.GetOrchestratedRules()?.Where(r => r?.Alias == ruleToExecute.RuleAlias).ToList();
			if ( ( foundRules == null ) || ( !foundRules.Any() ) )
			{
        error = new ValidationFinding( ValidationFindingType.Error, this.Name, $"No orchestrated rule with alias '{ ruleToExecute.RuleAlias }' exists in '{ ruleToExecute.RuleModule }' module." );
				return false;
			}

			// An alias used twice in one module is ambiguous, so the reference is rejected instead
			// of picking one rule.
			if( foundRules.Count > 1 )
			{
				error = new ValidationFinding( ValidationFindingType.Error, this.Name, $"Multiple rules with alias '{ ruleToExecute.RuleAlias }' exist in '{ ruleToExecute.RuleModule }' module.");
				return false;
			}

			return true;
		}
  }

	/// <summary>
	/// Define rule collection.
	/// </summary>
	[DataContract]
	public class OrchestratorRuleGroup : RuleGroup<OrchestratorRule> { }

	/// <summary>
	/// Behaviour when an orchestrated rule fails.
	/// </summary>
	public enum ErrorHandlingBehaviour
	{
		/// <summary>
		/// Explicit values keep serialized numbers stable; 0 is also what
		/// OrchestratorRule.ErrorHandlingBehaviour returns.
		/// </summary>
		Stop = 0,
		Continue = 1
	}
}
