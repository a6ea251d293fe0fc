/*
 * Connects vault events and background task jobs to the application's modules. Delete, destroy and
 * undelete events run property calculation, and transaction rollback is passed to the SQL and HTTP
 * integration modules. The data transfer module is started, reconfigured, validated and given
 * object events through the same Enrich/TryEnrich wrappers. Two task processors on one queue
 * handle ExecuteRuleTaskDirective jobs: each looks up the module by key, waits, pushes logging
 * scope properties and dispatches by module kind, either inside a full transaction or with none.
 * Failures are logged and rethrown so the listed error codes lead to a retry.
 */
using System;
using System.Collections.Generic;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Extensions.Dashboards;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Module.Modules.FileBased;
using Fenleno.ExtensionKit.Module.Modules.StateBased;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.DataTransfer;
using Fenleno.ExtensionKit.VAF.Config;
using ValidationFinding = MFiles.VAF.Configuration.ValidationFinding;

namespace Fenleno.ExtensionKit.VAF
{
    public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
    {
        /// <summary>
        /// The same body runs after destroy, delete and undelete, so env is the only thing that
        /// tells the three events apart.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterDestroyObject)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterDeleteObject)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterUndeleteObject)]
        public void OnDeleteDestroyEventHandlerWithEnrichment(EventHandlerEnvironment env)
        {
            Enrich(PropertyCalculationsModule, () => CalculatePropertiesOnDeleteDestroyEventHandler(env));
        }

        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeRollbackTransaction)]
        public void BeforeRollbackTransaction(EventHandlerEnvironment env)
        {
            // Each module gets its own Enrich call, SQL integration first and HTTP integration
            // second. SQL receives only the transaction ID's display text, while HTTP receives the
            // whole environment.
            Enrich(SqlIntegrationModule, () => SqlIntegrationModule.RollbackEventHandler(env.CurrentTransactionID.DisplayValue));
            Enrich(HttpIntegrationModule, () => HttpIntegrationModule.BeforeRollbackTransaction(env));
        }

        public void InitializeDataTransferModule()
        {
            // The generic argument names the module type, and null is passed where the other calls
            // pass the module instance.
            this.Enrich<DataTransferModule>(null, DataTransferModule_Startup);
        }

        public void UpdateDataTransferModule(Configuration old, Configuration @new)
        {
            // Either configuration may be null, in which case the null-conditionals pass null
            // sections. Environments are taken only from the new configuration.
            TryEnrich(
                DataTransferModule,
                () => DataTransferModule.OnConfigUpdate(PermanentVault, old?.DataTransfer, @new?.DataTransfer, @new?.Environments),
                "There was an error updating module configuration.");
        }

        public IEnumerable<ValidationFinding> ValidateDataTransferModule(Configuration config)
        {
            // The findings come from the module's Validate. A null config reaches Validate as a
            // null section rather than being rejected here.
            return this.TryEnrich<IEnumerable<ValidationFinding>>(
                DataTransferModule,
                () => DataTransferModule.Validate(config?.DataTransfer),
                "There was an error validating module configuration.");
        }

        private void DataTransferEventHandler(EventHandlerEnvironment env)
        {
            // The handler returns without error if there is no environment or no object version,
            // if React rejects the event, or if the module is absent.
            if (env?.ObjVerEx == null)
                return;

            if (!React(env))
                return;

            // The module is read into a local once, so the null check and the call below use the
            // same instance.
            var module = DataTransferModule;
            if (module == null)
                return;

            // The DataTransfer section of the current configuration may be null and is passed on
            // as is.
            module.EventHandler(
                PermanentVault,
                Configuration?.DataTransfer,
                env.ObjVerEx,
                env.CurrentUserID,
                env.CurrentTransactionID.DisplayValue,
                env.EventType);
        }

        /// <summary>
        /// The transactional processor shares its queue with the unsafe one below, and the task
        /// type decides which one runs a job. A thrown exception whose code matches either listed
        /// string makes the job retry.
        /// </summary>
        [ShowOnDashboard("Background transactional rules", Description = "Rules set to run in background transaction.")]
        [TaskProcessor("Fenleno.ExtensionKit.VAF.VaultApplication.Rules", "ExecuteRuleTransaction", TransactionMode = TransactionMode.Full)]
        [TaskExceptionBehavior(TaskProcessingJobResult.Retry, new string[] { "0x8004000B", "0x800408A4" })]
        public void ExecuteRulesInBackgroundTransaction(ITaskProcessingJob<ExecuteRuleTaskDirective> job)
        {
            // A null or unknown module key throws here, before the try, so the warning in the
            // catch below is not logged for it.
            var module = GetModuleByKey(job?.Directive?.ModuleKey);
            if (module == null)
                throw new Exception("Unrecognized module: " + job?.Directive?.ModuleKey);

            // The wait happens before any scope property is pushed or any rule runs, and it gets
            // the directive's rules even when they are null.
            WaitForConfiguredAmountOfTime(module, job?.Directive?.Rules);

            // The scope properties stay in place until after the catch block, so the warning
            // logged there still carries the module name, key, event ID and task ID.
            using (ScopeContext.PushProperty("ModuleName", module.Name))
            using (ScopeContext.PushProperty("ModuleKey", module.Key))
            using (ScopeContext.PushProperty("EventId", module.EventId))
            using (ScopeContext.PushProperty("TaskID", job?.TaskInfo?.TaskID))
            {
                try
                {
                    // Checks run in order, so a module that implements several interfaces is
                    // treated as trigger-based first, then state-based. A module that matches none
                    // runs nothing, and the job finishes without error.
                    if (module is ITriggerBasedModule triggerBasedModule)
                        ExecuteTriggerBasedModuleRulesInBackgroundTransaction(triggerBasedModule, job);
                    else if (module is IStateBasedModule stateBasedModule)
                        ExecuteStateBasedModuleRulesInBackgroundWithTransaction(stateBasedModule, job);
                    else if (module is IFileBasedModule fileBasedModule)
                        ExecuteFileBasedModuleRulesInBackgroundWithTransaction(fileBasedModule, job);
                }
                catch (Exception ex)
                {
                    // Exceptions from rule execution are logged as warnings and rethrown, so
                    // the retry-on-HRESULT behavior above applies to them as well.
                    logger.Warn(
                        ex,
                        "Error executing task {TaskID} in module {Module} on source {Obj} with the following directive {TaskDirective}",
                        job?.TaskInfo?.TaskID,
                        module.Name,
                        job?.Directive?.SourceObjIDString,
                        job?.Directive);
                    // A bare throw keeps the original exception and stack trace, so the exception
                    // behavior can still match its code.
                    throw;
                }
            }
        }

        /// <summary>
        /// Unsafe mode runs the rules with no surrounding transaction, unlike the processor above.
        /// </summary>
        [ShowOnDashboard("Background non-transactional rules", Description = "Rules set to run in background, with no transaction.")]
        [TaskProcessor("Fenleno.ExtensionKit.VAF.VaultApplication.Rules", "ExecuteRuleNoTransaction", TransactionMode = TransactionMode.Unsafe)]
        [TaskExceptionBehavior(TaskProcessingJobResult.Retry, new string[] { "0x8004000B", "0x800408A4" })]
        public void ExecuteRulesInBackgroundNoTransaction(ITaskProcessingJob<ExecuteRuleTaskDirective> job)
        {
            // As above, a missing module throws outside the try and skips the warning log.
            var module = GetModuleByKey(job?.Directive?.ModuleKey);
            if (module == null)
                throw new Exception("Unrecognized module: " + job?.Directive?.ModuleKey);

            WaitForConfiguredAmountOfTime(module, job?.Directive?.Rules);

            using (ScopeContext.PushProperty("ModuleName", module.Name))
            using (ScopeContext.PushProperty("ModuleKey", module.Key))
            using (ScopeContext.PushProperty("EventId", module.EventId))
            using (ScopeContext.PushProperty("TaskID", job?.TaskInfo?.TaskID))
            {
                try
                {
                    // The same order of checks as above, this time calling the variants that run
                    // without a transaction.
                    if (module is ITriggerBasedModule triggerBasedModule)
                        ExecuteTriggerBasedModuleRulesInBackgroundWithoutTransaction(triggerBasedModule, job);
                    else if (module is IStateBasedModule stateBasedModule)
                        ExecuteStateBasedModuleRulesInBackgroundWithoutTransaction(stateBasedModule, job);
                    else if (module is IFileBasedModule fileBasedModule)
                        ExecuteFileBasedModuleRulesInBackgroundWithoutTransaction(fileBasedModule, job);
                }
                catch (Exception ex)
                {
                    // As in the transactional processor, rule failures are logged and rethrown
                    // here so the configured retry behavior applies.
                    logger.Warn(
                        ex,
                        "Error executing task {TaskID} in module {Module} on source {Obj} with the following directive {TaskDirective}",
                        job?.TaskInfo?.TaskID,
                        module.Name,
                        job?.Directive?.SourceObjIDString,
                        job?.Directive);
                    // The rethrow lets the retry rule on this processor match the original
                    // exception.
                    throw;
                }
            }
        }
    }
}
