using System;
using System.Collections.Generic;
using System.Linq;

using MFilesAPI;

using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Core;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;

using Fenleno.VAF.Helpers.Extensions;

using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;

using Serilog;
using Serilog.Context;
using Serilog.Events;

using SerilogTimings;
using SerilogTimings.Extensions;

namespace Fenleno.ExtensionKit.Module
{
    /// <summary>
    /// A module to execute additional methods in a state change. The methods to execute are defined in configuration (separated by rules).
    /// Methods are only executed if the object version matches the specified rule (state and rule conditions).
    /// </summary>
    public abstract class StateBasedModule<C, R, A> : BaseModule<C, A>
        where C : StateBasedModuleConfig<R, A>
        where R : StateBasedRule
        where A : AdvancedModuleSettings, new()
    {
        protected abstract ObjVer RunEnabledAction(R rule, StateActionConfig action, ObjID objID, Vault vault);

        /// <summary>
        /// Constructor.
        /// </summary>
        protected StateBasedModule(IApplicationLicense license, C config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault)
            : base(license, config, env, vaultApplicationClassName, permanentVault)
        {
        }

        /// <summary>
        /// Base findings come first, then name findings; a null from either side is treated as no
        /// findings.
        /// </summary>
        public override IEnumerable<ValidationFinding> Validate(C config)
            => (base.Validate(config)?.ToList() ?? new List<ValidationFinding>()).Concat(ValidateRuleNamesUnique(config) ?? new List<ValidationFinding>()).ToList();

        protected IEnumerable<ValidationFinding> ValidateRuleNamesUnique(C config)
        {
            var names = new HashSet<string>();

            foreach (var r in config?.Rules ?? new List<R>())
            {
                // Unnamed or null rules are skipped, so several empty names never count as
                // duplicates.
                if (r == null || string.IsNullOrEmpty(r.Name)) continue;

                // Only the second and later occurrences are reported, one finding per repeat; the
                // comparison is case-sensitive.
                if (names.Contains(r.Name))
                {
                    yield return new ValidationFinding(ValidationFindingType.Error, r.Name, $"Rule name '{r.Name}' is not unique in {Name} module.");
                }

                names.Add(r.Name);
            }
        }

        /// <summary>
        /// Returns the module rules defined in configuration that match the given object.
        /// </summary>
        public IEnumerable<R> ConfiguredRules(ObjVerEx obj)
        {
            // Returns null, not an empty sequence, when nothing can match, so callers must check
            // for null.
            if (obj == null || !obj.IsEnteringState || !Enabled) return null;
            var cfg = Config as StateBasedModuleConfig<R, A>;

            if (cfg == null) return null;

            IEnumerable<R> rules = cfg.Rules;

            if (rules == null) return null;

            // The filter is lazy; rules are matched only when the result is enumerated.
            return rules.Where(r => r != null && r.Matches(obj));
        }

        /// <summary>
        /// Finds all rules in config that match state change and rule names.
        /// A rule will be selected if it's state is current state and its name is included in list of rule names.
        /// </summary>
        public IEnumerable<R> ConfiguredRules(int stateID, IEnumerable<string> ruleNames)
        {
            if (!Enabled || ruleNames == null) return null;

            var rules = new List<R>();

            foreach (var n in ruleNames)
            {
                // Names are compared exactly; a name with no rule adds nothing, and a name listed
                // twice adds its rule twice.
                var found = (Config as StateBasedModuleConfig<R, A>)?.Rules?.Where(r => r.Name == n);
                if (found != null) rules.AddRange(found);
            }

            return rules.Where(r =>
            {
                var sbr = r as StateBasedRule;
                if (sbr == null) return false;

                // A rule without a workflow state never matches.
                return sbr.WorkflowState?.ID == stateID;
            });
        }

        /// <summary>
        /// Executes state actions defined in "rules" list and triggers any matching event handlers specifeid in that rule.
        /// Execution is not done in background thread and execution happens in-thread when calling this method.
        /// </summary>
        /// <param name="obj">Object that had a state change event. NOT NULL</param>
        /// <param name="rules">List of rules to execute. Cannot be null</param>
        /// <param name="currentStateID">State ID to execute the rules in</param>
        public void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<R> rules, int currentStateID)
        {
            if (obj == null || rules == null || !Enabled) return;

            // Materialised once so the emptiness check and execution do not enumerate the source
            // twice.
            var rls = rules.ToList();
            if (!rls.Any()) return;

            ExecuteRules(rls, obj.ObjID, obj.Vault, currentStateID);
        }

