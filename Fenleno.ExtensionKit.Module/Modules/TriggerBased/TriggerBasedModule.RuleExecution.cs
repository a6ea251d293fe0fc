using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.Domain.Dashboards;
using MFiles.VAF.Configuration.Logging;
using MFiles.VAF.Core;
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Logging;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Dashboards;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.LogEvents;
using Fenleno.ExtensionKit.Common.OperationExecution;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
	public abstract partial class TriggerBasedModule<C, G, R, A> : BaseModule<C, A>, ITriggerBasedModule
		where C : TriggerBasedModuleConfig<G, R, A>
		where G : RuleGroup<R>
		where R : TriggerBasedRule
		where A : AdvancedModuleSettings, new()
	{
		/// <summary>
		/// Method to execute in-line in the event handler.
		/// </summary>
		/// <param name="obj">The object being modified, added or removed.</param>
		/// <param name="rules">The rules to be executed for this object/</param>
		/// <param name="currentUserID">The current user ID, -1 if no user.</param>
		/// <param name="eventType">The type of the event.</param>
		protected virtual void ExecuteInEventHandler(ObjVerEx obj,
			IEnumerable<(R Rule, TriggerMatchType MatchType)> rules, int currentUserID, MFEventHandlerType eventType)
		{
			if (!Enabled || obj == null || rules == null)
				return;

			// Materialised once so the sequence is not enumerated again for the empty check, the
			// log scope, the loop and the error handler.
			var rulesToExecute = rules.ToList();
			if (!rulesToExecute.Any())
				return;

			// Seeded with the first rule so the error scope has a name even if the failure happens
			// before the loop sets it.
			string ruleName = rulesToExecute.Select(r => r.Rule)
				.FirstOrDefault()?.Name;

			using var moduleKeyScope = NLog.ScopeContext.PushProperty("ModuleKey", Key);
			using var moduleNameScope = NLog.ScopeContext.PushProperty("ModuleName", Name);
			using var rulesScope = NLog.ScopeContext.PushProperty("Rules", rulesToExecute.Select(r => r.Rule?.Name));
			using var op = new Operation(Log,
				$"Executing {Name} event handler action for object {obj.TryGetObjIDString()}, version {obj.TryGetObjVerString()}", LogLevel.Debug, LogLevel.Trace);

			// Check if the module is enabled.
			if (!Enabled)
			{
				op?.Complete();
				return;
			}

			try
			{
				// Check rules.
				foreach (var r in rulesToExecute)
				{
					ruleName = r.Rule?.Name;
					using var opRule = new Operation(Log,
						$"Execution of rule for object {obj.TryGetObjIDString()}, version {obj.TryGetObjVerString()}", LogLevel.Debug, LogLevel.Trace);
					// Narrows the "Rules" scope from the whole batch to the current rule for the
					// log entries written while it runs.
					using var rulesRuleScope = NLog.ScopeContext.PushProperty("Rules", new[] { ruleName });
					using var businessCriticalRuleScope = NLog.ScopeContext.PushProperty("BusinessCritical", r.Rule?.BusinessCritical);

					try
					{
						Log.Trace("Checking if object {Obj}, version {ObjVer} satisfies conditions.",
							obj.TryGetObjIDString(), obj.Version);

						// Objects that do not satisfy this rule's vault search are skipped
						// silently; the rule's operation is then disposed without being completed.
						if (!VaultSearchMatches(r.Rule, obj, out ObjVerEx vaultSearchObject))
							continue;

						Log.Trace("Object {Obj}, version {ObjVer} satisfies conditions.",
							obj.TryGetObjIDString(), obj.TryGetObjVerString());

						ExecuteAndCommitLogic(obj, vaultSearchObject, r.Rule, r.MatchType,
							Fenleno.ExtensionKit.Common.ExecutionContext.EventHandler, eventType, currentUserID);

						opRule?.Complete();
					}
					catch (Exception ex)
					{
						// A rule set to throw aborts the remaining rules and escalates to the
						// outer handler; any other behaviour logs a warning and moves on to the
						// next rule.
						if (r.Rule is { ErrorHandlingBehaviour: ErrorHandlingBehaviour.Stop })
							throw;

						Log.Warn(ex, "Error occurred executing rule on source {Obj}, version {ObjVer}.",
							obj.TryGetObjIDString(), obj.TryGetObjVerString());
					}
				}
			}
			catch (Exception exception)
			{
				// Rethrows when any rule in the batch demands it, even one that never ran because
				// an earlier rule failed; otherwise the error is logged and the outer operation is
				// left incomplete.
				if (rulesToExecute.Any(r => r.Rule is { ErrorHandlingBehaviour: ErrorHandlingBehaviour.Stop }))
					throw;

				// ruleName holds the last rule reached in the loop, so the scope names the rule
				// that was running when the error escaped.
				using var rulesErrorScope = NLog.ScopeContext.PushProperty("Rules", new[] { ruleName });
				Log.Warn(exception, "Error on source object {Obj}, version {ObjVer}.",
					obj.TryGetObjIDString(), obj.TryGetObjVerString());
				return;
			}

			op?.Complete();
		}

		/// <summary>
		/// Executes the rule on demand.
		/// </summary>
		/// <param name="rule">The rule to execute.</param>
		/// <param name="permanentVault">The vault connection for execution.</param>
		/// <param name="cancelFunction">Cancel function to check if the operation is cancelled.</param>
		private void ExecuteRuleOnDemand(R rule, Vault permanentVault,
			Func<R, bool> cancelFunction = null)
		{
			if (permanentVault == null || rule is not { Enabled: true })
				return;

			using var moduleKeyScope = NLog.ScopeContext.PushProperty("ModuleKey", Key);
			using var moduleNameScope = NLog.ScopeContext.PushProperty("ModuleName", Name);
			using var rulesScope = NLog.ScopeContext.PushProperty("Rules", new[] { rule.Name });
			using var op = new Operation(Log,
				"Executing rule on-demand", LogLevel.Debug, LogLevel.Trace);

			Log.Trace("Executing rule on-demand.");

			// Cancel function
			if (IsCanceled(rule,
				cancelFunction))
			{
				op?.Cancel();
				return;
			}

			Log.Trace("Getting objects that match rule conditions.");
			var objects = TryGetMatchingObjects(rule, permanentVault, null, default)?.ToList();
			// Checked again after the search, because collecting matching objects can take long
			// enough for a cancel request to arrive.
			if (IsCanceled(rule, cancelFunction))
			{
				Log.Info("Rule execution canceled.");
				op?.Cancel();
				return;
			}

			if (objects != null && objects.Any())
				ExecuteOnDemandOnSourceObjects(rule, permanentVault, cancelFunction, objects, op);
			else if (AllowExecutionWithoutSource)
			{
				// With no matching source objects, the rule still runs once with no source and no
				// search result, but only when the module permits execution without a source.
				ExecuteAndCommitInTransactionWithRetry(rule, permanentVault);
				op?.Complete();
			}
		}

		/// <summary>
		/// Executing an on demand execution extracted in another method.
		/// </summary>
		/// <param name="rule">The rule to execute on.</param>
		/// <param name="permanentVault">The vault connection for operations.</param>
		/// <param name="cancelFunction">The cancel function to check if execution is cancelled.</param>
		/// <param name="objects">The objects list to execute on.</param>
		/// <param name="op">The operation object.</param>
		private void ExecuteOnDemandOnSourceObjects(R rule,
			Vault permanentVault, Func<R, bool> cancelFunction, List<(ObjVerEx TriggerObject, ObjVerEx SourceObject)> objects,
			Operation op)
		{
			objects ??= new List<(ObjVerEx TriggerObject, ObjVerEx SourceObject)>();

			// The tracker is built from the trigger objects, so results are recorded against the
			// trigger object rather than the search result.
			var operationExecution = new ObjectBasedExecution(
				objects.Select(o => o.TriggerObject), "Execution", "object");

			Log.Info(
				"Rule will be executed in {ObjectsForRuleExecutionCount} objects.",
				objects.Count);
			foreach (var (obj, searchResult) in objects)
			{
				// Cancel function
				if (IsCanceled(rule,
					cancelFunction))
				{
					Log.Info("Rule execution canceled.");
					// Results gathered so far are still logged, so a cancelled run reports which
					// objects were processed.
					operationExecution.LogObjectOperationResults();
					op?.Cancel();
					return;
				}

				// Each object runs in its own retried transaction, so a failure on one object does
				// not roll back the others.
				var operationResult = ExecuteAndCommitInTransactionWithRetry(rule, permanentVault, obj,
					searchResult, Fenleno.ExtensionKit.Common.ExecutionContext.MFiles);
				operationExecution.SetObjectOperationResult(obj,
					operationResult.OperationResult);
			}

			operationExecution.LogObjectOperationResults();

			op?.Complete();
		}

		/// <summary>
		/// Executes the rule inside transaction.
		/// </summary>
		/// <param name="rule">The rule to execute.</param>
		/// <param name="permanentVault">The vault connection.</param>
		/// <param name="source">The trigger object.</param>
		/// <param name="searchResult">The vault search object.</param>
		/// <param name="executionContext">The execution context rule was ran in.</param>
		/// <returns>The operation result object.</returns>
		private OperationResultObject ExecuteAndCommitInTransactionWithRetry(R rule,
			Vault permanentVault, ObjVerEx source = null, ObjVerEx searchResult = null,
			Fenleno.ExtensionKit.Common.ExecutionContext executionContext = 0)
		{
			// The source object ID is passed to the retry for identification; it is null for a run
			// without a source.
			return Retry(source?.ObjID, () => ExecuteAndCommitInTransaction(rule, permanentVault, source, searchResult,
				executionContext));
		}
	}
}
