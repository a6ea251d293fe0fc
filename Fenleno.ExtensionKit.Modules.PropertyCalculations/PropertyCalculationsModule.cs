using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Functions;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Config;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Triggers;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using TriggerMatchType = Fenleno.ExtensionKit.Common.Config.Common.TriggerMatchType;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations
{
	/// <summary>
	/// Computes property values on target objects from the properties of related child objects or
	/// from search results, driven by configured rules. On object deletion, rule runs are queued as
	/// background tasks.
	/// </summary>
	public class PropertyCalculationsModule :
		TriggerBasedModuleHybrid<Config.Configuration, PropertyCalculationRuleGroup, PropertyCalculationRule, Common.Config.Common.AdvancedModuleSettings>
	{

		public override ushort EventId => 8040;

		public override string Key => "CalculatedProperties";

		public override string Name => "Property Calculations";

		public override string Description => "Define rules for advanced properties calculations.";

		public PropertyCalculationsModule(IApplicationLicense license, Config.Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
		{}

		/// <summary>
		/// Handles the deletion of an object by queueing the execution of the affected rules on the related targets.
		/// </summary>
		/// <param name="taskManager">The task manager</param>
		/// <param name="vault">The vault reference.</param>
		/// <param name="config">The configuration containing the rules.</param>
		/// <param name="source">The deleted object (source).</param>
		/// <param name="transactionID">The transaction ID.</param>
		/// <param name="eventType">The event type.</param>
		public void OnDeleteEventHandler(
			TaskManager taskManager,
			Vault vault,
			Config.Configuration config,
			ObjVerEx source,
			string transactionID,
			MFEventHandlerType eventType)
		{
			// Deletions are ignored when the module is disabled or has no configuration.
			if (!Enabled || null == config)
				return;

			// Rules that are not PropertyCalculationRule become null through the "as" cast.
			// GetRelatedRulesTargets skips those null entries.
			var rules = config.Rules.FilterEventBasedRules()?.Select(r => r as PropertyCalculationRule).ToList();

			// No rules to run.
			if (null == rules || !rules.Any())
				return;

			IEnumerable<ObjVer> targets = GetRelatedRulesTargets(source, rules);
			foreach (ObjVer target in targets ?? new ObjVer[0])
			{
				// Matching depends only on the deleted source, the transaction and the event type,
				// so every target receives the same set of rules.
				var affectedRules = config.Rules?.FilterEventBasedRules()?.Where(r => SourceMatches(r, source, transactionID, eventType) != TriggerMatchType.None)?.Select(r => r as PropertyCalculationRule)?.ToList();

				// No rules to run.
				if (null == affectedRules || !affectedRules.Any())
					return;

				// The directive carries each rule name paired with its match type, so the
				// background execution can reproduce how the source matched.
				var affectedRulesWithTypes = affectedRules.Select(r => (r.Name, SourceMatches(r, source, transactionID, eventType)))?.Where(t => t.Item2 != TriggerMatchType.None)?.ToList() ?? new List<(string Name, TriggerMatchType MatchType)>();

				// Queue a task to do the affected rules execution in background.
				string taskId = taskManager?.AddTask(
					vault,
					"Fenleno.ExtensionKit.VAF.VaultApplication.Rules",
					"ExecuteRuleTransaction",
					new ExecuteRuleTaskDirective(target?.ObjID, Key, affectedRulesWithTypes)
					);

				Logger.Trace(
					"Queued {TaskType} task {TaskID} for background rules execution on object {Obj} in queue {TaskQueueId}.",
					"ExecuteRuleTransaction",
					taskId,
					source.TryGetObjIDString(),
					"Fenleno.ExtensionKit.VAF.VaultApplication.Rules");
			}
		}

		/// <summary>
		/// Gets the rule execution operation.
		/// </summary>
		/// <param name="triggerObj">The object triggering the rule.</param>
		/// <param name="vaultSearch">The search Used in the rule.</param>
		/// <param name="rule">The rule to be executed.</param>
		/// <param name="matchType">How the object matched the rule's trigger.</param>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="currentUserID">The user ID of the current user.</param>
		/// <returns>The uncommitted modifications of the rule.</returns>
		protected override UncommittedRuleModifications ExecuteRuleInMemory(
			ObjVerEx triggerObj,
			ObjVerEx vaultSearch,
			PropertyCalculationRule rule,
			TriggerMatchType matchType,
			ExecutionContext executionContext,
			int currentUserID = -1)
		{
			using (ScopeContext.PushProperty("Rules", new[] { rule?.Name }))
			using (ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
			{
				// The result is created before the guard clauses, so callers always get a non-null
				// object that carries the rule and the object IDs, even when it holds no
				// modifications.
				var result = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID);

				// The "ExecuteAndCommit" extension method (on-demand runs) and the orchestrator hand the object
				// over as Source: work out from the object whether it is a parent/single object or a child.
				if (matchType == TriggerMatchType.Source)
					matchType = GetMatchType(rule, triggerObj);

				if (null == triggerObj || null == rule || !rule.Enabled || matchType == TriggerMatchType.None)
					return result;

				UncommittedModification calculatedModification = null;
				// TriggerMatchType is treated as a flag set. Any value that includes Target
				// calculates directly on the trigger object.
				if ((matchType & TriggerMatchType.Target) != 0)
				{
					calculatedModification = CalculateWhenTargetMatched(rule, triggerObj, vaultSearch);
					if (null != calculatedModification)
						result.Modifications.Add(calculatedModification);
				}

				// This is an equality test, not a flag test. A match type that combines
				// Child with other flags does not take the child path, while Target
				// is tested bitwise above.
				if (matchType == TriggerMatchType.Child)
				{
					IEnumerable<UncommittedModification> calculatedChildrenModifications = CalculateWhenChildMatched(rule, triggerObj, vaultSearch);
					List<UncommittedModification> childrenResults = calculatedChildrenModifications?.ToList();
					if (null != childrenResults && childrenResults.Any())
						result.Modifications.AddRange(childrenResults);
				}
				
				return result;
			}
		}

		/// <summary>
		/// Gets the types of match that this object has against the specified rule's trigger.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <param name="source">The object.</param>
		/// <param name="transactionID">The transaction ID.</param>
		/// <param name="eventType">The event type.</param>
		/// <returns>The match type.</returns>
		protected override TriggerMatchType SourceMatches(
			TriggerBasedRule rule,
			ObjVerEx source,
			string transactionID,
			MFEventHandlerType eventType)
		{
			using (ScopeContext.PushProperty("Rules", new[] { rule?.Name }))
			using (ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
			using (ScopeContext.PushProperty("ModuleName", Name))
			{
				Logger.Trace("Checking if object {Obj}, version {ObjVer}, matches rule source conditions", source.TryGetObjIDString(), source.TryGetObjVerString());
				TriggerMatchType matchType = TriggerMatchType.None;

				if (null != rule && rule.Enabled && null != source)
				{
					if (rule is PropertyCalculationRule r)
					{
						// GetMatchType already catches its own errors and returns None. This outer
						// catch keeps SourceMatches from throwing even if that changes.
						try
						{
							matchType = GetMatchType(r, source);
						}
						catch(Exception ex)
						{
							Logger.Trace(ex, "Error checking source for rule.");
						}
					}
				}

				Logger.Trace(
					matchType != TriggerMatchType.None ? "Object {Obj}, version {ObjVer} matches rule source conditions" : "Object {Obj}, version {ObjVer} does not match rule source conditions",
					source.TryGetObjIDString(), source.TryGetObjVerString());

				return matchType;
			}
		}

		/// <summary>
		/// A single static logger shared by all instances. Rule name, business-critical flag and
		/// module name are attached through the scope context.
		/// </summary>
		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Gets the types of match that the object has against the rule's trigger.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <param name="source">The source object.</param>
		/// <returns>The target types.</returns>
		private static TriggerMatchType GetMatchType(
			PropertyCalculationRule rule,
			ObjVerEx source)
		{
			try
			{
				var trigger = TriggersFactory.CreateTrigger(rule);

				// A rule whose trigger cannot be created, or that has no trigger, never matches. A parent or
				// single-object match calculates on the object itself (Target); a child match recalculates its parents.
				var match = trigger?.MatchesSource(rule, source);
				return match == Triggers.TriggerMatchType.Child ? TriggerMatchType.Child : match == Triggers.TriggerMatchType.Parent || match == Triggers.TriggerMatchType.Single ? TriggerMatchType.Target : TriggerMatchType.None;
			}
			catch(Exception ex)
			{
				// Trigger errors are swallowed and reported as no match, so one misconfigured rule
				// cannot stop the processing of an event.
				Logger.Warn(ex, "Error checking trigger for rule. " + ex.Message);
				return TriggerMatchType.None;
			}
		}

		/// <summary>
		/// Gets the target objects related to an object.
		/// </summary>
		/// <param name="obj">The related object.</param>
		/// <param name="rules">List of rules to check.</param>
		/// <returns>The list of targets.</returns>
		private static IEnumerable<ObjVer> GetRelatedRulesTargets(
			ObjVerEx obj,
			IEnumerable<PropertyCalculationRule> rules)
		{
			Dictionary<string, ObjVer> result = new Dictionary<string, ObjVer>();
			foreach (PropertyCalculationRule rule in rules ?? new PropertyCalculationRule[0])
			{
				if (null == rule)
					continue;

				IEnumerable<ObjVerEx> targets = null;
				// A failing search or parent lookup for one rule is logged and skipped, so the
				// other rules still contribute targets.
				try
				{
					// Rules without a configured search produce no targets on delete.
					if (null != rule.Search && rule.Search.Any())
						targets = rule.GetParents(obj, rule.Search.Find(rule.SearchSort, rule.SearchTimeout, obj));
				}
				catch (Exception ex)
				{
					Logger.Warn(ex, "Error getting parents for rule and object {Obj}, version {ObjVer}.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
				}

				foreach (ObjVerEx target in targets ?? new ObjVerEx[0])
				{
					// Targets without a resolvable ObjID string are dropped, because they could
					// not be keyed or queued.
					string objId = target?.TryGetObjIDString();
					if (null != objId)
						result[objId] = target.ObjVer;
				}
			}

			// Targets are keyed by their ObjID string, so an object reached through several rules
			// is returned once. The ObjVer stored is the one from the last rule that found it.
			return result.Values;
		}

		/// <summary>
		/// Gets the modifications resulting of this rule execution when the object is a child that matches the trigger.
		/// We will get the parent(s) and see if the object matches the parent rule definition.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <param name="child">The child.</param>
		/// <param name="vaultSearchResult">The result of the search executed before the rule (using the trigger object as parameter).</param>
		/// <returns>The value if needed, null otherwise.</returns>
		private IEnumerable<UncommittedModification> CalculateWhenChildMatched(
			PropertyCalculationRule rule,
			ObjVerEx child,
			ObjVerEx vaultSearchResult)
		{
			if (null == rule || !rule.Enabled)
				yield break;

			IEnumerable<ObjVerEx> targets = null;

			try
			{
				targets = rule.GetParents(child, vaultSearchResult);
			}
			catch (Exception ex)
			{
				Exception newEx = new Exception("Error getting targets for rule " + rule.Name + " and child " + child?.TryGetObjVerString() + ".", ex);

				// This method is an iterator, so the wrapped exception is not thrown when it is
				// called. It surfaces only when the sequence is enumerated, for example by
				// ToList() in ExecuteRuleInMemory.
				throw newEx;
			}

			if (null == targets)
				yield break;
			
			foreach (ObjVerEx target in targets)
			{
				// Each parent found for the child is calculated independently, and parents that
				// yield no change are omitted.
				UncommittedModification result = Calculate(rule, target, vaultSearchResult);

				if (null != result)
					yield return result;
			}
		}

		/// <summary>
		/// Gets the modifications resulting of this rule execution when the object is a target that matches the trigger.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <param name="target">The target.</param>
		/// <param name="vaultSearchResult">The result of the search executed before the rule (using the trigger object as parameter).</param>
		/// <returns>The value if needed, null otherwise.</returns>
		private UncommittedModification CalculateWhenTargetMatched(
			PropertyCalculationRule rule,
			ObjVerEx target,
			ObjVerEx vaultSearchResult)
		{
			if (null == rule || !rule.Enabled)
				return null;

			return Calculate(rule, target, vaultSearchResult);
		}

		/// <summary>
		/// Gets the modifications resulting of this rule execution when the object is a target that matches the trigger, or
		/// when the object is a child that matches the trigger and we resolve the parent(s) first.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <param name="target">The target.</param>
		/// <param name="vaultSearchResult">The result of the search executed before the rule (using the trigger object as parameter).</param>
		/// <returns>The value if needed, null otherwise.</returns>
		private UncommittedModification Calculate(
			PropertyCalculationRule rule,
			ObjVerEx target,
			ObjVerEx vaultSearchResult)
		{
			using (ScopeContext.PushProperty("ModuleName", Name))
			using (ScopeContext.PushProperty("Rules", new[] { rule?.Name }))
			using (ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
			{
				if (null == rule)
					return null;

				var matchedObj = target;
				// For VaultSearch rules the calculation is written to the object found by the
				// pre-rule search, not to the target passed in.
				if (rule.ParentType == ExecuteOn.VaultSearch)
					matchedObj = vaultSearchResult;

				if (null == matchedObj)
					return null;

				IEnumerable<ObjVerEx> children = null;
				try
				{
					// If child lookup fails, children stays null and the calculation still runs
					// with no child values.
					children = rule.GetChildren(matchedObj);
				}
				catch (Exception ex)
				{
					Logger.Warn(ex, "Error getting children for rule and target {Obj}, version {ObjVer}.", matchedObj.TryGetObjIDString(), matchedObj.TryGetObjVerString());
				}

				List<PropertyValue> calculationPropertyValues = rule.GetCalculationProperties(matchedObj, children)?.ToList() ?? new List<PropertyValue>();

				// With OnlyWhenSourceNotEmpty, nothing is written when every calculated input value
				// is empty. All() is true on an empty list, so a rule whose inputs resolve to no
				// property values is also skipped here.
				if (rule.Update == UpdateOptions.OnlyWhenSourceNotEmpty && calculationPropertyValues.All(p => p.IsEmpty()))
				{
					Logger.Trace("Rule hasn't changed object {Obj}, version {ObjVer}. Calculated value is empty.", matchedObj.TryGetObjIDString(), matchedObj.TryGetObjVerString());
					return null;
				}

				PropertyDef calculationPropertyDef = rule.GetCalculatedPropDef(matchedObj.Vault);
				// Only the first calculation property definition is passed to the function as its
				// base property.
				PropertyDef baseProperty = rule.GetCalculationPropDefs(matchedObj.Vault)?.FirstOrDefault();

				// A missing calculated property definition, or a missing property on the object,
				// is treated as an empty original value.
				PropertyValue originalValue = null != calculationPropertyDef ?
					matchedObj.GetProperty(calculationPropertyDef.ID) ?? new PropertyValue() :
					new PropertyValue();

				// With OnlyWhenTargetEmpty, a target whose calculated property already holds a value
				// is left untouched and no modification is returned.
				if (rule.Update == UpdateOptions.OnlyWhenTargetEmpty && !originalValue.IsEmpty())
				{
					Logger.Trace("Rule hasn't changed object {Obj}, version {ObjVer}. Existing value is not empty.", matchedObj.TryGetObjIDString(), matchedObj.TryGetObjVerString());
					return null;
				}

				IFunction function = rule.GetFunction(matchedObj.Vault);
				// When no function resolves, the result is null, and that null is still passed
				// into the modified-or-deleted check below.
				PropertyValue result = function?.Calculate(calculationPropertyValues.Select(p => p?.TypedValue), baseProperty, calculationPropertyDef, matchedObj.Vault);

				// Check here if this property was modified or deleted in the same
				// transaction. If it was, then don't try to set it. MFiles doesn't allow
				// this operation.
				if (ObjectHelpers.WasAnyPropertyModifiedOrDeleted(
					matchedObj.ObjVer,
					matchedObj.Properties,
					new[] { result },
					null))
				{
					var resulting = new UncommittedModification();
					resulting.ObjectsForUpdate.Add(
						new ObjectForUpdate(
							matchedObj.TryGetObjIDString(),
							new[] { result }
							)
						);
					return resulting;
				}
				return null;
			}
		}
	}
}
