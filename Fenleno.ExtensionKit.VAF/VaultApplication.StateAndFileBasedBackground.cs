/*
 * Runs background rule tasks for state-based and file-based modules, each in a transactional and a
 * non-transactional form. Every method returns early on a null module or job, parses the source
 * object ID from the task directive, narrows the directive's rules to the matching background
 * subset, and hands both to the module's ExecuteInBackground. Transactional variants run inside
 * job.Commit with the vault it supplies, while the others use job.Vault directly. Each run pushes
 * the task ID into the NLog scope so log lines written during it carry that property.
 */
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using System.Linq;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Module.Modules.StateBased;
using Fenleno.ExtensionKit.Modules.DocumentProcessing;

namespace Fenleno.ExtensionKit.VAF
{
    /// <summary>
    /// M-Files vault application.
    /// </summary>
    /// <remarks>
    /// This controls the lifetime of the vault application and the server-side event handlers belonging to the application
    /// </remarks>
    public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
    {
        /// <summary>
        /// Rules here are filtered through the static DocumentProcessingModule, not the passed
        /// module; if that member is null, rules is null and is still passed on.
        /// </summary>
        private static void ExecuteStateBasedModuleRulesInBackgroundWithTransaction(IStateBasedModule stateBasedModule,
           ITaskProcessingJob<ExecuteRuleTaskDirective> job)
        {
            if (job == null ||
                stateBasedModule == null)
                return;
            // Parsing and filtering happen before Commit, so they run outside the transaction.
            var id = MFUtils.ParseObjIDString(job.Directive?.SourceObjIDString);
            var rules = DocumentProcessingModule?.GetBackgroundTransactionalRules(job.Directive?.Rules)?.ToList();
            job.Commit(vault =>
            {
                using (NLog.ScopeContext.PushProperty("TaskID", job.TaskInfo?.TaskID))
                {
                    // A missing directive or state ID yields -1 as the state argument.
                    stateBasedModule.ExecuteInBackground(
                        id,
                        vault, rules, job.Directive?.SourceObjStateId ?? -1);
                }
            });
        }

        private static void ExecuteStateBasedModuleRulesInBackgroundWithoutTransaction(IStateBasedModule stateBasedModule,
          ITaskProcessingJob<ExecuteRuleTaskDirective> job)
        {
            if (stateBasedModule == null ||
                job == null)
                return;
            var id = MFUtils.ParseObjIDString(job.Directive?.SourceObjIDString);
            var rules = DocumentProcessingModule?.GetBackgroundNonTransactionalRules(job.Directive?.Rules)?.ToList();
            // Without Commit, the rules act on job.Vault directly, with no enclosing transaction
            // from this method.
            using (NLog.ScopeContext.PushProperty("TaskID", job.TaskInfo?.TaskID))
            {
                stateBasedModule.ExecuteInBackground(
                    id,
                    job.Vault, rules, job.Directive?.SourceObjStateId ?? -1);
            }
        }

        private static void ExecuteFileBasedModuleRulesInBackgroundWithTransaction(Fenleno.ExtensionKit.Module.Modules.FileBased.IFileBasedModule fileBasedModule,
           ITaskProcessingJob<ExecuteRuleTaskDirective> job)
        {
            if (job == null ||
                fileBasedModule == null)
                return;
            var id = MFUtils.ParseObjIDString(job.Directive?.SourceObjIDString);
            var rules = fileBasedModule.GetBackgroundTransactionalRules(job.Directive?.Rules)?.ToList();
            job.Commit(vault =>
            {
                using (NLog.ScopeContext.PushProperty("TaskID", job.TaskInfo?.TaskID))
                {
                    // Unlike the state-based path, no state ID is passed to file-based modules.
                    fileBasedModule.ExecuteInBackground(
                        id,
                        vault, rules);
                }
            });
        }

        private static void ExecuteFileBasedModuleRulesInBackgroundWithoutTransaction(Fenleno.ExtensionKit.Module.Modules.FileBased.IFileBasedModule fileBasedModule,
          ITaskProcessingJob<ExecuteRuleTaskDirective> job)
        {
            if (fileBasedModule == null ||
                job == null)
                return;
            var id = MFUtils.ParseObjIDString(job.Directive?.SourceObjIDString);
            // A null result from the rule filter reaches ExecuteInBackground as a null list.
            var rules = fileBasedModule?.GetBackgroundNonTransactionalRules(job.Directive?.Rules)?.ToList();
            using (NLog.ScopeContext.PushProperty("TaskID", job.TaskInfo?.TaskID))
            {
                fileBasedModule.ExecuteInBackground(
                    id,
                    job.Vault, rules);
            }
        }
    }
}
