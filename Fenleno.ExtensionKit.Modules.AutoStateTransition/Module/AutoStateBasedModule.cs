/*
 * Evaluates configured automatic state transition rules against a workflow object and hands the
 * actual move to a subclass through RunAction. Validate appends duplicate-rule-name errors to the
 * base findings. ExecuteInEventHandler refreshes the object and calls ExecuteRules repeatedly,
 * which tries enabled rules in order and stops at the first success. ExecuteRule walks the
 * workflow entries of each SelectedWorkflows rule, and ConditionsMatched looks for exactly one
 * transition out of the current state that is listed as automatic, yielding its target state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Logging;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.AutoStateTransitionConditions;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Config;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.AutoStateTransition.Module
{
    /// <summary>
    /// Generic over the module config C, its rule type R and the advanced settings A; subclasses
    /// supply only RunAction.
    /// </summary>
    public abstract class AutoStateBasedModule<C, R, A> : BaseModule<C, A>, IAutoStateTransitionModule
    where C : AutoStateTransitionModuleConfig<R, A>
    where R : AutoStateTransitionRule
    where A : AdvancedModuleSettings, new()
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        protected AutoStateBasedModule(IApplicationLicense license, C config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }

        public override IEnumerable<ValidationFinding> Validate(C config)
        {
            // Base findings may be null, so they are copied into a list that the duplicate-name
            // findings can be appended to.
            var results = base.Validate(config)?.ToList() ?? new List<ValidationFinding>();

            foreach (var item in ValidateRuleNamesUnique(config) ?? new List<ValidationFinding>())
            {
                results.Add(item);
            }

            return results;
        }

        private IEnumerable<ValidationFinding> ValidateRuleNamesUnique(C config)
        {
            HashSet<string> ruleNames = new HashSet<string>();
            // A null config or null Rules list gives no findings. Rules with a null or empty name
            // are skipped, so unnamed rules are never reported as duplicates.
            foreach (R r in config?.Rules ?? new List<R>())
            {
                if (r == null || string.IsNullOrEmpty(r.Name))
                {
                    continue;
                }

                // A name used three times yields two errors, one for each repeat after the first;
                // the default string comparer makes the check case-sensitive.
                if (ruleNames.Contains(r.Name))
                {
                    // This is an iterator, so findings are produced lazily while Validate's
                    // foreach enumerates them.
                    yield return new ValidationFinding(
                        ValidationFindingType.Error,
                        r.Name,
                        "Rule name '" + r.Name + "' is not unique in " + this.Name + " module.");
                }

                ruleNames.Add(r.Name);
            }
        }

        public IEnumerable<R> GetConfiguredRules(ObjVerEx obj)
        {
            // Returns null rather than an empty sequence when the object is not entering a state,
            // the module is disabled or Config is not a C, so callers must check for null.
            if (obj == null || !obj.IsEnteringState || !Enabled || !(Config is C config))
            {
                return null;
            }

            // Where is deferred, so Matches runs when the caller enumerates the result, against
            // the object as it is at that time.
            return config.Rules?.Where(r => r != null && r.Matches(obj));
        }

        public IEnumerable<R> GetConfiguredRules(IEnumerable<string> ruleNames)
        {
            if (ruleNames == null || !Enabled)
            {
                return null;
            }

            List<R> results = new List<R>();
            foreach (string name in ruleNames)
            {
                // Every rule with the given name is added. Results follow the order of ruleNames,
                // so a name listed twice adds its rules twice, and a name with no rule adds
                // nothing.
                IEnumerable<R> rules = Config?.Rules?.Where(r => r.Name == name);
                if (rules != null)
                {
                    results.AddRange(rules);
                }
            };
            return results;
        }

        public IEnumerable<R> GetRules(IEnumerable<string> ruleNames)
        {
            if (ruleNames == null || !Enabled)
            {
                return null;
            }

            // Unlike the overload above, results keep configuration order, and each rule appears
            // once even when its name is repeated in ruleNames.
            return Config.Rules.Where(r => ruleNames.Contains(r.Name)).ToList();
        }

        public void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<AutoStateTransitionRule> rules)
        {
            // The rules sequence is enumerated here once only to test for emptiness, and again
            // when ExecuteRules runs.
            if (obj == null || !Enabled || rules == null || !rules.ToList().Any())
            {
                return;
            }

            // The state is captured before Refresh so that a state already changed in the vault
            // can be detected. The difference is only traced, and the loop below starts from the
            // refreshed state.
            int currentState = obj.State;
            obj.Refresh();

            if (obj.State != currentState)
            {
                log.Trace("Auto state transition in state {State} will not be executed because M-Files auto state transition is also defined on this state.", currentState);
            }

            // Runs rules repeatedly while one of them reports a successful transition, so an
            // object can move through several automatic states in one event. The loop ends when a
            // full pass performs no transition, or when the object returns to a state it already
            // reached in this event. The cast throws if the caller passes rules that are not
            // of type R.
            HashSet<int> visitedStates = new HashSet<int> { obj.State };
            while (ExecuteRules((IEnumerable<R>)rules, obj, obj.Vault))
            {
                // Refresh so that the next pass and the visited-state check see the state set by
                // the action.
                obj.Refresh();
                if (!visitedStates.Add(obj.State))
                {
                    log.Warn("Auto state transition stopped on object {Obj} because state {State} was already reached in this event.", obj.ObjVer.TryGetObjIDString(), obj.State);
                    break;
                }
            }
        }

        public bool ExecuteRules(IEnumerable<R> rules, ObjVerEx obj, Vault vault)
        {
            // Captured before the null check so the catch block can still log the object; a null
            // obj returns false before any rule runs.
            ObjVer targetObjVer = obj?.ObjVer;

            List<R> rulesList = rules?.ToList();

            if (rulesList == null || obj == null)
            {
                return false;
            }

            try
            {
                // Order matters: the first enabled rule whose ExecuteRule returns true ends this
                // pass, and later rules are not tried until the caller loops again.
                foreach (R rule in rulesList)
                {
                    if (!rule.Enabled)
                    {
                        continue;
                    }

                    if (ExecuteRule(rule, obj, vault))
                    {
                        return true;
                    };
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any rule, including RunAction, are logged as warnings and turned
                // into false, which also ends the caller's loop.
                log.Warn(ex, "Error executing rules on object {Obj}, version {ObjVer}.", targetObjVer.TryGetObjIDString(), targetObjVer.TryGetObjVerString());
            }

            return false;
        }

        private bool ExecuteRule(R rule, ObjVerEx objEx, Vault vault)
        {
            // These scope properties tag every log event raised inside this method and are
            // disposed in reverse order when it returns.
            using var moduleScope = ScopeContext.PushProperty("ModuleName", Name);
            using var scope = ScopeContext.PushProperty("Rules", new[] { (rule as AutoStateTransitionRule)?.Name });
            using var businessCriticalScope = ScopeContext.PushProperty("BusinessCritical", ((rule as AutoStateTransitionRule)?.BusinessCritical));
            // Complete is reached only when no transition succeeded; the early return on success
            // disposes the operation without calling Complete.
            using var operation = new Operation(log, string.Format("Executing auto state transition rule {0} on object {1}, version {2} in state {3}.", (rule as AutoStateTransitionRule)?.Name, objEx?.ObjVer.TryGetObjIDString(), objEx?.ObjVer.TryGetObjVerString(), objEx?.State ?? -1), LogLevel.Debug, LogLevel.Debug);
            if (rule != null)
            {
                WorkflowFilter? workflowFilter = rule.WorkflowFilter;
                if (workflowFilter == WorkflowFilter.SelectedWorkflows)
                {
                    // Only SelectedWorkflows rules are evaluated; any other filter value makes the
                    // rule report no transition. A null WorkflowAutoStateTransitions list throws
                    // here, and ExecuteRules catches and logs the exception.
                    foreach (var autoStateObj in (rule as AutoStateTransitionRule)?.WorkflowAutoStateTransitions)
                    {
                        // Refresh before each workflow entry so ConditionsMatched reads the
                        // object's current state and workflow.
                        objEx?.Refresh();
                        // The rule's condition is cast numerically to the enum, and the same value
                        // is passed on to RunAction.
                        AutoStateTransitionConditions.AutoStateTransitionConditions conditionType = (AutoStateTransitionConditions.AutoStateTransitionConditions)rule.AutoStateTransitionCondition;

                        if (ConditionsMatched(objEx, vault, autoStateObj, conditionType, out int currStateID, out var workflow, out int moveToState))
                        {
                            bool success = false;
                            using var stateTransitionScope = new Operation(log, "Executing auto state transition action.", LogLevel.Debug, LogLevel.Debug);
                            // If RunAction returns false, the loop moves on to the rule's next
                            // workflow entry.
                            success = RunAction(rule, conditionType, objEx, vault, workflow, currStateID, moveToState);
                            stateTransitionScope?.Complete();

                            if (success)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            operation?.Complete();
            return false;
        }

        /// <summary>
        /// On success, currentStateID is the object's state and moveToState is the target of the
        /// single matching transition; 0 in moveToState means no match.
        /// </summary>
        private static bool ConditionsMatched(ObjVerEx? objEx, Vault vault, WfAutoStateTransitions? autoStateObj, AutoStateTransitionConditions.AutoStateTransitionConditions conditionType, out int currentStateID, out MFIdentifier workflow, out int moveToState)
        {
            var targetObjVer = objEx?.ObjVer;
            currentStateID = objEx?.State ?? -1;

            workflow = autoStateObj?.Workflow;
            int? objWorkflow = objEx?.Workflow;
            List<MFIdentifier> targetAutoStates = autoStateObj?.AutomaticStateTransitions?.ToList();
            moveToState = 0;
            // The object must currently be in this entry's workflow; a null workflow or a
            // different ID fails without logging.
            if (workflow == null || objWorkflow != workflow.ID)
            {
                return false;
            }

            if (targetAutoStates == null || !targetAutoStates.Any())
            {
                log.Trace(
                    "Auto state transition rule doesn't satisfies conditions for action {ActionType} on object {Obj}, version {ObjVer}, state {CurrentStateID} there is no allowed state transitions.",
                    conditionType.ToString(),
                    targetObjVer.TryGetObjIDString(),
                    targetObjVer.TryGetObjVerString(),
                    currentStateID);
                return false;
            }

            // The full workflow definition is loaded from the vault on every call.
            WorkflowAdmin workflowAdmin = vault.WorkflowOperations.GetWorkflowAdmin(workflow);
            List<StateTransition> availableTransitions = new List<StateTransition>();
            List<StateTransition> validTransition = new List<StateTransition>();

            IEnumerable<StateTransition> transitions = workflowAdmin.StateTransitions?.Cast<StateTransition>();
            if (transitions == null)
            {
                transitions = new List<StateTransition>();
            }

            // Keep only the transitions that leave the object's current state.
            foreach (StateTransition transition in transitions)
            {
                if (transition.FromState == currentStateID)
                {
                    availableTransitions.Add(transition);
                }
            }

            // A transition qualifies when its ID is listed as automatic, and moveToState takes the
            // target of the last match. Example: in state 5 with transitions 10 (5→6) and 11 (5→7)
            // and auto list {11}, one match gives target 7; with auto list {10, 11}, two matches
            // fail below.
            foreach (StateTransition transitionId in availableTransitions)
            {
                foreach (MFIdentifier autoState in targetAutoStates)
                {
                    if (transitionId.ID == autoState.ID)
                    {
                        validTransition.Add(transitionId);
                        moveToState = transitionId.ToState;
                    }
                }
            }

            // The 0 sentinel means a transition whose ToState is 0 is treated as no match.
            if (moveToState == 0)
            {
                log.Trace(
                    "Auto state transition rule doesn't satisfy conditions for action {ActionType} on object {Obj}, version {ObjVer}, current state {CurrentStateID} is not in list of allowed state transitions.",
                    conditionType.ToString(),
                    targetObjVer.TryGetObjIDString(),
                    targetObjVer.TryGetObjVerString(),
                    currentStateID);
                return false;
            }

            // A transition ID listed twice among the automatic transitions is also counted twice
            // and fails this check.
            if (validTransition.Count != 1)
            {
                log.Trace(
                    "Auto state transition rule with action {ActionType} can't be executed on object {Obj}, version {ObjVer}, state {CurrentStateID} because there is more than one possible StateTransition.",
                    conditionType.ToString(),
                    targetObjVer.TryGetObjIDString(),
                    targetObjVer.TryGetObjVerString(),
                    currentStateID);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Performs the transition. Returning true makes ExecuteInEventHandler run another pass
        /// from the new state.
        /// </summary>
        protected abstract bool RunAction(R rule, AutoStateTransitionConditions.AutoStateTransitionConditions autoStateTransitionCondition, ObjVerEx objEx, Vault vault, MFIdentifier workflow, int currentStateId, int moveToState);
    }
}
