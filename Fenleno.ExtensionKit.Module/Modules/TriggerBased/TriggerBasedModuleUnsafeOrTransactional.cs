/*
 * Runs trigger-based rules in one step, with the derived module's ExecuteRule doing the work.
 * ExecuteRulesUnsafe asks GetMatchedRules which configured rules fit an object, then calls
 * ExecuteAndCommitLogic for each match. That override turns ExecuteRule's boolean into a
 * CommittedRuleVaultModifications or null. The FullTransactional and Unsafe module bases both
 * derive from this class.
 */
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
    public abstract class TriggerBasedModuleUnsafeOrTransactional<C, G, R, A> : TriggerBasedModule<C, G, R, A> where C : TriggerBasedModuleConfig<G, R, A>
                                                                                                               where G : RuleGroup<R>
                                                                                                               where R : TriggerBasedRule
                                                                                                               where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// A true result makes ExecuteAndCommitLogic return a CommittedRuleVaultModifications, and
        /// false makes it return null. currentUserID is -1 unless a caller passes one.
        /// </summary>
        protected abstract bool ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearch, R rule, ExecutionContext executionContext, int currentUserID = -1);

        protected TriggerBasedModuleUnsafeOrTransactional(MFiles.VAF.IApplicationLicense license,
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
        /// Returns nothing, so callers learn neither which rules matched nor what ExecuteRule
        /// reported.
        /// </summary>
        public void ExecuteRulesUnsafe(ObjID obj, Vault vault, IEnumerable<(string RuleName, TriggerMatchType MatchType)> rules)
        {
            using (var loggingProperties = ScopeContext.PushProperty("ModuleKey", Key))
            using (var loggingScopeProperties = ScopeContext.PushProperty("ModuleName", Name))
            using (var loggingScopePropertiesRules = ScopeContext.PushProperty("Rules", rules))
            {
                // A disabled module or any null argument ends the call with no effect.
                if (!Enabled || obj == null || vault == null || rules == null)
                {
                    return;
                }

                // ToList runs the match query once. A null result means GetMatchedRules evaluated
                // nothing.
                var matchedRules = GetMatchedRules(obj, vault, rules)?.ToList();

                if (matchedRules == null)
                {
                    return;
                }


                // Runs once per tuple, so a rule with several matches executes several times.
                foreach (var (triggerObj, vaultSearch, rule, matchType) in matchedRules)
                {
                    // There is no event parameter here, so the enum's default value is passed
                    // along with the Internal context. The returned result is discarded.
                    ExecuteAndCommitLogic(triggerObj, vaultSearch, rule, matchType, ExecutionContext.Internal, default(MFEventHandlerType));
                }
            }
        }

        /// <summary>
        /// Scopes logging to the single rule and wraps ExecuteRule's boolean in a result.
        /// </summary>
        protected override CommittedRuleVaultModifications ExecuteAndCommitLogic(ObjVerEx triggerObj, ObjVerEx vaultSearch, R rule, TriggerMatchType matchType, ExecutionContext executionContext, MFEventHandlerType eventType, int currentUserID = -1)
        {
            using (var loggingProperties = ScopeContext.PushProperty("ModuleKey", Key))
            using (var loggingScopeProperties = ScopeContext.PushProperty("ModuleName", Name))
            using (var loggingScopePropertiesRules = ScopeContext.PushProperty("Rules", new[] { rule?.Name }))
            using (var loggingScopePropertiesBusinessCritical = ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical ?? false))
            {
                // The result carries the rule and null as its second argument. For example,
                // ExecuteRule returning true for rule "A" yields a result holding "A". With a null
                // rule, the cast gives null as well.
                return ExecuteRule(triggerObj, vaultSearch, rule, executionContext, currentUserID: currentUserID) ? new CommittedRuleVaultModifications(rule as TriggerBasedRule, null) : null;
            }
        }
    }
}
