using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Module
{
	/// <summary>
	/// Defines which transaction model a job runs under.
	/// </summary>
	public enum ExecutionContext
	{
		/// <summary>
		/// Each job runs under the permanent vault session and takes part in its transaction.
		/// </summary>
		Transactional = 0,
		/// <summary>
		/// Each job runs under its own vault session, outside the permanent transaction.
		/// </summary>
		NonTransactional = 1
	}

	/// <summary>
	/// Base contract for every pluggable module. Only the license has a setter method, and only
	/// Audience can be set directly.
	/// </summary>
	public interface IEKModule
	{
		/// <summary>
		/// A ushort keeps the id within 0 to 65535.
		/// </summary>
		ushort EventId { get; }
		string Key { get; }
		string Name { get; }
		string Description { get; }
		bool Enabled { get; }
		/// <summary>
		/// Holds whatever SetLicense assigned last and may be unset until that call.
		/// </summary>
		IApplicationLicense License { get; }
		ModuleStatus Status { get; }
		ModuleAudience Audience { get; set; }
		bool ShowInVafDashboard { get; }
		/// <summary>
		/// The domain commands the module exposes to the extension.
		/// </summary>
		List<CustomDomainCommand> Commands { get; }

		/// <summary>
		/// Called by the extension once the license has been decrypted at runtime.
		/// Implementations should assign the decrypted license to their private backing field.
		/// </summary>
		void SetLicense(IApplicationLicense license);
	}

	/// <summary>
	/// A module bound to its own configuration type. OnConfigUpdate receives both the old and the
	/// new configuration so that implementations can react to what changed.
	/// </summary>
	public interface IEKModule<TConfig, TAdvancedModuleSettings> : IEKModule
		where TConfig : EKModuleConfig<TAdvancedModuleSettings>
		where TAdvancedModuleSettings : AdvancedModuleSettings, new()
	{
		void OnConfigUpdate(Vault vault, TConfig oldConfig, TConfig newConfig, EnvironmentsConfiguration env);
		IEnumerable<ValidationFinding> Validate(TConfig config);
	}

	/// <summary>
	/// Interface for rule-based modules that support configuration validation and rule retrieval for manual execution.
	/// </summary>
	public interface IRuleBasedModule : IEKModule
	{
		/// <summary>
		/// Gets all rules that are configured as RunOnce.
		/// </summary>
		/// <returns>Enumerable of runOnce rules</returns>
		IEnumerable<Rule> GetRunOnceRules();

		/// <summary>
		/// Executes a specific rule on demand for manual execution (e.g., from UI button).
		/// </summary>
		/// <param name="rule">The rule to execute</param>
		/// <param name="permanentVault">The vault connection to use</param>
		void ExecuteRuleOnDemand(Rule rule, Vault permanentVault, Func<Rule, bool> cancelFunction = null);
	}

	/// <summary>
	/// Interface for trigger-based modules that support calculated property updates and their triggers.
	/// </summary>
	public interface ITriggerBasedModule : IRuleBasedModule
	{
		/// <summary>
		/// Gets all rules that are configured as Events-triggered.
		/// </summary>
		/// <returns>Enumerable of events-triggered rules</returns>
		IEnumerable<TriggerBasedRule> GetOrchestratedRules();

		/// <summary>
		/// Gets all rules that are configured as Schedule-triggered.
		/// </summary>
		/// <returns>Enumerable of schedule-triggered rules</returns>
		IEnumerable<TriggerBasedRule> GetScheduledRules();

		/// <summary>
		/// Executes a specific trigger-based rule for manual execution.
		/// </summary>
		/// <param name="triggerObj">The object that triggered the rule (e.g., project, category)</param>
		/// <param name="vaultSearchResult">The objects to process (from vault search)</param>
		/// <param name="rule">The trigger-based rule to execute</param>
		/// <param name="executionContext">Whether the job runs under the permanent (transactional) or a dedicated (non-transactional) vault session</param>
		/// <param name="currentUserID">The current user ID</param>
		void ExecuteTriggerBasedRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, TriggerBasedRule rule, ExecutionContext executionContext, int currentUserID = -1);
	}

	/// <summary>
	/// Interface for modules that support property recalculation.
	/// </summary>
	public interface IPropertyBasedModule
	{
		/// <summary>
		/// Runs on the periodic schedule with the permanent vault, with no cancellation hook.
		/// </summary>
		void RecalculatePeriodic(Vault permanentVault);
		/// <summary>
		/// When cancelFunction is null, the run cannot be cancelled. Otherwise the implementation
		/// decides when to check it.
		/// </summary>
		void RecalculateProperties(Vault permanentVault, Func<bool> cancelFunction = null);
	}
}
