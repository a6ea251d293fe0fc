/*
 * A trigger-based vault module that copies or computes property values between related objects
 * according to configured rules. SourceMatches asks a rule-specific trigger whether a changed
 * object acts as the rule's source or as one of its targets. Target matches are dropped unless the
 * rule allows triggering on target change. ExecuteRuleInMemory then pairs the source with its
 * targets, evaluates each property mapping against them, and returns the resulting property
 * updates as uncommitted modifications. Failures in a single mapping either abort the rule or are
 * logged and skipped, as the rule's error-handling setting decides.
 */
using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFiles.VAF.Core;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Search.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Common.ValueFromQuery;
using Fenleno.ExtensionKit.Common.Config.Common.VaultSearches;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.BaseConfigClasses;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Config;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Exceptions;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Triggers;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Exceptions;
using Fenleno.VAF.Helpers.Extensions;
using TriggerMatchType = Fenleno.ExtensionKit.Common.Config.Common.TriggerMatchType;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations
{
	/// <summary>
	/// Property Operations Module
	/// </summary>
	public class PropertyOperationsModule : TriggerBasedModuleHybrid<Configuration, PropertyOperationsRuleGroup, PropertyOperationsRule, AdvancedModuleSettings>
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		#region Constants

		public override ushort EventId => 8030;

		#endregion

		#region MFiles.VAF.Core.ScriptModuleBase

		/// <summary>
		/// Gets key.
		/// </summary>
		public override string Key => $"CopyProperties";

		/// <summary>
		/// Gets name.
		/// </summary>
		public override string Name => "Property Operations";

		/// <summary>
		/// Gets description.
		/// </summary>
		public override string Description => "Define rules for advanced properties operations.";

		public PropertyOperationsModule(IApplicationLicense license,
			Configuration config,
			EnvironmentsConfiguration env,
			string vaultApplicationClassName,
			MFilesAPI.Vault permanentVault,
			MFiles.VAF.AppTasks.TaskManager taskManager)
			: base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
		{
		}

		#endregion

		/// <summary>
		/// Returns a result that still carries the rule and both object IDs but holds no
		/// modification when the trigger object or rule is missing, the rule is disabled, the match
		/// type is None, or no source can be resolved. Otherwise it adds at most one modification,
		/// and only when that modification creates, deletes or updates at least one object.
		/// </summary>
		protected override UncommittedRuleModifications ExecuteRuleInMemory(MFiles.VAF.Common.ObjVerEx triggerObj, MFiles.VAF.Common.ObjVerEx vaultSearch, PropertyOperationsRule rule, TriggerMatchType matchType, ExecutionContext executionContext, int currentUserID = -1)
		{
			// Puts the rule name and its business-critical flag into the NLog scope, so every log
			// line written inside this block carries them; a null rule gives null values rather
			// than an exception.
			using (NLog.ScopeContext.PushProperty("Rules", new[] { rule?.Name }))
			using (ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
			{
				var toReturn = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID);

				if (triggerObj == null || rule == null || !rule.Enabled)
					return toReturn;

				if (matchType == TriggerMatchType.None)
					return toReturn;
				else if (matchType == TriggerMatchType.Source)
					Logger.Trace("Object {Obj}, version {ObjVer} matches rule conditions as source.", triggerObj.TryGetObjIDString(), triggerObj.TryGetObjVerString());
				else if (matchType == TriggerMatchType.Target)
					Logger.Trace("Object {Obj}, version {ObjVer} matches rule conditions as target.", triggerObj.TryGetObjIDString(), triggerObj.TryGetObjVerString());


				// On a Source match the trigger object is the source and the targets come from the
				// rule's target lookup; on a Target match the source is resolved from the trigger
				// object, which is then the only target.
				GetSourceAndTargets(triggerObj, rule, matchType, out MFiles.VAF.Common.ObjVerEx source, out MFiles.VAF.Common.ObjVerEx[] targets);

				if (source == null)
				{
					// On a Source match the source is the trigger object itself, which was already
					// checked for null, so a missing source is logged only for Target matches.
					if (matchType == TriggerMatchType.Target)
						Logger.Trace("No source object found for rule where object {Obj}, version {ObjVer} is target.", triggerObj.TryGetObjIDString(), triggerObj.TryGetObjVerString());

					return toReturn;
				}


				var mod = GetUncommittedModification(rule, source, vaultSearch, targets);

				if (mod?.ObjectsForCreation?.Any() == true || mod?.ObjectsForDeletion?.Any() == true || mod?.ObjectsForUpdate?.Any() == true)
					toReturn.Modifications?.Add(mod);

				return toReturn;
			}
		}

		/// <summary>
		/// Builds a single modification. In OnSourceObject mode the rule's own mappings are applied
		/// to the source itself, giving at most one update entry. In every other mode each target
		/// is processed with the TargetObj mappings and gets its own entry. Objects with no
		/// accepted values get no entry at all.
		/// </summary>
		private UncommittedModification GetUncommittedModification(PropertyOperationsRule rule, MFiles.VAF.Common.ObjVerEx source, MFiles.VAF.Common.ObjVerEx vaultSearch, MFiles.VAF.Common.ObjVerEx[] targets)
		{
			var mod = new UncommittedModification();

			// The rule is already typed as PropertyOperationsRule, so this case matches any
			// non-null rule, subclasses included; a null rule skips the switch and yields an empty
			// modification.
			switch (rule)
			{
				// True for all children classes
				case PropertyOperationsRule propOpsRule:
					switch (propOpsRule.Mode)
					{
						case PropertyOperations.Config.CopyMode.OnSourceObject:
							// The source is passed as both host and target, so value lookups start
							// from the source and the results are written back onto it.
							var props = GetUpdatedTargetProperties(source, source, vaultSearch, rule, rule.Mappings);

							if (props == null)
								break;

							var propsToUpdate = props.ToList();

							if (propsToUpdate == null)
								break;

							if (!propsToUpdate.Any())
								break;

							mod.ObjectsForUpdate?.Add(new ObjectForUpdate(source.TryGetObjIDString(), updatedProperties: propsToUpdate));
							break;
						default:

							// Null targets are treated as an empty array, so no update entries are
							// produced.
							var sources = targets ?? new MFiles.VAF.Common.ObjVerEx[] { };

							for (var i = 0; i < sources.Length; i++)
							{
								MFiles.VAF.Common.ObjVerEx target = sources[i];

								var updatedList = GetUpdatedTargetProperties(source, target, vaultSearch, rule, rule.TargetObj?.Mappings);

								if (updatedList == null)
									continue;

								if (!updatedList.Any())
									continue;

								mod.ObjectsForUpdate?.Add(new ObjectForUpdate(target.TryGetObjIDString(), updatedProperties: updatedList));
							}

							break;
					}

					break;
			}

			return mod;
		}

		/// <summary>
		/// Only an enabled PropertyOperationsRule with a non-null object is evaluated; every other
		/// rule type or state leaves the result at None, and any exception is logged at trace level
		/// and also leaves None.
		/// </summary>
		protected override TriggerMatchType SourceMatches(TriggerBasedRule rule, MFiles.VAF.Common.ObjVerEx source, string transactionID, MFilesAPI.MFEventHandlerType eventType)
		{
			using (NLog.ScopeContext.PushProperty("ModuleName", this.Name))
			using (NLog.ScopeContext.PushProperty("Rules", new[] { rule?.Name }))
			using (ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
			{
				Logger.Trace("Checking if object {Obj}, version {ObjVer}, matches rule source conditions", source.TryGetObjIDString(), source.TryGetObjVerString());

				var matchType = TriggerMatchType.None;

				// Source
				switch (rule)
				{
					case PropertyOperationsRule propOpsRule when propOpsRule.Enabled && source != null:
						try
						{
							matchType = GetMatchType(propOpsRule, source);

							// A change to a target object re-runs the rule only when
							// TriggerOnTargetChange is set; otherwise the match is discarded.
							if (matchType == TriggerMatchType.Target && !propOpsRule.TriggerOnTargetChange)
								matchType = TriggerMatchType.None;
						}
						catch (Exception ex)
						{
							Logger.Trace(ex, $"Error checking source for rule.");
						}

						break;
				}

				Logger.Trace(matchType != TriggerMatchType.None ? "Object {Obj}, version {ObjVer} matches rule source conditions" : "Object {Obj}, version {ObjVer} does not match rule source conditions", source.TryGetObjIDString(), source.TryGetObjVerString());

				return matchType;
			}
		}

		/// <summary>
		/// The trigger comes from TriggersFactory for this rule. The nullable cast lets a null
		/// trigger fall through to None, and any exception is logged and also gives None, so a
		/// faulty trigger never produces a match.
		/// </summary>
		private TriggerMatchType GetMatchType(PropertyOperationsRule rule, MFiles.VAF.Common.ObjVerEx source)
		{
			try
			{
				var trigger = TriggersFactory.CreateTrigger(rule);

				return (TriggerMatchType?)trigger?.MatchesSource(rule, source) ?? TriggerMatchType.None;
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, "Error checking trigger for rule on object {Obj}, version {ObjVer}.", source?.TryGetObjIDString(), source?.TryGetObjVerString());
				return TriggerMatchType.None;
			}
		}

		/// <summary>
		/// Both outputs start as null, so any match type other than Source or Target leaves no
		/// source and no targets.
		/// </summary>
		private void GetSourceAndTargets(MFiles.VAF.Common.ObjVerEx host, PropertyOperationsRule rule, TriggerMatchType matchType, out MFiles.VAF.Common.ObjVerEx source, out MFiles.VAF.Common.ObjVerEx[] targets)
		{
			source = null;
			targets = null;

			if (matchType == TriggerMatchType.Source)
			{
				source = host;
				targets = GetTargets(source, rule)?.ToArray();
			}

			if (matchType == TriggerMatchType.Target)
			{
				source = rule?.GetSource(host);
				targets = new[] { host };
			}
		}

		/// <summary>
		/// Returns null when the rule, host or target configuration is missing or the rule is
		/// disabled. A failing target lookup is logged and leaves the empty list created below, so
		/// callers get no targets instead of an exception.
		/// </summary>
		private IEnumerable<MFiles.VAF.Common.ObjVerEx> GetTargets(MFiles.VAF.Common.ObjVerEx host, PropertyOperationsRule rule)
		{
			if (rule == null || !rule.Enabled || host == null || rule.TargetObj == null)
				return null;

			var targets = new List<MFiles.VAF.Common.ObjVerEx>();

			try
			{
				targets = rule.GetTargets(host);
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, "Error fetching target objects using for rule on source object {Obj}, version {ObjVer}.", host.TryGetObjIDString(), host.TryGetObjVerString());
			}

			// The null checks cover rule.GetTargets returning null; in that case the count is
			// logged as 0.
			Logger.Trace("Source object {Obj}, version {ObjVer} has {TargetCount} targets: {TargetObjects}.", host.TryGetObjIDString(), host.TryGetObjVerString(), targets?.Count ?? 0, targets?.Select(o => o?.TryGetObjIDString()));

			return targets;
		}

		/// <summary>
		/// For each mapping, collects the value-source objects (from the host, the optional vault
		/// search, static and dynamic filters, and sort), builds the new value for the target, and
		/// keeps it only if the mapping's update behaviour accepts it. Accepted values are set on
		/// the in-memory target immediately, so later mappings in the same list see the target as
		/// already updated. Returns null only when the host or target is null.
		/// </summary>
		private IEnumerable<PropertyValue> GetUpdatedTargetProperties(MFiles.VAF.Common.ObjVerEx host, MFiles.VAF.Common.ObjVerEx target, MFiles.VAF.Common.ObjVerEx vaultSearch, PropertyOperationsRule rule, IEnumerable<PropertySetterWithUpdateBehavior> mappings)
		{
			if (host == null || target == null)
				return null;

			var toReturn = new List<PropertyValue>();

			foreach (PropertySetterWithUpdateBehavior current in mappings ?? new List<PropertySetterWithUpdateBehavior>())
			{
				try
				{
					// A null mapping yields a null source and a null value; ShouldUpdateProperty
					// then returns false for it, so it is skipped.
					var src = current == null
						? null
						: current.ValueFrom.GetObjects(
							host,
							vaultSearch,
							current.ExcludeSourceFromVaultSearchResults,
							current.StaticVaultSearchFilters,
							current.DynamicSearchFilters,
							current.SpecifySearchSort
						);


					PropertyValue val = current?.CreatePropertyValue(src, target);

					if (!ShouldUpdateProperty(current, target, val))
						continue;

					target.SetProperty(val);

					toReturn.Add(val);
				}
				catch (Exception ex)
				{
					// With Stop, the wrapped exception ends the whole rule and propagates out of
					// ExecuteRuleInMemory. With any other setting, the error is logged, values
					// already set stay in place, and the next mapping is processed.
					if (rule?.PropertyErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
						throw new PropertyOperationsRuleException(rule, new Exception($"Error setting property {current?.Property}. Stopping rule execution because property error handling behaviour set to Stop.", ex));

					Logger.Warn(ex, "Error setting property {Property}. Continuing rule execution because error handling behaviour set to Continue.", current?.Property);
				}

			}

			return toReturn;
		}

		/// <summary>
		/// A null mapping returns false. An exception while evaluating the mapping's update
		/// behaviour returns true, so a failed check writes the value instead of skipping it.
		/// </summary>
		private bool ShouldUpdateProperty(PropertySetterWithUpdateBehavior mapping, MFiles.VAF.Common.ObjVerEx obj, PropertyValue newPropVal)
		{
			try
			{
				return mapping?.ShouldPropertyBeUpdated(obj, newPropVal) ?? false;
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, "Error checking if property {Prop} on target object {Obj}, version {ObjVer}, should be updated.", mapping?.Property, obj.TryGetObjIDString(), obj.TryGetObjVerString());
				return true;
			}
		}


		/// <summary>
		/// During both BeforeCheckInChanges and BeforeCheckInChangesFinalize events, workflow-based
		/// properties are never changed; all other cases are decided by the base implementation.
		/// </summary>
		protected override bool ShouldPropertyBeChanged(PropertyValue newProp, TypedValue currValue, TypedValue newValue, MFEventHandlerType eventType)
		{
            if (eventType == MFEventHandlerType.MFEventHandlerBeforeCheckInChanges && newProp.IsWorkflowBasedProperty())
                return false;

            if (eventType == MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize && newProp.IsWorkflowBasedProperty())
                return false;

			return base.ShouldPropertyBeChanged(newProp, currValue, newValue, eventType);
		}
	}
}
