/*
 * Runs configured state actions when an object enters a workflow state. Rules are chosen either by
 * matching an entering object version or by a state ID. The event-handler path runs them directly
 * through ExecuteRules, while the background path calls an extension method named by the module
 * key plus "Actions" inside Retry. ExecuteRules runs each rule's actions in order through
 * RunAction, which skips disabled actions before handing off to the subclass's RunEnabledAction.
 * The selection methods and both Execute entry points return null or do nothing while the module
 * is disabled.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.ExtMethods;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Serilog;
using Serilog.Events;
using SerilogTimings;
using SerilogTimings.Extensions;
using Serilog.Context;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
	public abstract class StateBasedModule<C, R, A> : BaseModule<C, A>
		where C : StateBasedModuleConfig<R, A>
		where R : StateBasedRule
		where A : AdvancedModuleSettings, new()
	{
		protected StateBasedModule(MFiles.VAF.IApplicationLicense license, Fenleno.ExtensionKit.VAF.Config.Configuration config) : base(license, config)
		{
		}

		/// <summary>
		/// Returns all rules matching a given object version entering a state, if any.
		/// </summary>
		public IEnumerable<R> ConfiguredRules(ObjVerEx obj)
		{
			// Null rather than an empty sequence means no rules, so callers must check for null;
			// only a version entering a state is considered.
			if (obj == null || Enabled == false || obj.IsEnteringState == false)
				return null;

			if ((Config as StateBasedModuleConfig<R, A>)?.Rules == null)
				return null;

			// The filter is lazy, so Matches runs on each enumeration against the config as it is
			// then.
			return (Config as StateBasedModuleConfig<R, A>)?.Rules.Where(r => r != null && r.Matches(obj));
		}



		/// <summary>
		/// Returns all rules configured for a given workflow state, if any.
		/// </summary>
		public IEnumerable<R> ConfiguredRules(int stateID)
		{
			if (Enabled == false)
				return null;

			if ((Config as StateBasedModuleConfig<R, A>)?.Rules == null)
				return null;

			return (Config as StateBasedModuleConfig<R, A>)?.Rules.Where(r => {
				var rule = r as StateBasedRule;
				// Null entries in the rule list are skipped here.
				if (rule == null) {
					return false;
				}

				// A rule with no workflow state never matches, since a null ID is unequal to any
				// int.
				return rule.WorkflowState?.ID == stateID;
			});
		}

		public void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<R> rules, int currentStateID)
		{
			if (obj == null || !Enabled || rules == null)
				return;

			// Materialized once so Any and ExecuteRules don't enumerate the source twice.
			var r = rules.ToList();
			if (!r.Any())
				return;

			ExecuteRules(r, obj.ObjID, obj.Vault, currentStateID);
		}


		public void ExecuteInBackground(MFilesAPI.ObjID objID, MFilesAPI.Vault vault, IEnumerable<R> rules, int currentStateID)
		{
			if (objID == null || vault == null || rules == null || !Enabled)
				return;

			// The rules are only checked for emptiness and are not passed on; the extension method
			// receives just the object ID, type and state ID.
			if (!rules.Any())
				return;

			// Operation.At may give null, hence the null-conditional calls here and on Complete.
			using var op = Operation.At(LogEventLevel.Debug)
				?.Begin("Executing state actions for object {Obj} in state {State}", objID.UniqueObjectID(), currentStateID)
				?.EnrichWith("ModuleName", Name);
			try
			{
				// An exception escaping Retry is logged as a warning and not rethrown.
				this.Retry(objID, () => {
					var info = new StateBasedModuleExtMethodInput(objID.ID, objID.Type, currentStateID, -1);
					this.ExecuteExtMethod<StateBasedModuleExtMethodInput>(this.Key + "Actions", info, objID, vault);
				});
			}
			catch (Exception ex)
			{
				Serilog.Log.Warning(ex, "Error running state actions in background on object {Obj}.", Name, objID.UniqueObjectID());
			}
			// Complete runs even after a caught failure, so the operation is closed either way.
			op?.Complete();
		}

		public void ExecuteRules(IEnumerable<R> rules, ObjID triggerSource, Vault vault, int currentStateID)
		{
			if (rules == null || triggerSource == null)
				return;

			// One timed operation covers the whole batch of rules.
			using var op = Operation.At(LogEventLevel.Debug)
				?.Begin("Executing state actions for object {Obj} in state {State}.", triggerSource.UniqueObjectID(), currentStateID)
				?.EnrichWith("ModuleName", Name);
			// One failing action stops the remaining actions of its rule; the catch sits inside
			// the loop, so later rules for this trigger still run.
			foreach (var rule in rules)
			{
				try
				{
					// The pushed properties tag every log event from this rule's actions and are
					// removed when each scope ends.
					using (Serilog.Context.LogContext.PushProperty("Rule", rule?.Name))
					{
						using (Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
						{
							// A null rule or one without actions contributes nothing.
							foreach (var action in rule?.StateActions ?? new Fenleno.ExtensionKit.VAF.Config.Common.StateActionConfig[0])
							{
								RunAction(rule, action, triggerSource, vault);
							}
						}
					}
				}
				catch (Exception ex)
				{
					Serilog.Log.Warning(ex, "Error running state actions in event handler on object {Obj}.", Name, triggerSource.UniqueObjectID());
				}
			}
			op?.Complete();
		}

		public ObjVer RunAction(R rule, Fenleno.ExtensionKit.VAF.Config.Common.StateActionConfig action, ObjID objID, Vault vault)
		{
			// A null action, or one not explicitly enabled, returns null without calling
			// RunEnabledAction.
			if (action?.Enabled != true)
				return null;

			return this.RunEnabledAction(rule, action, objID, vault);
		}
		protected abstract ObjVer RunEnabledAction(R rule, Fenleno.ExtensionKit.VAF.Config.Common.StateActionConfig action, ObjID objID, Vault vault);
	}
}
