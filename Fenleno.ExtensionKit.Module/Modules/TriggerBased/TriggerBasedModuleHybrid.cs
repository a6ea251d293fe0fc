/*
 * Runs trigger-based rules in two stages: a derived module computes a rule's changes in memory
 * without writing them, and those changes are committed separately. ExecuteAndCommitLogic chains
 * both stages for one rule. ExecuteRulesInMemory finds the matching rules for an object through
 * GetMatchedRules and returns only the uncommitted changes, leaving the commit to its caller.
 * ModificationsExist decides which in-memory results are kept.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext; // inside the namespace so it wins over Fenleno.ExtensionKit.Module.ExecutionContext (older generation)
    public abstract class TriggerBasedModuleHybrid<C, G, R, A> : TriggerBasedModule<C, G, R, A>, ITriggerBasedModuleHybrid where C : TriggerBasedModuleConfig<G, R, A>
                                                                                                                                 where G : RuleGroup<R>
                                                                                                                                 where R : TriggerBasedRule
                                                                                                                                 where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Derived modules compute a rule's changes here without committing them. A null result, or
        /// one without modifications, is dropped by ExecuteRulesInMemory.
        /// </summary>
        protected abstract UncommittedRuleModifications ExecuteRuleInMemory(ObjVerEx triggerObj, ObjVerEx vaultSearch, R rule, TriggerMatchType matchType, ExecutionContext executionContext, int currentUserID = -1);

        protected TriggerBasedModuleHybrid(IApplicationLicense license,
                                           C config,
                                           EnvironmentsConfiguration env,
                                           string vaultApplicationClassName,
                                           Vault permanentVault,
                                           TaskManager taskManager) : base(license,
                                                                           config,
                                                                           env,
                                                                           vaultApplicationClassName,
                                                                           permanentVault,
                                                                           taskManager)
        {
        }

        /// <summary>
        /// Runs the in-memory step and then commits its result for a single rule.
        /// </summary>
        protected override CommittedRuleVaultModifications ExecuteAndCommitLogic(ObjVerEx triggerObj, ObjVerEx vaultSearch, R rule, TriggerMatchType matchType, ExecutionContext executionContext, MFEventHandlerType eventType, int currentUserID = -1)
        {
            // With a null rule, the logged rule name is null and BusinessCritical is logged as
            // false.
            using (var loggingProperties = ScopeContext.PushProperty("ModuleKey", Key))
            using (var loggingScopeProperties = ScopeContext.PushProperty("ModuleName", Name))
            using (var loggingScopePropertiesRules = ScopeContext.PushProperty("Rules", new[] { rule?.Name }))
            using (var loggingScopePropertiesBusinessCritical = ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical ?? false))
            {
                // The in-memory step and the commit both use the caller's context.
                var result = ExecuteRuleInMemory(triggerObj, vaultSearch, rule, matchType, executionContext, currentUserID);

                // Commits to the trigger object's vault, or to PermanentVault when triggerObj is
                // null.
                return CommitRuleModifications(result, triggerObj?.Vault ?? PermanentVault, executionContext, eventType, currentUserID);
            }
        }

        /// <summary>
        /// Returns null when the module is disabled, an argument is null, or GetMatchedRules
        /// returned null. Otherwise it returns a list of each matched rule's changes, possibly
        /// empty, with none of them committed.
        /// </summary>
        public IEnumerable<UncommittedRuleModifications> ExecuteRulesInMemory(ObjID obj, Vault vault, IEnumerable<(string RuleName, TriggerMatchType MatchType)> rules)
        {
            using (var loggingProperties = ScopeContext.PushProperty("ModuleKey", Key))
            using (var loggingScopeProperties = ScopeContext.PushProperty("ModuleName", Name))
            using (var loggingScopePropertiesRules = ScopeContext.PushProperty("Rules", rules))
            {
                if (!Enabled || obj == null || vault == null || rules == null)
                {
                    return null;
                }


                // ToList runs the match query once, so the loop walks a fixed list.
                var matchedRules = GetMatchedRules(obj, vault, rules)?.ToList();

                if (matchedRules == null)
                {
                    return null;
                }


                var result = new List<UncommittedRuleModifications>();
                // Each tuple is executed separately, so a rule with two matches is computed twice.
                foreach (var (triggerObj, vaultSearch, rule, matchType) in matchedRules)
                {
                    // The method has no context or user parameter, so the Internal context and the
                    // default user ID of -1 are used.
                    var rm = ExecuteRuleInMemory(triggerObj, vaultSearch, rule, matchType, ExecutionContext.Internal);

                    // Null results and results without modifications are left out of the list.
                    if (ModificationsExist(rm))
                    {
                        result.Add(rm);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Virtual so derived modules can change which in-memory results are kept. By default, a
        /// null result counts as having no modifications.
        /// </summary>
        protected virtual bool ModificationsExist(UncommittedRuleModifications result)
        {
            return result != null && result.HasModifications();
        }
    }
}
