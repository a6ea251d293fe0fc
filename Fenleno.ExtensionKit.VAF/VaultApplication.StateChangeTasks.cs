/*
 * Handles background task-queue jobs for rules. Jobs for hybrid rule modules are computed in
 * memory and then written inside the job's own commit. Extended object template directives are
 * handed to their module. Directives for one module, chosen by key, either move a source object
 * into a workflow state or remove its state. Each public task processor stops quietly when the job
 * or its module is missing, tags log output with module and task details, and catches failures and
 * logs them as warnings instead of passing them on.
 */
using System;
using System.Collections.Generic;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Extensions;
using MFiles.VAF.Extensions.Dashboards;
using MFiles.VAF.MultiserverMode;

using MFilesAPI;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using NLog;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Execution;
using Fenleno.ExtensionKit.Module.ModuleAdministration;
using Fenleno.ExtensionKit.Common.Enums;
using Fenleno.ExtensionKit.Common.ModulePermissions;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Common.Exceptions;

using Fenleno.ExtensionKit.Modules.PropertyCalculations;
using Fenleno.ExtensionKit.Modules.AutoProperties;
using Fenleno.ExtensionKit.Modules.AutoStateTransition;
using Fenleno.ExtensionKit.Modules.EmailNotifications;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments;
using Fenleno.ExtensionKit.Modules.PropertyOperations;
using Fenleno.ExtensionKit.Modules.DocumentProcessing;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties;
using Fenleno.ExtensionKit.Modules.ObjectCreator;
using Fenleno.ExtensionKit.Modules.PropertyBuilder;
using Fenleno.ExtensionKit.Modules.Validator;
using Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions;
using Fenleno.ExtensionKit.Modules.SqlIntegration;
using Fenleno.ExtensionKit.Modules.ExtensionMethods;
using Fenleno.ExtensionKit.Modules.HttpIntegration;
using Fenleno.ExtensionKit.Modules.ExcelIntegration;
using Fenleno.ExtensionKit.Modules.ExcelWriter;
using Fenleno.ExtensionKit.Modules.WordIntegration;
using Fenleno.ExtensionKit.Modules.WordWriter;
using Fenleno.ExtensionKit.Modules.Reporting;
using Fenleno.ExtensionKit.Modules.Versioning;
using Fenleno.ExtensionKit.Modules.DataTransfer;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync;
using Fenleno.ExtensionKit.Modules.Orchestrator;

using Fenleno.ExtensionKit.Modules.Notifications;
using System.Net.Mail;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Security.Policy;
using Newtonsoft.Json;

using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;

using Fenleno.ExtensionKit.Module.Extensions;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using System.Diagnostics;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Module;