        /// <summary>
        /// Executes state actions defined in "rules" list and triggers any matching event handlers specifeid in that rule.
        /// Execution is performed asynchronously by scheduling another background thread to that.
        /// </summary>
        /// <param name="objID">ID of the object that had a state change. NOT NULL</param>
        /// <param name="vault">Vault in context. NOT NULL</param>
        /// <param name="rules">List of rules to execute in background job. Cannot be null.</param>
        /// <param name="currentStateID">State ID to execute the rules in.</param>
        public void ExecuteInBackground(ObjID objID, Vault vault, IEnumerable<R> rules, int currentStateID)
        {
            if (objID == null || vault == null || rules == null || !Enabled) return;

            var rls = (rules as R[]) ?? rules.ToArray();
            if (!rls.Any()) return;

            // The background path re-reads the latest version, so rules are matched against the
            // object as it is now, not as it was when the event fired.
            var obj = new ObjVerEx(vault, vault.ObjectOperations?.GetLatestObjVerEx(objID, false, false, false));

            // A set, so a rule listed twice is sent once. Rules sharing a name collapse into one
            // entry, which is why names must be unique.
            var names = new HashSet<string>();
            foreach (var rule in rls)
            {
                // Only rule names cross into the background call; a rule must be enabled, match
                // the object and belong to the given state, otherwise it is dropped here.
                if (rule != null && rule.Enabled && rule.Matches(obj) && rule.WorkflowState?.ID == currentStateID)
                {
                    names.Add(rule.Name);
                }
            }

            using (var loggingOperation = Operation.At(LogEventLevel.Debug)?.Begin("Executing state actions for object {Obj} in state {State}", objID.TryGetObjIDString(), currentStateID)?.EnrichWith("ModuleName", Name))
            {
                try
                {
                    // The whole call is wrapped in Retry, so a retried attempt sends the same
                    // names again.
                    Retry(objID, () =>
                    {
                        // Passes -1 in the fifth argument and the collected names; an empty name
                        // array is still sent when no rule qualified.
                        var input = new StateBasedModuleExtMethodInput(objID.ID, objID.Type, currentStateID, -1, names.ToArray());

                        // The extension method name is the module key plus "Actions", e.g. key
                        // "Sign" gives "SignActions".
                        ExecuteExtMethod(Key + "Actions", input, objID, vault);
                    });
                }
                catch (Exception e)
                {
                    Log.Warning(e, "Error running state actions in background on object {Obj}.", Name, objID.TryGetObjIDString());
                }
                finally
                {
                    loggingOperation?.Complete();
                }
            }
        }

        /// <summary>
        /// Executes given list of rules seqentially in calling thread.
        /// Rules muct all have the state that is given as paramater.
        /// </summary>
        public void ExecuteRules(IEnumerable<R> rules, ObjID triggerSource, Vault vault, int currentStateID)
        {
            if (rules == null || triggerSource == null) return;

            using (var loggingOperation = Operation.At(LogEventLevel.Debug)?.Begin("Executing state actions for object {Obj} in state {State}.", triggerSource.TryGetObjIDString(), currentStateID)?.EnrichWith("ModuleName", Name))
            {
                try
                {
                    // Rules and their actions run in order; an exception from an action ends that
                    // rule's actions, and later rules still run.
                    foreach (var rule in (rules ?? new List<R>()))
                    using (LogContext.PushProperty("Rules", new[] { rule?.Name }))
                    using (LogContext.PushProperty("BusinessCritical", (rule as StateBasedRule)?.BusinessCritical))
                    try
                    {
                        foreach (var stateAction in (rule as StateBasedRule)?.StateActions ?? new StateActionConfig[0])
                        {
                            RunActionMeasurePerformance(rule, stateAction, triggerSource, vault);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e, "Error running state actions in event handler on object {Obj}.", Name, triggerSource.TryGetObjIDString());
                    }
                }
                finally
                {
                    loggingOperation?.Complete();
                }
            }
        }

        /// <summary>
        /// Executes the actions defined in given rule.
        /// Any actions that are disabled do not get executed.
        /// The method will invoke inheritors RunEnabledAction method which should implement actual execution.
        /// </summary>
        public ObjVer RunAction(R rule, StateActionConfig action, ObjID objID, Vault vault)
        {
            // Disabled or null actions return null without calling the inheritor.
            if (action == null || !action.Enabled) return null;

            return RunEnabledAction(rule, action, objID, vault);
        }

        /// <summary>
        /// Runs any actions with performance monitoring in SerilogTimings "Operation" logger method.
        /// </summary>
        public ObjVer RunActionMeasurePerformance(R rule, StateActionConfig action, ObjID objID, Vault vault)
        {
            ObjVer result = null;
            // The timing is completed only when the action returns; if it throws, the operation is
            // disposed without completing.
            using (Operation loggingOperation = Operation.At(LogEventLevel.Debug)?.Begin("Elapsed time of execution: "))
            {
                result = RunAction(rule, action, objID, vault);
                if (loggingOperation != null) loggingOperation.Complete();
            }
            return result;
        }
    }
}
