using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Logging;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Extensions;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Module.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Module.Modules.StateBased
{
	/// <summary>
	/// The StateBased module
	/// </summary>
	/// <typeparam name="C"><see cref="StateBasedModuleConfig{R, A}"/></typeparam>
	/// <typeparam name="R"><see cref="StateBasedRule"/></typeparam>
	/// <typeparam name="A"><see cref="AdvancedModuleSettings"/></typeparam>
	public abstract class StateBasedModule<C, R, A> : BaseModule<C, A>, IStateBasedModule
		where C : StateBasedModuleConfig<R, A>
		where R : StateBasedRule
		where A : AdvancedModuleSettings, new()
	{
		private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

		#region CONSTANTS

		/// <summary>
		/// Queue ID for queueing up tasks
		/// </summary>
		protected const string QueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.Rules";

		/// <summary>
		/// The execute rule transaction task type
		/// </summary>
		protected const string ExecuteRuleTransactionTaskType = "ExecuteRuleTransaction";

		/// <summary>
		/// The execute rule no transaction task type
		/// </summary>
		protected const string ExecuteRuleNoTransactionTaskType = "ExecuteRuleNoTransaction";

		#endregion CONSTANTS

		#region PROTECTED

		/// <summary>
		/// Runs an action when rule match.
		/// </summary>
		/// <param name="rule">The matching rule.</param>
		/// <param name="action">The action to run</param>
		/// <param name="objID">The object ID causing the rule to run.</param>
		/// <param name="vault">The vault.</param>
		/// <returns>The new <see cref="ObjVer" /> of the object.</returns>
		protected abstract ObjVer RunAction(R rule, StateActionConfig action, ObjID objID, MFilesAPI.Vault vault);

		#endregion PROTECTED

		/// <summary>
		/// Module constructor.
		/// </summary>
		/// <param name="license">License object provided by the M-Files server.</param>
		/// <param name="config">Module configuration.</param>
		/// <param name="env">The environments configuration.</param>
		/// <param name="vaultApplicationClassName">Name of the vault application class.</param>
		/// <param name="permanentVault">The permanent vault.</param>
		/// <param name="taskManager">The task manager.</param>
		protected StateBasedModule(IApplicationLicense license, C config, EnvironmentsConfiguration env, string vaultApplicationClassName, MFilesAPI.Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
		{
		}

		#region IModuleFunctionality

		/// <summary>
		/// Checks the configuration.
		/// </summary>
		/// <param name="config">The configuration being validated.</param>
		/// <returns>
		/// Enmpty result if there are no errors in the configuration.
		/// </returns>
		public override IEnumerable<ValidationFinding> Validate(C config)
		{
			// A null result from the base validation becomes an empty list, so rule-name findings
			// are still added.
			var findings = (base.Validate(config)?.ToList()) ?? new List<ValidationFinding>();
			
			foreach (var finding in ValidateRuleNamesUnique(config) ?? new List<ValidationFinding>())
			{
				findings.Add(finding);
			}

			return findings;
		}

		/// <summary>
		/// Each rules must have unique names in the module.
		/// </summary>
		/// <param name="config">The configuration.</param>
		/// <returns>IEnumerable of ValidationFindings</returns>
		private IEnumerable<ValidationFinding> ValidateRuleNamesUnique(C config)
		{
			// The comparison is ordinal and case-sensitive, so "Rule" and "rule" count as
			// different names.
			var names = new HashSet<string>();

			foreach (var rule in config?.Rules ?? new List<R>())
			{
				// Null rules and rules with empty names are skipped and never reported as
				// duplicates.
				if (rule == null || string.IsNullOrEmpty(rule.Name))
				{
					continue;
				}

				// Only the second and later copies are reported; three rules named "A" give two
				// errors.
				if (names.Contains(rule.Name))
				{
					yield return new ValidationFinding(ValidationFindingType.Error, rule.Name, $"Rule name '{rule.Name}' is not unique in {Name} module.");
					continue;
				}

				names.Add(rule.Name);
			}
		}

		#endregion IModuleFunctionality

		#region IStateBasedModule

		/// <summary>
		/// Runs the state actions of the rules queued by the event handler (called by the task processors).
		/// </summary>
		public void ExecuteInBackground(ObjID objID, MFilesAPI.Vault vault, IEnumerable<StateBasedRule> rules, int currentStateID)
		{
			if (!Enabled) return;
			ExecuteRules(rules?.OfType<R>(), objID, vault, currentStateID);
		}

		/// <summary>
		/// Get all configured rules for an object state.
		/// </summary>
		/// <param name="obj">State of the object.</param>
		/// <returns>
		/// All rules configured for the State it is entering or <see langword="null" />
		/// </returns>
		public IEnumerable<R> GetConfiguredRules(ObjVerEx obj)
		{
			// The result is null, not empty, when the module is disabled or the object is not
			// entering a state; callers must check for null.
			if (!Enabled || obj?.IsEnteringState != true)
			{
				return null;
			}

			// The Where is lazy, so Matches runs each time the result is enumerated.
			return ((StateBasedModuleConfig<R, A>)Config)?.Rules?.Where(r => r != null && r.Matches(obj));
		}

		/// <summary>
		/// Get all configured rules for a vault object state.
		/// </summary>
		/// <param name="stateID">The state identifier.</param>
		/// <param name="ruleNames">The rule names.</param>
		/// <returns></returns>
		public IEnumerable<R> GetConfiguredRules(int stateID, IEnumerable<string> ruleNames)
		{
			if (!Enabled || ruleNames == null)
			{
				return null;
			}

			var ruleList = new List<R>();
			// Each requested name adds every rule with that name, so a duplicated name in
			// ruleNames adds its rules twice.
			var requestedRuleNames = ruleNames.ToList();
			foreach (var ruleName in requestedRuleNames)
			{
				var rulesWithId = ((StateBasedModuleConfig<R, A>)Config)?.Rules?.Where(r => r != null && r.Name == ruleName);
				if (rulesWithId != null)
				{
					ruleList.AddRange(rulesWithId);
				}
			}

			// Only rules whose workflow state equals stateID are kept; rules with no WorkflowState
			// are dropped.
			return ruleList.Where(r => r != null && r.WorkflowState?.ID == stateID);

		}
		#endregion IStateBasedModule

		/// <summary>
		/// Get the rules.
		/// </summary>
		/// <param name="ruleNames"></param>
		/// <returns></returns>
		public IEnumerable<R> GetRules(IEnumerable<string> ruleNames)
		{
			if (!Enabled || ruleNames == null)
			{
				return null;
			}

			// ToList is used so the match is taken once against the current Config.
			return ((StateBasedModuleConfig<R, A>)Config)?.Rules?.Where(r => r != null && ruleNames.Contains(r.Name)).ToList();
		}

		/// <summary>
		/// Gets the backgroud rules.
		/// </summary>
		/// <param name="rules">The rules.</param>
		/// <returns></returns>
		public IEnumerable<R> GetBackgroundTransactionalRules(IEnumerable<(string Rule, TriggerMatchType TriggerMatchType)> rules)
		{
			if (!Enabled || rules == null)
			{
				return null;
			}

			// Only rule names are passed on; the trigger match types are dropped and play no part
			// in the filtering.
			var ruleNames = rules.Select(r => r.Rule).ToList();
			var existingRules = GetRules(ruleNames);

			if (existingRules == null)
			{
				return null;
			}
			else
			{
				return existingRules.Where(r => r != null && r.ExecutionMode == ExecutionMode.BackgroundTransaction);
			}
		}

		/// <summary>
		/// Gets the non-transational rules.
		/// </summary>
		/// <param name="rules">The rules.</param>
		/// <returns></returns>
		public IEnumerable<R> GetBackgroundNonTransactionalRules(IEnumerable<(string Rule, TriggerMatchType TriggerMatchType)> rules)
		{
			if (!Enabled || rules == null)
			{
				return null;
			}

			var ruleNames = rules.Select(r => r.Rule).ToList();
			var existingRules = GetRules(ruleNames);

			if (existingRules == null)
			{
				return null;
			}
			else
			{
				return existingRules.Where(r => r != null && r.ExecutionMode == ExecutionMode.Background);
			}
		}

		/// <summary>
		/// Runs from Event Handler.
		/// </summary>
		/// <param name="permanentVault">The permanent vault.</param>
		/// <param name="config">The module configuration.</param>
		/// <param name="rules">The rules to evaluate.</param>
		/// <param name="source">The source <see cref="ObjVerEx" /> that triggered the event handler.</param>
		/// <param name="currentUserID">The current user ID.</param>
		/// <param name="transactionID">The transaction ID.</param>
		/// <param name="eventType">Type of the event.</param>
		public virtual void EventHandler(MFilesAPI.Vault permanentVault, C config, IEnumerable<R> rules, ObjVerEx source, int currentUserID, string transactionID, MFEventHandlerType eventType)
		{
			// Events for an object that is not entering a state are ignored, as is everything
			// while the module is disabled.
			if (!Enabled || source == null || !source.IsEnteringState)
			{
				return;
			}

			// Rules are filtered here by enabled flag, match and current workflow state; if rules
			// is null, rulesList stays null and the Select calls below throw, so callers pass a
			// non-null sequence.
			var rulesList = rules?.Where(rr => rr != null && rr.Enabled && rr.Matches(source) && rr.WorkflowState?.ID == source.State).ToList();

			//Execute in event handler
			ExecuteInEventHandler(source, rulesList);

			//Execute in background
			if (eventType != MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)
			{
				//Execute non-transactional actions in background
				QueueNonTransactionalBgTasks(source, rulesList.Select(r => (r, TriggerMatchType.Source)));

				//Execute transactional actions in background
				QueueTransactionalBgTasks(source, rulesList.Select(r => (r, TriggerMatchType.Source)));
			}
		}

		/// <summary>
		/// Queues the non transactional background tasks.
		/// </summary>
		/// <param name="source">The object.</param>
		/// <param name="rules">The rules.</param>
		private void QueueNonTransactionalBgTasks(ObjVerEx source, IEnumerable<(R, TriggerMatchType)> rules)
		{
			if (source == null)
			{
				return;
			}

			// The rule is read through StateBasedRule so ExecutionMode can be checked for any R; a
			// null rule yields a null mode and is dropped. A null input becomes an empty list, so
			// nothing is queued.
			var nonTransactionalRules = (rules?.Where(r => r.Item1?.ExecutionMode == ExecutionMode.Background)?.ToList()) ?? new List<(R, TriggerMatchType)>();
			Log.Trace("There are {RuleCnt} non-transactional background rules to execute on source {Obj}: {Rules}.", nonTransactionalRules.Count, source.TryGetObjIDString(), nonTransactionalRules.Select(r => r.Item1?.Name));

			if (!nonTransactionalRules.Any())
			{
				return;
			}

			// All non-transactional rules for one object go into a single task, so one directive
			// carries every rule name with its trigger match type. If TaskManager is null, no task
			// is added and taskId is logged as null.
			var taskId = TaskManager?.AddTask(
				source.Vault,                                                        // Vault
				QueueId,                                                             // Queue ID
				ExecuteRuleNoTransactionTaskType,                                    // Task Type
				new ExecuteRuleTaskDirective(                                        // Directive
					source.ObjVer?.ObjID,
					Key,                                                             // Module key
					nonTransactionalRules.Select(r => (r.Item1?.Name, r.Item2)))                   // Rules to execute
				{ SourceObjStateId = source.State == -1 ? 0 : source.State },
				null);                                                               // No date
			Log.Trace("Queued {TaskType} task {TaskID} for non transactional background rules execution on object {Obj} in queue {TaskQueueId}.", ExecuteRuleNoTransactionTaskType, taskId, source.TryGetObjIDString(), QueueId);
		}

		/// <summary>
		/// Queues the transactional background task.
		/// </summary>
		/// <param name="source">The object.</param>
		/// <param name="rules">The rules.</param>
		private void QueueTransactionalBgTasks(ObjVerEx source, IEnumerable<(R, TriggerMatchType)> rules)
		{
			if (source == null)
			{
				return;
			}

			var transactionalRules = (rules?.Where(r => r.Item1?.ExecutionMode == ExecutionMode.BackgroundTransaction)?.ToList()) ?? new List<(R, TriggerMatchType)>();
			Log.Trace("There are {RuleCnt} transactional background rules to execute on source {Obj}: {Rules}.", transactionalRules.Count, source.TryGetObjIDString(), transactionalRules.Select(r => r.Item1?.Name));

			if (!transactionalRules.Any())
			{
				return;
			}

			// Transactional rules get a separate task type from non-transactional ones, so the two
			// groups are queued as two tasks even when both come from the same event.
			var taskId = TaskManager?.AddTask(
				source.Vault,                                                        // Vault
				QueueId,                                                             // Queue ID
				ExecuteRuleTransactionTaskType,                                      // Task Type
				new ExecuteRuleTaskDirective(                                        // Directive
					source.ObjVer?.ObjID,
					Key,                                                             // Module key
					transactionalRules.Select(r => (r.Item1?.Name, r.Item2)))                    // Rules to execute
				{ SourceObjStateId = source.State == -1 ? 0 : source.State },
				null);                                                               // No date
			Log.Trace("Queued {TaskType} task {TaskID} for transactional background rules execution on object {Obj} in queue {TaskQueueId}.", ExecuteRuleTransactionTaskType, taskId, source.TryGetObjIDString(), QueueId);
		}

		/// <summary>
		/// Executes the in event handler on object with State.
		/// </summary>
		/// <param name="obj">The object to execute in event handler.</param>
		/// <param name="rules">The rules to execute.</param>
		private void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<R> rules)
		{
			if (!Enabled || obj == null || rules == null)
			{
				return;
			}

			// Only InEventHandler rules run synchronously here; background modes are left for the
			// queueing methods, so each rule runs on exactly one path.
			var eventHandlerRules = (rules?.Where(r => r?.ExecutionMode == ExecutionMode.EventHandler)?.ToList());

			if (eventHandlerRules == null || !eventHandlerRules.Any())
			{
				return;
			}

			ExecuteRules(eventHandlerRules, obj.ObjID, obj.Vault, obj.State);
        }

        /// <summary>
        /// Executes the rules.
        /// </summary>
        /// <param name="rules">The rules.</param>
        /// <param name="triggerSource">The trigger source.</param>
        /// <param name="vault">The vault.</param>
		/// <param name="currentStateID">The current state ID.</param>
        private void ExecuteRules(IEnumerable<R> rules, ObjID triggerSource, MFilesAPI.Vault vault, int currentStateID)
        {
            List<R> rulesList;
            if (rules != null)
            {
                rulesList = rules.ToList();
            }
            else
            {
                rulesList = null;
            }
            if (rulesList == null || triggerSource == null)
            {
                return;
            }

            // Each rule has its own try, so a failing rule does not stop later rules for this
            // object; the exception is logged as a warning, not rethrown.
            foreach (var rule in rulesList)
            {
                try
                {
                    ExecuteRule(rule, triggerSource, vault, currentStateID);
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "Error executing rules on object {Obj}.", triggerSource.TryGetObjIDString());
                }
            }
        }

        /// <summary>
        /// Executes the rule.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="triggerSource">The trigger source.</param>
        /// <param name="vault">The vault.</param>
		/// <param name="currentStateID">The current state ID.</param>
        private void ExecuteRule(R rule, ObjID triggerSource, MFilesAPI.Vault vault, int currentStateID)
        {
            // These scope properties tag every log entry written while the rule's actions run, and
            // are popped when the using blocks end.
            using (NLog.ScopeContext.PushProperty("ModuleName", Name))
            using (NLog.ScopeContext.PushProperty("Rules", new[] { rule?.Name }))
            using (NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            using (var operation = new Operation(Log, $"Executing rule state actions for object {triggerSource.TryGetObjIDString()} in state {currentStateID}.", LogLevel.Debug, LogLevel.Trace))
            {
                // A rule that is not a StateBasedRule or has no StateActions runs nothing, but the
                // outer operation still completes.
                foreach (var action in rule?.StateActions ?? new StateActionConfig[0])
                {
                    // Enabled is compared to true, so a null or false flag both skip the action.
                    if (action != null && action.Enabled == true)
                    {
                        using (var actionOperation = new Operation(Log, "Executing state based action", LogLevel.Debug, LogLevel.Trace))
                        {
                            //run the action
                            RunAction(rule, action, triggerSource, vault);
                            // Complete is reached only when RunAction returns, so an exception
                            // leaves the operation uncompleted before it reaches the catch in
                            // ExecuteRules.
                            actionOperation?.Complete();
                        }
                    }
                }

                operation?.Complete();
            }
        }
    }
}
