// The ITriggerBasedModule members that the other pieces of this
// partial class do not hold, built on the members they do have (ExecuteRuleOnDemand(R...) of TriggerBasedModule.RuleExecution.cs,
// ExecuteAndCommitLogic of TriggerBasedModule.cs, GetRule). Callers: VaultApplication.ScheduledAndRunOnceTasks.cs (run-once
// and on-demand tasks), VaultApplication.OrchestratorAndConstructor.cs (the "ExecuteAndCommit" vault extension method that
// RunExecuteAndCommitExtMethod of TriggerBasedModule.TransactionCommit.cs calls), Fenleno.ExtensionKit.Modules.Orchestrator OrchestratorModuleBase.cs.
using System;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.OperationExecution;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;

    public abstract partial class TriggerBasedModule<C, G, R, A>
    {
        /// <summary>
        /// Runs the rule on every object its trigger finds; a rule of another module's type is not run.
        /// </summary>
        public void ExecuteRuleOnDemand(TriggerBasedRule rule, Vault permanentVault, Func<TriggerBasedRule, bool> cancelFunction = null)
        {
            if (!Enabled) return;
            ExecuteRuleOnDemand(rule as R, permanentVault, (Func<R, bool>)cancelFunction);
        }

        /// <summary>
        /// Runs the rule for the orchestrator on the object it hands over, in the orchestrator's
        /// transaction (no extension method round trip). An error comes back as a failed result
        /// with its message, as in ExecuteAndCommitInTransaction.
        /// </summary>
        public OperationResultObject OrchestrateRule(TriggerBasedRule rule, Vault permanentVault, ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ExecutionContext executionContext)
        {
            if (!Enabled || rule is not R r)
                return new OperationResultObject(OperationResult.NotRun, null);

            try
            {
                var committed = ExecuteAndCommitLogic(triggerObj, vaultSearchResult, r,
                    triggerObj is null ? TriggerMatchType.None : TriggerMatchType.Source, executionContext, default(MFEventHandlerType));
                return new OperationResultObject(committed is null ? OperationResult.NotRun : OperationResult.Succeeded, null);
            }
            catch (Exception ex)
            {
                return new OperationResultObject(OperationResult.Failed, ex.Message);
            }
        }

        /// <summary>
        /// Runs a rule named by the caller on objects given as ObjVer strings ("(type-id-version)"),
        /// as the "ExecuteAndCommit" extension method does inside its own transaction.
        /// </summary>
        public CommittedRuleVaultModifications ExecuteAndCommit(Vault vault, string triggerObjVerString, string vaultSearchObjVerString, string ruleName, ExecutionContext executionContext, MFEventHandlerType eventType, int currentUserID = -1)
        {
            if (!Enabled || vault is null || GetRule(ruleName) is not R rule)
                return null;

            var triggerObj = string.IsNullOrWhiteSpace(triggerObjVerString) ? null : ObjVerEx.Parse(vault, triggerObjVerString);
            var vaultSearch = string.IsNullOrWhiteSpace(vaultSearchObjVerString) ? null : ObjVerEx.Parse(vault, vaultSearchObjVerString);

            return ExecuteAndCommitLogic(triggerObj, vaultSearch, rule,
                triggerObj is null ? TriggerMatchType.None : TriggerMatchType.Source, executionContext, eventType, currentUserID);
        }
    }
}
