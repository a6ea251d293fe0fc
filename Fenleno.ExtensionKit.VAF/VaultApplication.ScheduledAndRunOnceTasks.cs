/*
 * Runs rule-related background work for a vault application: it clears workflow and state from an
 * object, pauses before rules run, and executes scheduled or manually triggered rules as detached
 * task-queue jobs. Each handler pushes module and task identifiers into the NLog scope, so log
 * lines inside carry them. It then resolves the module and passes rules to the module's
 * ExecuteRuleOnDemand. Rule failures in the two task processors are logged as warnings and not
 * rethrown, so the job still completes. RemoveStateInRule instead undoes its check-out and
 * rethrows.
 */
using MFiles.VAF.AppTasks;
using MFiles.VAF.Extensions.Dashboards;
using MFilesAPI;
using NLog;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;

namespace Fenleno.ExtensionKit.VAF
{
    public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
    {
        /// <summary>
        /// Clears the workflow and state properties of the object named in the directive and saves
        /// the change as a new checked-in version.
        /// </summary>
        private static void RemoveStateInRule(ITaskProcessingJob<RemoveStateInRuleTaskDirective> job, IEKModule module)
        {
            using (ScopeContext.PushProperty("ModuleName", module.Name))
            using (ScopeContext.PushProperty("ModuleKey", module.Key))
            using (ScopeContext.PushProperty("EventId", module.EventId))
            using (ScopeContext.PushProperty("TaskID", job.TaskInfo?.TaskID))
            {
                ObjID objID = MFiles.VAF.Common.MFUtils.ParseObjIDString(job.Directive?.SourceObjIDString);
                // An unparsable source ID ends the job without touching the vault.
                if (objID is null) return;

                MFiles.VAF.Common.ObjVerEx objVerEx = new MFiles.VAF.Common.ObjVerEx(job.Vault, objID.Type, objID.ID);
                // The object must be checked out before its properties can change, and saving and
                // checking in must follow in this order; an exception in between undoes the
                // check-out.
                objVerEx.CheckOut();
                try
                {
                // Workflow and state are both removed, so the object is left with no workflow
                // assignment at all.
                objVerEx.RemoveProperty((MFiles.VAF.Configuration.MFIdentifier)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow);
                objVerEx.RemoveProperty((MFiles.VAF.Configuration.MFIdentifier)MFBuiltInPropertyDef.MFBuiltInPropertyDefState);
                // Runs before SaveProperties so that any label change is saved together with the
                // removals.
                ObjectHelpers.TrySetLabel(objVerEx);
                objVerEx.SaveProperties();
                objVerEx.CheckIn();
                }
                catch
                {
                    // Undoing the check-out keeps the object from staying checked out after a
                    // failure, and the rethrow lets the task framework see the error.
                    job.Vault.ObjectOperations.UndoCheckout(objVerEx.ObjVer);
                    throw;
                }
            }
        }
        /// <summary>
        /// Blocks the calling thread for the module's configured TimeToWait in milliseconds; for
        /// example, 500 sleeps half a second. Zero, a negative value or missing settings mean no
        /// wait. Any exception is logged and swallowed, so a configuration problem skips the wait
        /// instead of failing the caller. The rules are used only for logging.
        /// </summary>
        private void WaitForConfiguredAmountOfTime(IEKModule module, IEnumerable<(string RuleName, Fenleno.ExtensionKit.Common.Config.Common.TriggerMatchType RuleMatchType)>? rules)
        {
            try
            {
                if (module is null) return;
                if (rules is null) return;

                var moduleAdvancedSettings = GetAdvancedModuleConfiguration(module);
                // Materialized once so that both trace messages log the same rule list.
                var ruleNames = rules.ToList();

                // A null settings object makes the lifted comparison false, so no wait happens.
                if (moduleAdvancedSettings?.TimeToWait > 0)
                {
                    logger.Trace("Waiting for {TimeToWaitMs}ms before executing rules {RuleNames} for module {ModuleKey}", moduleAdvancedSettings.TimeToWait, ruleNames, module.Key);
                    Thread.Sleep(moduleAdvancedSettings.TimeToWait);

                    logger.Trace("Time to wait of {TimeToWaitMs}ms elapsed. Rules {RuleNames} can now be executed.", moduleAdvancedSettings.TimeToWait, ruleNames);
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Unable to get advanced configuration for module {ModuleKey}", module?.Key);
            }
        }


        /// <summary>
        /// Directive Item1 is the rule name and Item2 the rule type; the type selects the module
        /// and the name selects the rule within it.
        /// </summary>
        [ShowOnDashboard("Scheduled rules", Description = "Scheduled rules.")]
        [TaskProcessor("Fenleno.ExtensionKit.VAF.VaultApplication.Scheduled", "Scheduled", TransactionMode = TransactionMode.Detached)]
        [TaskExceptionBehavior(TaskProcessingJobResult.Fatal, "0x8004000B", "0x800408A4")]
        public void ScheduledRule(ITaskProcessingJob<GenericTaskDirective<string, string>> job)
        {
            using (ScopeContext.PushProperty("TaskID", job?.TaskInfo?.TaskID))
            {
                var ruleName = job?.Directive?.Item1;
                var ruleType = job?.Directive?.Item2;

                logger.Trace("Executing scheduled {RuleType} rule {RuleName}.", ruleType, ruleName);

                if (!TryGetModuleByRuleType(ruleType, out var module))
                {
                    logger.Trace("Unable to get rule module for {RuleType} rule {RuleName}. Rule will not be executed.", ruleType, ruleName);
                    return;
                }
                using (ScopeContext.PushProperty("ModuleName", module?.Name))
                using (ScopeContext.PushProperty("ModuleKey", module?.Key))
                using (ScopeContext.PushProperty("EventId", module?.EventId))
                {
                    // Only trigger-based modules expose scheduled rules, so any other module ends
                    // the job quietly.
                    if (module is not ITriggerBasedModule triggerBasedModule)
                    {
                        logger.Trace("{ModuleName} module is not trigger-based. {RuleType} rule {RuleName}. Rule will not be executed.", module?.Name, ruleType, ruleName);
                        return;
                    }
                    var scheduledRules = triggerBasedModule.GetScheduledRules();
                    // The name match is exact and case-sensitive, and null entries are skipped; if
                    // names are duplicated, the first rule wins.
                    var rule = scheduledRules?.FirstOrDefault(r => r?.Name == ruleName);

                    if (rule is null)
                    {
                        logger.Trace("{RuleType} rule {RuleName} not found in {ModuleName} configuration. Rule will not be executed.", ruleType, ruleName, module.Name);
                        return;
                    }
                    // Pushed again from the trigger-based module, with empty strings in place of a
                    // null key or name, for the log lines of the rule run.
                    using (ScopeContext.PushProperty("ModuleKey", triggerBasedModule.Key ?? ""))
                    using (ScopeContext.PushProperty("ModuleName", triggerBasedModule.Name ?? ""))
                    using (ScopeContext.PushProperty("EventId", triggerBasedModule.EventId))
                    {
                        // The enabled check comes after lookup, so a disabled rule and a missing
                        // rule log different messages.
                        if (!rule.Enabled)
                        {
                            logger.Trace("{RuleType} rule {RuleName} is not enabled. Rule will not be executed.", ruleType, ruleName);
                            return;
                        }

                        try
                        {
                            triggerBasedModule.ExecuteRuleOnDemand(rule, job?.Vault);
                        }
                        catch (Exception ex)
                        {
                            logger.Warn(ex, @"Error executing rule {RuleName} in task {TaskID} in module {Module} with the following directive {TaskDirective}", ruleName, job?.TaskInfo?.TaskID, module.Name, job?.Directive);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs every enabled run-once rule of the module named in the directive, in the order the
        /// module returns them.
        /// </summary>
        [ShowOnDashboard("RunOnce rules", Description = "Manually triggered rules.")]
        [TaskProcessor("Fenleno.ExtensionKit.VAF.VaultApplication.RunOnce", "RunOnce", TransactionMode = TransactionMode.Detached)]
        [TaskExceptionBehavior(TaskProcessingJobResult.Fatal, "0x8004000B", "0x800408A4")]
        public void RunOnceRule(ITaskProcessingJob<RunOnceTaskDirective> job)
        {
            using (ScopeContext.PushProperty("TaskID", job?.TaskInfo?.TaskID))
            {
                // The "as" cast yields null for a missing or non-trigger-based module, and the job
                // then runs nothing.
                var module = GetModuleByName(job?.Directive?.ModuleName) as ITriggerBasedModule;
                using (ScopeContext.PushProperty("ModuleName", module?.Name))
                using (ScopeContext.PushProperty("ModuleKey", module?.Key))
                using (ScopeContext.PushProperty("EventId", module?.EventId))
                {
                    var runOnceRules = module?.GetRunOnceRules()?.Where(r => r is not null && r.Enabled);

                    // The empty array covers a null module or a null rule list.
                    foreach (var rule in runOnceRules ?? new Fenleno.ExtensionKit.Common.Config.Common.Rules.TriggerBasedRule[0])
                    {
                        try
                        {
                            // The callback gives the module a way to check whether cancellation of
                            // the task was requested; it answers false when the rule or the job is
                            // null.
                            module?.ExecuteRuleOnDemand(rule, job?.Vault, r => r is null || job is null ? false : job.IsTaskCancellationRequested);
                        }
                        catch (Exception ex)
                        {
                            // The loop continues with the next rule, so one failing rule does not
                            // stop the rest.
                            logger.Warn(ex, @"Error executing rule {RuleName} in task {TaskID} in module {Module} with the following directive {TaskDirective}", rule.Name, job?.TaskInfo?.TaskID, module?.Name, job?.Directive);
                        }
                    }
                }
            }
        }
    }
}
