using Fenleno.ExtensionKit.Common.OperationExecution;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Module.Modules;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Module.Modules.FileBased
{
    /// <summary>
    /// Generic interface for a module of the EK framework
    /// </summary>
    public interface IFileBasedModule: IEKModule
    {
        /// <summary>
        /// Execute rules in the background
        /// </summary>
        /// <param name="objID"></param>
        /// <param name="vault"></param>
        /// <param name="rules"></param>
        void ExecuteInBackground(ObjID objID, Vault vault, IEnumerable<FileBasedRule> rules);

        /// <summary>
        /// Get valid transactional rules
        /// </summary>
        /// <param name="rules"></param>
        /// <returns></returns>
        IEnumerable<FileBasedRule> GetBackgroundTransactionalRules(IEnumerable<(string rule, Common.Config.Common.TriggerMatchType matchType)> rules);

        /// <summary>
        /// Get valid non-transactional rules
        /// </summary>
        /// <param name="rules"></param>
        /// <returns></returns>
        IEnumerable<FileBasedRule> GetBackgroundNonTransactionalRules(IEnumerable<(string rule, Common.Config.Common.TriggerMatchType matchType)> rules);

        /// <summary>
        /// Orchestrate a rule
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="permanentVault"></param>
        /// <param name="triggerObj"></param>
        /// <param name="vaultSearchResult"></param>
        /// <param name="executionContext"></param>
        /// <returns></returns>
        OperationResult OrchestrateRule(FileBasedRule rule, Vault permanentVault, ObjVerEx triggerObj, ObjVerEx vaultSearchResult, Common.ExecutionContext executionContext);

        /// <summary>
        /// Get orchestrated rules
        /// </summary>
        /// <returns></returns>
        IEnumerable<FileBasedRule> GetOrchestratedRules();
    }
}