namespace Fenleno.ExtensionKit.VAF
{
	public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
	{
        /// <summary>
        /// Holds the job, the module, the rule list and the computed modifications together, so the
        /// retry delegate and the commit delegate both read them from one captured object.
        /// </summary>
        class HybridCommitState
        {
            public ITaskProcessingJob<ExecuteRuleTaskDirective> job;
            public ITriggerBasedModuleHybrid hybridModule;
            public List<(string Rule, TriggerMatchType TriggerMatchType)> transactionalRules;
            public IEnumerable<UncommittedRuleModifications> uncommittedRuleModifications;
        }

        /// <summary>
        /// Works in two phases. First the hybrid module runs the transactional rules against the
        /// source object and returns modifications without saving them. Then the job's commit
        /// callback writes each modification to the vault it supplies. All rule logic runs before
        /// the commit starts, so the commit only applies work that is already computed.
        /// </summary>
        private static void CommitHybridModuleJobInBackgroundTransaction(ITaskProcessingJob<ExecuteRuleTaskDirective> job, List<(string Rule, TriggerMatchType TriggerMatchType)> transactionalRules, ITriggerBasedModuleHybrid hybridModule)
        {
            HybridCommitState state = new HybridCommitState();

            state.job = job;
            state.hybridModule = hybridModule;
            state.transactionalRules = transactionalRules;
            log.Trace("Performing transactional changes in memory for rules {Rules} and source {Obj}.", state.transactionalRules, state.job.Directive?.SourceObjIDString);
            // A blank or missing source ID string gives Retry a null object ID. Otherwise Retry
            // gets the parsed ID together with the delegate that does the in-memory run.
            state.uncommittedRuleModifications = state.hybridModule.Retry(String.IsNullOrWhiteSpace(state.job.Directive?.SourceObjIDString) ? null : MFUtils.ParseObjIDString(state.job.Directive.SourceObjIDString), () =>
            {
                return state.hybridModule.ExecuteRulesInMemory(MFUtils.ParseObjIDString(state.job.Directive?.SourceObjIDString), state.job.Vault, state.transactionalRules);
            });
            // Replacing a null result with an empty list lets the commit loop run zero times
            // instead of failing.
            if (state.uncommittedRuleModifications == null)
                state.uncommittedRuleModifications = new List<UncommittedRuleModifications>();
            log.Trace("Commiting transactional changes for rules {Rules} and source {Obj}.", state.transactionalRules, state.job.Directive?.SourceObjIDString);
            state.job.Commit(vault =>
            {
                // Every modification is committed with the internal execution context and the
                // default event handler type, so nothing here ties the write to a particular vault
                // event.
                foreach (var changes in state.uncommittedRuleModifications) state.hybridModule.CommitRuleModifications(changes, vault, Fenleno.ExtensionKit.Common.ExecutionContext.Internal, default(MFEventHandlerType));
            });
        }

        /// <summary>
        /// Runs in an isolated transaction. For the two listed error codes the queue is cancelled
        /// rather than the job failed. Unlike the other processors, this one takes its module from
        /// a property and not from a key in the directive.
        /// </summary>
        [HideOnDashboard]
        [TaskProcessor("Fenleno.ExtensionKit.VAF.VaultApplication.Rules",
            "ExtendedObjectTemplate",
            TransactionMode = TransactionMode.Isolated)]
        [TaskExceptionBehaviorAttribute
        (
            TaskProcessingJobResult.CancelQueue,
            "0x8004000B",//Cancel queue on duplicate names
            "0x800408A4" //Cancel queue on no items selected
        )]
        public void ExtendedTemplatesBackground(ITaskProcessingJob<ExtendedObjectTemplateTaskDirective> job)
		{
			if (job == null)
				return;
			var module = ExtendedObjectTemplatesModule;
			if (module == null)
				return;

			// Each pushed property stays on every log entry written inside these using blocks and
			// is removed when its block ends.
			using (ScopeContext.PushProperty("ModuleName", module.Name))
			using (ScopeContext.PushProperty("ModuleKey", module.Key))
			using (ScopeContext.PushProperty("EventId", module.EventId))
			using (ScopeContext.PushProperty(nameof(job.TaskInfo.TaskID), job.TaskInfo?.TaskID))
			{
				var id = MFUtils.ParseObjIDString(job.Directive?.SourceObjIDString);
				try
				{
					// Runs against PermanentVault rather than job.Vault. When the directive or its
					// user ID is null, -1 is passed as the user.
					module.ExecuteInBackground(PermanentVault, id, job.Directive?.UserID ?? -1);
				}
				catch (Exception ex)
				{
					// The exception is logged and not rethrown, so the method ends normally even
					// when the module fails.
					log.Warn(ex, "Error executing task {TaskID} in module {Module} on source {Obj} with the following directive {TaskDirective}", job?.TaskInfo?.TaskID, module.Name, job?.Directive?.SourceObjIDString, job?.Directive);
				}
			}
		}
        /// <summary>
        /// Finds the module named by the directive's ModuleKey and stops if there is none. It then
        /// calls the static overload and logs any exception as a warning. Uses an isolated
        /// transaction, and the listed error codes fail the job.
        /// </summary>
        [HideOnDashboard]
        [TaskProcessor("Fenleno.ExtensionKit.VAF.VaultApplication.Rules",
            "ChangeStateInRule",
            TransactionMode = TransactionMode.Isolated)]
        [TaskExceptionBehaviorAttribute
        (
            TaskProcessingJobResult.FailJob,
            "0x8004000B",//Fail job on duplicate names
            "0x800408A4" //Fail job on no items selected
        )]
        public void ChangeStateInRule(ITaskProcessingJob<ChangeStateInRuleTaskDirective> job)
        {
            if (job == null)
                return;
            var module = GetModuleByKey(job.Directive?.ModuleKey);
            if (module == null)
                return;

            using (ScopeContext.PushProperty("ModuleName", module?.Name))
            using (ScopeContext.PushProperty("ModuleKey", module?.Key))
            using (ScopeContext.PushProperty("EventId", module?.EventId))
            {
                try
                {
                    ChangeStateInRule(job, module);
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "Error executing task {TaskID} in module {Module} on source {Obj} with the following directive {TaskDirective}", job?.TaskInfo?.TaskID, module.Name, job?.Directive?.SourceObjIDString, job?.Directive);
                }
            }
        }
        /// <summary>
        /// Loads the source object and compares its current workflow and state with the directive.
        /// It checks the object out and writes a new version only when they differ. For example, an
        /// object already in workflow 5, state 12, with a directive of 5 and 12, is left untouched.
        /// These properties are pushed again here, with the task ID added, so the overload tags its
        /// own log output.
        /// </summary>
        private static void ChangeStateInRule(ITaskProcessingJob<ChangeStateInRuleTaskDirective> job, IEKModule module)
        {
            using (ScopeContext.PushProperty("ModuleName", module?.Name))
            using (ScopeContext.PushProperty("ModuleKey", module?.Key))
            using (ScopeContext.PushProperty("EventId", module?.EventId))
            using (ScopeContext.PushProperty(nameof(job.TaskInfo.TaskID), job?.TaskInfo?.TaskID))
            {
                ObjID id = MFUtils.ParseObjIDString(job?.Directive?.SourceObjIDString);
                // The method returns without error when there is no source object ID.
                if (id == null)
                    return;

                var objVer = new ObjVerEx(job.Vault, id.Type, id.ID);
                if (!(objVer.Workflow == job.Directive?.Workflow && objVer.State == job.Directive.State))
                {
                    objVer.CheckOut();
                    try
                    {
                    // The code treats -1 for both workflow and state as a request to remove both
                    // properties rather than to set them.
                    if (job.Directive?.Workflow == -1 && job.Directive.State == -1)
                    {
                        objVer.RemoveProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow);
                        objVer.RemoveProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState);
                    }
                    else
                        objVer.SetWorkflowState(job.Directive != null ? (MFIdentifier)job.Directive.Workflow : null, job.Directive != null ? (MFIdentifier)job.Directive.State : null);
                    objVer.TrySetLabel();

                    // Properties are saved on the checked-out version before check-in, which makes
                    // the change a new object version.
                    objVer.SaveProperties();
                    objVer.CheckIn();
                    }
                    catch
                    {
                        // Undoing the checkout keeps a failure from leaving the object checked
                        // out. The rethrow lets the public processor log the error.
                        job.Vault.ObjectOperations.UndoCheckout(objVer.ObjVer);
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same pattern as ChangeStateInRule: the module is found from the directive
        /// key, the work is done by the overload that takes the job and the module, and any
        /// exception is logged as a warning and not rethrown.
        /// </summary>
        [HideOnDashboard]
        [TaskProcessor("Fenleno.ExtensionKit.VAF.VaultApplication.Rules",
            "RemoveStateInRule",
            TransactionMode = TransactionMode.Isolated)]
        [TaskExceptionBehaviorAttribute
        (
            TaskProcessingJobResult.FailJob,
            "0x8004000B",//Fail job on duplicate names
            "0x800408A4" //Fail job on no items selected
        )]
        public void RemoveStateInRule(ITaskProcessingJob<RemoveStateInRuleTaskDirective> job)
        {
            if (job == null)
                return;
            var module = GetModuleByKey(job.Directive?.ModuleKey);
            if (module == null)
                return;

            using (ScopeContext.PushProperty("ModuleName", module?.Name))
            using (ScopeContext.PushProperty("ModuleKey", module?.Key))
            using (ScopeContext.PushProperty("EventId", module?.EventId))
            {
                try
                {
                    RemoveStateInRule(job, module);
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "Error executing task {TaskID} in module {Module} on source {Obj} with the following directive {TaskDirective}", job?.TaskInfo?.TaskID, module.Name, job?.Directive?.SourceObjIDString, job?.Directive);
                }
            }
        }
    }
}
