/*
 * Runs three background task processors that are listed on the dashboard: on-demand recalculation
 * for the module named in the directive, a daily periodic recalculation across all property-based
 * modules, and an e-mail digest run for a single rule named in the directive. Each processor
 * pushes NLog scope properties first, so every log entry written during the work carries task and
 * module identifiers. Exceptions thrown by module work are caught and logged as warnings rather
 * than rethrown. The digest processor resolves the module from the rule type, reads the rule's
 * last execution from the scheduled-rules configuration manager, and passes that value to the
 * module.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using MFiles.VAF.Extensions.Dashboards;
using MFilesAPI;
using NLog;
using System;
using System.Linq;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Module;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Module.Modules.PropertyBased;
using Fenleno.ExtensionKit.Modules.EmailNotifications;
using Fenleno.ExtensionKit.Modules.EmailNotifications.Config;
using Fenleno.ExtensionKit.Modules.AutoStateTransition;
using Fenleno.ExtensionKit.Modules.Notifications;

namespace Fenleno.ExtensionKit.VAF
{
    public partial class VaultApplication : Fenleno.ExtensionKit.Common.ScheduledRules.VaultApplicationWithScheduledRules<Config.Configuration>
    {
        #region Admin task definitions.  

        /// <summary>
        /// Manually invoked recalculation rule.
        /// </summary>
        /// <param name="job"></param>
        [ShowOnDashboard("On-demand property recalculation", Description = "Manually triggered recalculation.")]
        [TaskProcessor("Fenleno.ExtensionKit.VAF.VaultApplication.Recalculate", "Recalculate", TransactionMode = TransactionMode.Unattended)]
        [TaskExceptionBehavior(TaskProcessingJobResult.FailImmediately,
            "0x8004000B", "0x800408A4"
        )]
        public void RecalculateRule(ITaskProcessingJob<RecalculateTaskDirective> job)
        {
            // These scope values are disposed when the method returns, so they tag only the log
            // entries written during this job.
            using var moduleName = ScopeContext.PushProperty("ModuleName", job?.Directive?.ModuleName);
            using var taskId = ScopeContext.PushProperty("TaskID", job?.TaskInfo?.TaskID);
            // Nothing runs unless the lookup yields an IPropertyBasedModule; a null result or a
            // module of another kind falls through to the empty default branch.
            switch (GetModuleByName(job?.Directive?.ModuleName))
            {
                case IPropertyBasedModule module:
                    // Pushing ModuleName again gives the inner scope the resolved module's own
                    // name, which is used for log entries inside this block in place of the
                    // directive's value.
                    using (var modulename = ScopeContext.PushProperty("ModuleName", module?.Name))
                    using (var modulekey = ScopeContext.PushProperty("ModuleKey", module?.Key))
                    using (var moduleeventid = ScopeContext.PushProperty("EventId", module?.EventId))
                        try
                        {
                            // The cancellation callback is re-evaluated on each call, so the
                            // module can check for a cancellation request while it runs; it
                            // returns false when the job is null.
                            if (module != null)
                                module.RecalculateOnDemand(job?.Vault, () => job?.IsTaskCancellationRequested == true);
                        }
                        catch (Exception ex)
                        {
                            logger.Warn(ex, "Error executing task {TaskID} in module {Module} with the following directive {TaskDirective}", job?.TaskInfo?.TaskID, module?.Name, job?.Directive);
                        }
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Daily recalculation rule.
        /// </summary>
        /// <param name="job"></param>
        [ShowOnDashboard("Daily property recalculation", Description = "Daily property recalculation that can be configured in advanced settings.")]
        [TaskProcessor("Fenleno.ExtensionKit.VAF.VaultApplication.DailyPropertyRecalculation", "DailyPropertyRecalculation", TransactionMode = TransactionMode.Unattended)]
        [TaskExceptionBehavior(TaskProcessingJobResult.FailImmediately,
            "0x8004000B", "0x800408A4"
        )]
        public void DailyPropertyRecalculation(ITaskProcessingJob<TaskDirective> job)
        {
            using var taskId = ScopeContext.PushProperty("TaskID", job?.TaskInfo?.TaskID);
            // If GetModules returns null, the empty fallback turns the loop into a no-op; any
            // module that is not IPropertyBasedModule is filtered out before the cast.
            foreach (var module in GetModules()?.Where(m => m is IPropertyBasedModule).Select(m => m as IPropertyBasedModule) ?? Enumerable.Empty<IPropertyBasedModule>())
            {
                // These using declarations are scoped to the loop body, so they are disposed at
                // the end of each iteration and every module's log entries carry only its own
                // values.
                using var modulename = ScopeContext.PushProperty("ModuleName", module?.Name);
                using var modulekey = ScopeContext.PushProperty("ModuleKey", module?.Key);
                using var moduleeventid = ScopeContext.PushProperty("EventId", module?.EventId);
                // The try is per module, so a failure in one module is logged and the remaining
                // modules still run.
                try
                {
                    if (module != null)
                        module.RecalculatePeriodic(job?.Vault);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Error executing task {TaskID} in module {Module} with the following directive {TaskDirective}", job?.TaskInfo?.TaskID, module?.Name, job?.Directive);
                }
            }
        }

        /// <summary>
        /// E-mail digest rule.
        /// </summary>
        /// <param name="job"></param>
        [ShowOnDashboard("E-mail digest rules", Description = "E-mail digest rules.")]
        [TaskProcessor("Fenleno.ExtensionKit.VAF.VaultApplication.EmailNotifications.Digest", "EmailDigest", TransactionMode = TransactionMode.Unattended)]
        [TaskExceptionBehavior(TaskProcessingJobResult.FailImmediately,
            "0x8004000B", "0x800408A4"
        )]
        public void EmailDigestRule(ITaskProcessingJob<GenericTaskDirective<string, string>> job)
        {
            using var modulename = ScopeContext.PushProperty("ModuleName", EmailNotificationsModule?.Name);
            using var modulekey = ScopeContext.PushProperty("ModuleKey", EmailNotificationsModule?.Key);
            using var moduleeventid = ScopeContext.PushProperty("EventId", EmailNotificationsModule?.EventId);
            using var taskId = ScopeContext.PushProperty("TaskID", job?.TaskInfo?.TaskID);

            // Item1 holds the rule name and Item2 the rule type; both are null when the job or its
            // directive is missing.
            var ruleName = job?.Directive?.Item1;
            var ruleType = job?.Directive?.Item2;
            logger.Trace("Executing digest {RuleType} rule {RuleName} in task {TaskID}", ruleType, ruleName, job?.TaskInfo?.TaskID);

            // Set rule execution timestamp to current execution timestamp.

            var executionTimestamp = job?.TaskInfo?.ActivationTimestamp.ToDateTime(DateTimeKind.Utc);
            // The timestamp is nullable because of the null-conditional chain; a missing or
            // default activation timestamp falls back to the current local time.
            if (executionTimestamp == null || executionTimestamp == default(DateTime))
                executionTimestamp = DateTime.Now;
            // Inside the interpolated string the doubled braces become single braces, so NLog
            // still receives {RuleType}-style placeholders filled from the arguments.
            logger.Trace($"Checking digest {{RuleType}} rule {{RuleName}}. Using task activation timestamp {{DigestTaskActivationTs}}", ruleType, ruleName, executionTimestamp);

            // Get rule module based on rule type.

            if (!TryGetModuleByRuleType(ruleType, out var moduleBased) || moduleBased == null)
            {
                // A failed lookup or a null module ends the job quietly, with only a trace entry.
                logger.Trace("Unable to get rule module for {RuleType} rule {RuleName}. Rule will not be executed.", ruleType, ruleName);
                return;
            }

            // Besides rejecting other module kinds, the pattern binds notificationsModule, which
            // is used for the digest call below.
            if (moduleBased is not INotificationsModule notificationsModule)
            {
                logger.Trace("Module {ModuleName} ({ModuleKey}) for {RuleType} rule {RuleName} is not notifications module. Rule will not be executed.", moduleBased.Name, moduleBased.Key, ruleType, ruleName);
                return;
            }

            // These values replace the e-mail module values pushed at the start, so later entries
            // identify the module that owns the rule.
            using var ruleModulename = ScopeContext.PushProperty("ModuleName", moduleBased.Name);
            using var ruleModulekey = ScopeContext.PushProperty("ModuleKey", moduleBased.Key);
            using var ruleModuleeventid = ScopeContext.PushProperty("EventId", moduleBased.EventId);
            using var ruleTaskId = ScopeContext.PushProperty("TaskID", job?.TaskInfo?.TaskID);

            // The enabled check comes after the scope push, so the disabled-module trace is tagged
            // with that module's properties.
            if (!moduleBased.Enabled)
            {
                logger.Trace("Module {ModuleName} is disabled. Rule {RuleName} will not be executed.", moduleBased.Name, ruleName);
                return;
            }

            // Get last execution timestamp.

            var lastExecutionTimestamp = ScheduledRulesConfigurationManager?.GetLastRuleExecution(ruleName, ruleType, executionTimestamp.Value.ToLocalTime());

            // The last execution value is null when ScheduledRulesConfigurationManager is null;
            // the lookup receives the execution timestamp converted to local time.
            logger.Trace("Checking digest rule {RuleName} for period after {LastExecution}.", ruleName, lastExecutionTimestamp);

            try
            {
                // The last execution value is passed as the start of the period to check, as the
                // preceding trace entry states.
                notificationsModule.ProcessDigestBasedRule(
                    job?.Vault,
                    ruleName, lastExecutionTimestamp);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the method returns normally after a
                // failed digest run.
                logger.Warn(ex, "Error executing rule {RuleName} in task {TaskID} in module {Module} on source {Obj} with the following directive {TaskDirective}",
                    ruleName,
                    job?.TaskInfo?.TaskID, moduleBased.Name, job?.Directive);
            }

        }

        #endregion
    }


}
