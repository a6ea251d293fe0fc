/*
 * Declares what a trigger-based module offers beyond IEKModule. It exposes five TriggerBasedRule
 * groupings: orchestrated, scheduled, run-once, background transactional and background
 * non-transactional. A rule runs in one of three ways: on demand against a vault, orchestrated
 * with trigger and search objects, or by name through ExecuteAndCommit.
 */
using System;
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Common.OperationExecution;
using Fenleno.ExtensionKit.Common.ExecutionLogs;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Utils.MFilesUtils;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext; // inside the namespace so it wins over Fenleno.ExtensionKit.Module.ExecutionContext (older generation)
    public interface ITriggerBasedModule : IEKModule
    {
        IEnumerable<TriggerBasedRule> GetOrchestratedRules();
        IEnumerable<TriggerBasedRule> GetScheduledRules();
        IEnumerable<TriggerBasedRule> GetRunOnceRules();
        IEnumerable<TriggerBasedRule> GetBackgroundTransactionalRules();
        IEnumerable<TriggerBasedRule> GetBackgroundNonTransactionalRules();
        /// <summary>
        /// The cancel delegate receives the rule being run and defaults to null.
        /// </summary>
        void ExecuteRuleOnDemand(TriggerBasedRule rule, Vault permanentVault, Func<TriggerBasedRule, bool> cancelFunction = null);
        OperationResultObject OrchestrateRule(TriggerBasedRule rule, Vault permanentVault, ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ExecutionContext executionContext);
        /// <summary>
        /// Rules are referenced by name here and objects by ObjVer strings; currentUserID defaults
        /// to -1 when the caller passes none.
        /// </summary>
        CommittedRuleVaultModifications ExecuteAndCommit(Vault vault, string triggerObjVerString, string vaultSearchObjVerString, string ruleName, ExecutionContext executionContext, MFEventHandlerType eventType, int currentUserID = -1);
    }
}
