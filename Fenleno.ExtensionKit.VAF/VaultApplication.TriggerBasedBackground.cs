/*
 * Runs a trigger-based module's background rules for one queued job, either outside a transaction
 * or inside the job's transaction. Each entry method keeps only the directive's rules that the
 * module reports for that mode, then picks a path by the module's interface. Full-transactional
 * and unsafe modules execute the rules directly. Hybrid modules go to a helper; on the
 * non-transactional path it computes changes in memory first and then commits them rule by rule,
 * each step wrapped in the module's Retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using MFiles.VAF.Configuration.AdminConfigurations;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.AutoProperties;
using Fenleno.ExtensionKit.Modules.Validator;
using Fenleno.ExtensionKit.Module;

namespace Fenleno.ExtensionKit.VAF
{
    /// <summary>
    /// Central application object of the Fenleno ExtensionKit VAF.
    /// </summary>
    public partial class VaultApplication: VaultApplicationWithScheduledRules<Config.Configuration>
    {
        /// <summary>
        /// Executes rules for non transactional rules in background without transaction.
        /// </summary>
        private static void ExecuteTriggerBasedModuleRulesInBackgroundWithoutTransaction(ITriggerBasedModule module, ITaskProcessingJob<ExecuteRuleTaskDirective> job)
        {
            // A null job returns at once, so nothing is executed or committed for it.
            if (job == null)
            {
                return;
            }

            var data = job.Directive;

            var sourceObjId = MFUtils.ParseObjIDString(data?.SourceObjIDString);

            // Collects the names of the module's non-null non-transactional background rules that
            // also appear among the directive's rule names (Item1); this is null if the module or
            // its rule list is null.
            var allNonTransactionRules = module?.GetBackgroundNonTransactionalRules()?
                .Where(r => r != null && data?.Rules?.Select(n => n.Item1).Contains(r.Name) == true)
                .Select(r => r.Name)
                .ToList();

            // Maps the names back to the directive's tuples so each keeps its TriggerMatchType, in
            // directive order. Example: directive [("A",x),("B",y)] with module rules A and C
            // gives [("A",x)].
            var rules = data?.Rules?
                .Where(r => r.Item1 != null && allNonTransactionRules.Contains(r.Item1))
                .ToList();
            
            logger.Trace("Found {RuleCnt} non transactional background rules to execute for source {Obj}: {Rules}.", rules?.Count ?? 0, data?.SourceObjIDString, rules);

            // The hybrid check comes first, so a module that is hybrid and also implements another
            // interface takes the hybrid path. A module matching none of the three interfaces runs
            // nothing here.
            if (!(module is ITriggerBasedModuleHybrid hybridModule))
            {
                if (module is ITriggerBasedModuleFullTransactional allTransactionalModule)
                {
                    logger.Trace("Performing and commiting non-transactional changes for rules {Rules} and source {Obj}.", rules, data?.SourceObjIDString);
                    // Uses job.Vault directly, so changes are written immediately rather than
                    // inside a job transaction.
                    allTransactionalModule.ExecuteRulesUnsafe(sourceObjId, job.Vault, rules);
                }
                else if (module is ITriggerBasedModuleUnsafe unsafeModule)
                {
                    logger.Trace("Performing and commiting non-transactional changes for rules {Rules} and source {Obj}.", rules, data?.SourceObjIDString);
                    unsafeModule.ExecuteRulesUnsafe(sourceObjId, job.Vault, rules);
                }
            }
            else
            {
                CommitHybridModuleInBackgroundWithoutTransaction(job, rules, hybridModule);
            }
        }

        /// <summary>
        /// Executes and commits hybrid module in background without transaction.
        /// </summary>
        private static void CommitHybridModuleInBackgroundWithoutTransaction(ITaskProcessingJob<ExecuteRuleTaskDirective> job, List<(string, TriggerMatchType)> nonTransactionalRules, ITriggerBasedModuleHybrid hybridModule)
        {
            logger.Trace("Performing non-transactional changes in memory for rules {Rules} and source {Obj}.", nonTransactionalRules, job.Directive?.SourceObjIDString);

            // The first Retry argument is null when the source string is blank, otherwise the
            // parsed ID. The lambda only gathers modifications in memory; nothing is written until
            // the loop below.
            IEnumerable<UncommittedRuleModifications> allChanges = hybridModule.Retry<IEnumerable<UncommittedRuleModifications>>((string.IsNullOrWhiteSpace(job.Directive?.SourceObjIDString) ? null : MFUtils.ParseObjIDString(job.Directive.SourceObjIDString)), () =>
            {
                return hybridModule.ExecuteRulesInMemory(MFUtils.ParseObjIDString(job.Directive?.SourceObjIDString), job.Vault, nonTransactionalRules);
            });

            // A null result is treated as empty, so the loop commits nothing instead of failing.
            if (allChanges == null)
            {
                allChanges = new List<UncommittedRuleModifications>();
            }

            logger.Trace("Commiting non-transactional changes for rules {Rules} and source {Obj}.", nonTransactionalRules, job.Directive?.SourceObjIDString);

            // Each rule's modification set is committed in its own Retry call, after the previous
            // commit has returned. Null entries are skipped.
            foreach (var changes in allChanges)
            {
                if (changes == null)
                {
                    continue;
                }

                // Adds the rule name to the NLog scope as "Rules" so log entries written during
                // this commit carry it. Disposing the scope removes it again.
                using (NLog.ScopeContext.PushProperty("Rules", changes.Rule?.Name))
                {
                    hybridModule.Retry((string.IsNullOrWhiteSpace(job.Directive?.SourceObjIDString) ? null : MFUtils.ParseObjIDString(job.Directive.SourceObjIDString)), () =>
                    {
                        hybridModule.CommitRuleModifications(changes, job.Vault, Fenleno.ExtensionKit.Common.ExecutionContext.Internal, default(MFEventHandlerType));
                    });
                }
            }
        }

        /// <summary>
        /// Executes rules for transactional rules in background in transaction.
        /// </summary>
        private static void ExecuteTriggerBasedModuleRulesInBackgroundTransaction(ITriggerBasedModule module, ITaskProcessingJob<ExecuteRuleTaskDirective> job)
        {
            if (job == null)
            {
                return;
            }

            var data = job.Directive;

            // Same name filtering as the non-transactional path, but over the module's
            // transactional background rules. Entries are not checked for null here.
            var rules = module?.GetBackgroundTransactionalRules()?
                .Where(r => data?.Rules?.Select(n => n.Item1).Contains(r.Name) == true)
                .Select(r => r.Name)
                .ToList();

            // Keeps the directive tuples whose names matched, preserving their match types.
            List<(string name, TriggerMatchType)> ruleTuples = data?.Rules?
                .Where(r => rules.Contains(r.Item1))
                .ToList();

            logger.Trace("Found {RuleCnt} transactional background rules to execute for source {Obj}: {Rules}.", ruleTuples?.Count ?? 0, data?.SourceObjIDString, ruleTuples);

            // With no matching rules, an empty commit still completes the job's transaction.
            if (ruleTuples == null || !ruleTuples.Any())
            {
                job.Commit(vault => { });
            }
            else
            {
                if (!(module is ITriggerBasedModuleHybrid hybridModule))
                {
                    var fullTransactionalModule = module as ITriggerBasedModuleFullTransactional;

                    if (fullTransactionalModule != null)
                    {
                        logger.Trace("Performing and commiting transactional changes for rules {Rules} and source {Obj}.", ruleTuples, data?.SourceObjIDString);

                        var srcId = MFUtils.ParseObjIDString(data?.SourceObjIDString);

                        // Rules run inside the commit callback against the vault it supplies, so
                        // their changes belong to the job's transaction.
                        job.Commit(vault => fullTransactionalModule.ExecuteRulesUnsafe(srcId, vault, ruleTuples));
                    }
                    else
                    {
                        var unsafeModule = module as ITriggerBasedModuleUnsafe;

                        if (unsafeModule != null)
                        {
                            logger.Trace("Performing and commiting transactional changes for rules {Rules} and source {Obj}.", ruleTuples, data?.SourceObjIDString);

                            var srcId = MFUtils.ParseObjIDString(data?.SourceObjIDString);

                            // Unsafe modules run against job.Vault before the commit, and the
                            // commit callback that follows does nothing. If the module matches
                            // neither interface, this branch makes no commit call.
                            unsafeModule.ExecuteRulesUnsafe(srcId, job.Vault, ruleTuples);
                            job.Commit(vault => { });
                        }
                    }
                }
                else
                {
                    // Hybrid modules are handed the job and the filtered tuples, which carry out
                    // the transactional commit.
                    CommitHybridModuleJobInBackgroundTransaction(job, ruleTuples, hybridModule);
                }
            }
        }
    }
}
