/*
 * Matches an object's latest version against the module's enabled trigger rules, checks configured
 * rule names for duplicates, and starts or stops the module's RunOnce background task.
 * GetMatchedRules runs VaultSearchMatches for each enabled rule and tags every match with the
 * match type the caller gave for that rule's name. The RunOnce handlers share the task queue
 * through TaskManager. The start handler queues a directive tagged with this module's Name only
 * when no waiting or in-progress RunOnce task exists, and the stop handler cancels such tasks.
 * IsRunOnceTask ties a task to this module by that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    public abstract partial class TriggerBasedModule<C, G, R, A> : BaseModule<C, A>, ITriggerBasedModule
        where C : TriggerBasedModuleConfig<G, R, A>
        where G : RuleGroup<R>
        where R : TriggerBasedRule
        where A : AdvancedModuleSettings, new()
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static Logger Log => _logger;

        /// <summary>
        /// Returns null rather than an empty sequence when the module is disabled, an argument is
        /// null, no enabled rule exists or no latest version is found. An empty list means rules
        /// were checked but none matched.
        /// </summary>
        protected IEnumerable<(ObjVerEx newObject,
            ObjVerEx oldObject,
            R matchingRule,
            TriggerMatchType
                triggerMatchType)> GetMatchedRules(ObjID obj,
                    Vault vault,
                    IEnumerable<(string RuleName, TriggerMatchType
                    TriggerMatchType)> rulesWithMatchType)
        {
            if (!Enabled || obj == null || vault == null || rulesWithMatchType == null) return null;

            var objVer = vault.ObjectOperations?.GetLatestObjVer(obj, true, true);

            // A rule counts only if both it and its group are enabled. A rule whose group
            // GetRuleGroup can't find is treated as disabled.
            var enabledRules =
                Config?.Rules?.Where(rr => rr.Enabled && (Config.GetRuleGroup(rr)?.Enabled ?? false));

            var rulesWithSearch = enabledRules?.ToList();

            if (rulesWithSearch == null || !rulesWithSearch.Any() || objVer == null) return null;

            var rulesToMatch = rulesWithSearch.ToList();

            if (!rulesToMatch.Any()) return null;

            // The two lookups differ only in the last argument to GetLatestObjVer. The first
            // version is used for search matching, and the second becomes each tuple's first
            // element.
            var newObject = new ObjVerEx(vault, objVer);
            var nObject = new ObjVerEx(vault, vault.ObjectOperations?.GetLatestObjVer(obj, true, false));
            var triggerMatches = new List<(ObjVerEx newObject,
                ObjVerEx oldObject,
                R matchingRule,
                TriggerMatchType
                triggerMatchType)>();
            foreach (var r in rulesToMatch)
            {
                if (r == null) continue;
                // Both properties stay pushed during the search, so log events written inside
                // VaultSearchMatches carry the rule name and its BusinessCritical flag.
                using (ScopeContext.PushProperty("Rules", new[] {r.Name}))
                using (ScopeContext.PushProperty("BusinessCritical", r.BusinessCritical))
                {
                    if (!VaultSearchMatches(r, newObject, out var result)) continue;

                    // The first entry with the same rule name decides. If the caller gave no entry
                    // for this rule, default(TriggerMatchType) is used, so a rule can still match.
                    var triggerMatchType = rulesWithMatchType.Where(tt => tt.RuleName == r.Name).Select(to => to.TriggerMatchType).FirstOrDefault();

                    triggerMatches.Add((nObject, result, r, triggerMatchType));
                }
            }

            return triggerMatches;
        }

        /// <summary>
        /// Lazily yields one Error finding per repeat: a name used three times gives two findings.
        /// Names compare case-sensitively, and null or empty names are skipped.
        /// </summary>
        public IEnumerable<ValidationFinding> FindDuplicateRuleNames(C config)
        {
            var ruleNames = new HashSet<string>();
            foreach (var r in config?.Rules ?? new List<R>())
            {
                if (r == null || string.IsNullOrEmpty(r.Name)) continue;

                if (ruleNames.Contains(r.Name))
                {
                    yield return new ValidationFinding(
                        ValidationFindingType.Error,
                        r.Name,
                        $"Rule name '{r.Name}' is not unique in {Name} module.");
                }

                ruleNames.Add(r.Name);
            }
        }

        #region RunOnce

        private void RunOnceTask_StartHandler(IConfigurationRequestContext c, ClientOperations o)
        {
            using (ScopeContext.PushProperty("ModuleName", Name))
            {
                // Queuing is skipped while a waiting or in-progress RunOnce task exists, so
                // repeated start commands don't stack tasks. The dashboard refreshes either way.
                var existingLoaderTasks = GetRunOnceTasks(MFTaskState.MFTaskStateWaiting, MFTaskState.MFTaskStateInProgress)?.ToList();
                if (existingLoaderTasks != null && existingLoaderTasks.Any())
                {
                    _logger.Info("RunOnce command is already running.");
                }
                else
                {
                    // The directive carries Name so IsRunOnceTask can pick this module's tasks out
                    // of the shared RunOnce queue.
                    TaskManager?.AddTask(
                        c?.Vault,
                        Common.Constants.TaskQueues.RunOnce.TaskQueueId,
                        Common.Constants.TaskQueues.RunOnce.TaskType,
                        new RunOnceTaskDirective() {ModuleName = Name});

                    _logger.Info("Queued RunOnce command execution.");
                }

                o?.RefreshDashboard();
            }
        }

        private void RunOnceTask_StopHandler(IConfigurationRequestContext c, ClientOperations o)
        {
            var existingLoaderTasks = GetRunOnceTasks(MFTaskState.MFTaskStateWaiting, MFTaskState.MFTaskStateInProgress)?.ToList();
            if (existingLoaderTasks == null || !existingLoaderTasks.Any())
            {
                _logger.Info("No RunOnce commands to stop.");
            }
            else
            {
                _logger.Info("Stopping RunOnce command.");
                foreach (var t in existingLoaderTasks)
                {
                    // Waiting and in-progress tasks need different cancel calls. A task that has
                    // since moved to another state is left alone.
                    switch (t?.State)
                    {
                        case MFTaskState.MFTaskStateWaiting:
                            TaskManager?.CancelWaitingTask(c?.Vault, t.TaskId);
                            break;
                        case MFTaskState.MFTaskStateInProgress:
                            TaskManager?.CancelActiveTask(c?.Vault, t.TaskId);
                            break;
                    }
                }
            }

            o?.RefreshDashboard();
        }

        private bool IsRunOnceTask(TaskInfo<RunOnceTaskDirective> t)
        {
            return t?.Directive?.ModuleName == Name;
        }

        #endregion
    }
}
