using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Abstractions.Shared;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Extentions.Environments;
using Fenleno.ExtensionKit.Common.Extentions.Vault;
using Fenleno.ExtensionKit.Common.Utilities;
using Fenleno.ExtensionKit.Module;
using Fenleno.ExtensionKit.Modules.Orchestrator.Config;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extentions;
using MFilesAPI;
using Serilog;
using Serilog.Context;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.Orchestrator
{
    /// <summary>
    /// Orchestrator module base, enables definition of rules which execute rules of other modules,
    /// depending on whether the orchestrator rule conditions are matched.
    /// </summary>
    public abstract class OrchestratorModuleBase : TriggerBasedModule<Config.Configuration, Config.OrchestratorRuleGroup, Config.OrchestratorRule, Fenleno.ExtensionKit.Common.Config.Common.AdvancedModuleSettings>
    {
        #region Properties

        /// <summary>
        /// Gets the event 
        /// handler identifier.
        /// </summary>
        /// <value>
        /// The event 
        /// handler identifier.
        /// </value>
        public override ushort EventId
        {
            get
            {
                // This is the event handler identifier for this module. Changing it changes how
                // the module's handler is identified.
                return 8180;
            }
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public override string Key
        {
            get
            {
                // The Key and Name are both "Orchestrated" rule lookups elsewhere go by module
                // Name, so other orchestrators reference this module by this string.
                return "Orchestrator";
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name
        {
            get
            {
                return "Orchestrator";
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description
        {
            get
            {
                return "Configure advanced rules orchestration.";
            }
        }

        /// <summary>
        /// Gets or sets the audience.
        /// </summary>
        /// <value>
        /// The audience.
        /// </value>
        public override ModuleAudience Audience
        {
            get { return audience; }
            set { audience = value; }
        }
        /// <summary>
        /// The default audience is StandardUsers, and it can be reassigned through the setter.
        /// </summary>
        private ModuleAudience audience = ModuleAudience.StandardUsers;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OrchestratorModuleBase" /> class.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="config">The configuration.</param>
        /// <param name="env">The env.</param>
        /// <param name="vaultApplicationClassName">Name of the vault application class.</param>
        /// <param name="permanentVault">The permanent vault.</param>
        protected OrchestratorModuleBase(IApplicationLicense license, Config.Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault)
            : base(license, config, env, vaultApplicationClassName, permanentVault)
        {
        }

        #endregion

        #region Configuration Validation

        /// <summary>
        /// Validates the specified configuration.
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <returns>validation findings</returns>
        public override IEnumerable<ValidationFinding> Validate(Config.Configuration config)
        {
            // Null findings from the base are treated as empty. The list is then built up with the
            // orchestrator-specific findings.
            var vf = (base.Validate(config) ?? Enumerable.Empty<ValidationFinding>()).ToList();
            if (vf == null) vf = new List<ValidationFinding>();

            // Each true and false entry of every rule is checked against the modules currently
            // available. An entry that fails adds one finding, and the remaining entries are still
            // checked.
            foreach (var rule in config?.Rules ?? Enumerable.Empty<OrchestratorRule>())
            {
                if (rule != null)
                {
                    foreach (var condition in rule.ExecuteWhenConditionsTrue ?? Enumerable.Empty<OrchestratedRule>())
                    {
                        ValidationFinding vfinding;
                        // GetOrchestratedModules is called once per entry, so its result should be
                        // cheap to produce and stable across calls.
                        if (!rule.IsValid(condition, GetOrchestratedModules(), out vfinding)) vf.Add(vfinding);
                    }
                    foreach (var condition in rule.ExecuteWhenConditionsFalse ?? Enumerable.Empty<OrchestratedRule>())
                    {
                        ValidationFinding vfinding;
                        if (!rule.IsValid(condition, GetOrchestratedModules(), out vfinding)) vf.Add(vfinding);
                    }
                }
            }

            return vf;
        }

        #endregion

        #region Rule Execution

        /// <summary>
        /// Executes the rule.
        /// </summary>
        /// <param name="triggerObj">The trigger object.</param>
        /// <param name="vaultSearchResult">The vault search result.</param>
        /// <param name="rule">The rule.</param>
        /// <param name="executionContext"></param>
        /// <param name="currentUserID">The current user identifier.</param>
        /// <returns><c>true</c> on execution success, <c>false</c> otherwise.</returns>
        protected override bool ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, Config.OrchestratorRule rule, ExecutionContext executionContext, int currentUserID = -1)
        {
            // Null input or a disabled rule returns false, so a disabled rule never counts as
            // executed. Only the Manual and ExtOperation contexts run anything. Any other context
            // returns true without executing the rule.
            if (triggerObj == null || rule == null || !rule.Enabled) return false;
            switch (executionContext)
            {
                case ExecutionContext.Manual:
                    return ExecuteRule(triggerObj, vaultSearchResult, rule, currentUserID);
                case ExecutionContext.ExtOperation:
                    // In the ExtOperation context the rule runs through the "OrchestratorRule"
                    // server-side method, and only the rule name is passed to it. The handler has
                    // to resolve the rule by that name, so renaming a rule changes which
                    // configuration it finds.
                    var exeResult = ExecuteExtMethod<OrchestratorModuleExtMethodInput>("OrchestratorRule", new OrchestratorModuleExtMethodInput(rule.Name, triggerObj, vaultSearchResult, currentUserID), triggerObj.ObjID, triggerObj.Vault);
                    // The server-side method returns a string. Success needs a non-blank string
                    // that parses as true. "True" counts as success, while "1", "yes", blank or
                    // null count as failure.
                    return !string.IsNullOrWhiteSpace(exeResult) && bool.TryParse(exeResult, out bool exeBoolResult) && exeBoolResult;
            }

            // This is reached only for contexts other than Manual and ExtOperation. It reports
            // success without running the rule.
            return true;
        }

        /// <summary>
        /// Executes the rule.
        /// </summary>
        /// <param name="source">The trigger object.</param>
        /// <param name="searchResult">The vault search result.</param>
        /// <param name="rule">The rule.</param>
        /// <param name="currentUserID">The current user identifier.</param>
        /// <returns><c>true</c> on execution success, <c>false</c> otherwise.</returns>
        public bool ExecuteRule(ObjVerEx source, ObjVerEx searchResult, Config.OrchestratorRule rule, int currentUserID = -1)
        {
            using (LogContext.PushProperty("Rules", new[] { rule?.Name }))
            {
                if (source == null || rule == null) return false;
                // Invalid conditions stop the rule before any matching starts. A null condition
                // set skips this check and counts as a match.
                if (rule.Conditions != null && !rule.Conditions.Valid())
                {
                    Log.Warning("Rule contains invalid orchestration conditions.");
                    return false;
                }

                bool match;
                try
                {
                    // When there are no conditions, or the list is empty, the match is true and
                    // the ExecuteWhenConditionsTrue list runs. Matches is only called when at
                    // least one condition exists.
                    match = (rule.Conditions == null || !rule.Conditions.Any()) ||
                            rule.Conditions.Matches(source, searchResult);
                    Log.Verbose("Conditions matched on source object {Obj}, version {ObjVer}: {Match}.",
                        source.TryGetObjIDString(), source.TryGetObjVerString(), match);
                }
                catch (Exception ex)
                {
                    // A failure while evaluating conditions returns false. Neither the true list
                    // nor the false list runs in that case.
                    Log.Warning(ex, "Error checking orchestrator conditions on source object {Obj}, version {ObjVer}.", source.TryGetObjIDString(), source.TryGetObjVerString());
                    return false;
                }

                try
                {
                    // The orchestrated rules always run in the ExtOperation context, whatever
                    // context started this orchestrator rule. Exceptions from OrchestrateRules are
                    // logged here and turned into false, so they never reach the caller.
                    return OrchestrateRules(rule, match, source, searchResult, ExecutionContext.ExtOperation, currentUserID);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Error orchestrating rules.");
                    return false;
                }
            }
        }

        /// <summary>
        /// Orchestrates the rules.
        /// </summary>
        /// <param name="orchestratorRule">The orchestrator rule to be executed.</param>
        /// <param name="conditionsMatched">If <c>true</c>, rule conditions were matched.</param>
        /// <param name="source">The source object.</param>
        /// <param name="searchResult">the search result.</param>
        /// <param name="ctx"></param>
        /// <param name="currentUserID"></param>
        /// <returns></returns>
        private bool OrchestrateRules(OrchestratorRule orchestratorRule, bool conditionsMatched, ObjVerEx source, ObjVerEx searchResult, ExecutionContext ctx, int currentUserID = -1)
        {
            if (orchestratorRule == null) return false;
            // The list is materialized, so every entry is resolved by GetOrchestratedRule before
            // any rule executes. One misconfigured entry therefore throws, and no rule in the list
            // runs. The exception is caught in ExecuteRule, and the ContinueWithErrors setting
            // does not apply to it.
            var toExecute = GetOrchestratedRules(orchestratorRule, conditionsMatched)?.ToList();
            // An empty list returns false, which callers read as "nothing executed" rather than as
            // an error.
            if (toExecute == null || !toExecute.Any()) return false;
            // This becomes true as soon as one rule finishes without an exception. If three rules
            // run and the second fails with ContinueWithErrors, the result is still true.
            var executed = false;
            foreach (var rule in toExecute)
            {
                var module = rule.Item1;
                var matchedRule = rule.Item2;
                var ruleToExecute = rule.Item3;
                try
                {
                    // These log properties are scoped to the single orchestrated rule. The "Rules"
                    // property replaces the orchestrator's own value until this block is disposed.
                    using (LogContext.PushProperty("OrchestratedByRule", orchestratorRule?.Name))
                    using (LogContext.PushProperty("ModuleKey", module.Key))
                    using (LogContext.PushProperty("ModuleName", module.Name))
                    using (LogContext.PushProperty("Rules", new[] {matchedRule.Name}))
                    {
                        ExecuteOrchestratedRule(ruleToExecute, module, matchedRule, source, searchResult, ctx, currentUserID);
                    }
                    executed = true;
                    Log.Information("Orchestration on object {Obj}, version {ObjVer}, executed rule {OrchestratedRule}.", source?.TryGetObjIDString(), source?.TryGetObjVerString(), matchedRule.Name);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Orchestration on object {Obj}, version {ObjVer}, encountered an error in rule {OrchestratedRule}.", source?.TryGetObjIDString(), source?.TryGetObjVerString(), matchedRule?.Name);
                    // Only a rule set to ContinueWithErrors lets the loop go on to the next rule.
                    // With any other error mode the exception is rethrown and the remaining rules
                    // are skipped.
                    if (ruleToExecute != null && ruleToExecute.OnError != ErrorMode.ContinueWithErrors)
                    {
                        throw;
                    }
                }
            }

            return executed;
        }

        /// <summary>
        /// Gets the orchestrated rules.
        /// </summary>
        /// <param name="orchestratorRule">The orchestrator rule to be executed.</param>
        /// <param name="conditionsMatched">If <c>true</c>, rule conditions were matched.</param>
        /// <returns>Rules to execute.</returns>
        private IEnumerable<(ITriggerBasedModule module, TriggerBasedRule matchedRule, OrchestratedRule ruleToExecute)> GetOrchestratedRules(OrchestratorRule orchestratorRule, bool conditionsMatched)
        {
            if (orchestratorRule == null) yield break;
            // The matched flag picks exactly one of the two lists. A null list counts as empty.
            foreach (var ruleToExecute in conditionsMatched ? orchestratorRule.ExecuteWhenConditionsTrue ?? Enumerable.Empty<OrchestratedRule>() : orchestratorRule.ExecuteWhenConditionsFalse ?? Enumerable.Empty<OrchestratedRule>())
            {
                // Resolution is lazy, so a configuration error surfaces only when enumeration
                // reaches that entry.
                yield return GetOrchestratedRule(ruleToExecute);
            }
        }

        /// <summary>
        /// Gets the orchestrated rule.
        /// </summary>
        /// <param name="ruleToExecute">The rule to execute.</param>
        /// <returns>a rule to be executed.</returns>
        /// <exception cref="System.ArgumentNullException">RuleModule - Orchestrated rule module not set in config.
        /// or
        /// RuleAlias - Orchestrated rule alias not set in config.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">RuleModule - Unrecognized rule module  + ruleToExecute.RuleModule
        ///                                                                  + module set in config.
        /// or
        /// RuleAlias - Unable to find orchestrated rule with alias + ruleToExecute.RuleAlias
        ///                                                                + in  + ruleToExecute.RuleModule + module.</exception>
        /// <exception cref="System.ArgumentException">RuleAlias - Multiple rules with alias + ruleToExecute.RuleAlias
        ///                                                                + exist in  + ruleToExecute.RuleModule + module.</exception>
        private (ITriggerBasedModule module, TriggerBasedRule matchedRule, OrchestratedRule ruleToExecute) GetOrchestratedRule(OrchestratedRule ruleToExecute)
        {
            // A null entry is reported under the RuleModule parameter name, with the same message
            // as a blank module.
            if (ruleToExecute == null) throw new ArgumentNullException("RuleModule", "Orchestrated rule module not set in config.");
            if (string.IsNullOrWhiteSpace(ruleToExecute.RuleModule)) throw new ArgumentNullException("RuleModule", "Orchestrated rule module not set in config.");
            if (string.IsNullOrWhiteSpace(ruleToExecute.RuleAlias)) throw new ArgumentNullException("RuleAlias", "Orchestrated rule alias not set in config.");
            // Modules are found by Name, not by Key. The match is exact and case-sensitive, and
            // the first match wins if two modules share a name.
            var module = GetOrchestratedModules()?.FirstOrDefault(m => m?.Name == ruleToExecute.RuleModule);
            if (module == null) throw new ArgumentOutOfRangeException("RuleModule", "Unrecognized rule module " + ruleToExecute.RuleModule + " set in config.");
            // Aliases must be unique within a module. Zero matches and more than one match both
            // throw, so a duplicate alias makes the entry impossible to run until it is fixed.
            var matchedRule = module.GetOrchestratedRules()?.Where(m => m?.Alias == ruleToExecute.RuleAlias)?.ToList();
            if (matchedRule == null || !matchedRule.Any()) throw new ArgumentOutOfRangeException("RuleAlias", "Unable to find orchestrated rule with alias " + ruleToExecute.RuleAlias + " in " + ruleToExecute.RuleModule + " module.");
            if (matchedRule.Count > 1) throw new ArgumentException("Multiple rules with alias " + ruleToExecute.RuleAlias + " exist in " + ruleToExecute.RuleModule + " module.", "RuleAlias");

            return (module, matchedRule.First(), ruleToExecute);
        }

        /// <summary>
        /// Executes the orchestrated rule.
        /// </summary>
        /// <param name="ruleToExecute">The rule to execute.</param>
        /// <param name="module">The module.</param>
        /// <param name="matchedRule">The matched rule.</param>
        /// <param name="source">The source object.</param>
        /// <param name="vaultSearch">The vault search result.</param>
        /// <param name="ctx"></param>
        /// <param name="currentUserID">The current user identifier.</param>
        private static void ExecuteOrchestratedRule(OrchestratedRule ruleToExecute, ITriggerBasedModule module, TriggerBasedRule matchedRule, ObjVerEx source, ObjVerEx vaultSearch, ExecutionContext ctx, int currentUserID)
        {
            if (ruleToExecute == null) return;
            if (module == null || matchedRule == null) return;

            ObjVerEx randomSearch = null;

            ObjVerEx toExecuteObj = null;
            try
            {
                // The object the rule runs on comes from the orchestrated entry's GetSource, using
                // the target rule's ObjectsRetrievalTimeout. It may differ from the triggering
                // object.
                toExecuteObj = ruleToExecute.GetSource(source, vaultSearch, matchedRule.ObjectsRetrievalTimeout);
                // The search is taken from the target rule's own Search settings and evaluated
                // against the original trigger source, not against toExecuteObj.
                randomSearch = GetSelectedVaultSearch(matchedRule, source);

                module.ExecuteTriggerBasedRule(toExecuteObj, randomSearch, matchedRule, ctx, currentUserID);

            }
            catch (Exception ex)
            {
                // The failure is logged with the object being executed and then rethrown, so
                // OrchestrateRules can apply the rule's OnError mode.
                Log.Warning(ex, "Error executing rule on object {Obj}, version {ObjVer}.", toExecuteObj?.TryGetObjIDString(), toExecuteObj.TryGetObjVerString());
                throw;
            }
        }

        /// <summary>
        /// Gets the vault search to be used with the specified rule.
        /// </summary>
        /// <param name="matchedRule">The matched rule.</param>
        /// <param name="source">The source object.</param>
        /// <returns>
        /// vault object version used for searching.
        /// or
        /// null
        /// </returns>
        private static ObjVerEx GetSelectedVaultSearch(TriggerBasedRule matchedRule, ObjVerEx source)
        {
            // A rule with no searches configured runs with a null search result.
            if (matchedRule == null || matchedRule.Search == null || !matchedRule.Search.Any()) return null;
            ObjVerEx vaultResult = null;

            // The searches are tried in order, and the first one that reports a match ends the
            // loop. Null entries are skipped.
            foreach (var search in matchedRule.Search)
            {
                if (search == null) continue;
                if (search.IsVaultSearchResultMatched(source, matchedRule.SearchSort, matchedRule.SearchTimeout,
                    out vaultResult)) break;
            }

            // If no search matches, the value returned is whatever the last
            // IsVaultSearchResultMatched call wrote to its out parameter.
            return vaultResult;
        }

        #endregion

        #region Abstract

        /// <summary>
        /// Gets the orchestrated modules.
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<ITriggerBasedModule> GetOrchestratedModules();

        #endregion
    }
}
