/*
 * Splits trigger-based execution into two steps. ExecuteRulesInMemory yields
 * UncommittedRuleModifications without returning anything committed. Each can later be passed to
 * CommitRuleModifications.
 */
using System.Collections.Generic;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.VaultModifications;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    public interface ITriggerBasedModuleHybrid : ITriggerBasedModule
    {
        IEnumerable<UncommittedRuleModifications> ExecuteRulesInMemory(ObjID obj, Vault vault, IEnumerable<(string RuleName, TriggerMatchType MatchType)> rules);

        /// <summary>
        /// ExecutionContext carries the Common prefix because this file declares no alias;
        /// currentUserID defaults to -1.
        /// </summary>
        CommittedRuleVaultModifications CommitRuleModifications(UncommittedRuleModifications modifications, Vault vault, Common.ExecutionContext executionContext, MFEventHandlerType eventType, int currentUserID = -1);
    }
}
