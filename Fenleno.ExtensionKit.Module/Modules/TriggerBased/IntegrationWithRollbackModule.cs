/*
 * Stores per-rule undo data when trigger-based rules match a vault event, and replays it when a
 * transaction is rolled back. EventHandler matches rules, saves their undo data in named value
 * storage under the transaction ID, runs event-handler rules inline, and on object-creation
 * finalize events queues background tasks. The stored record is shared across modules: each module
 * writes and removes only entries carrying its own Name and keeps the rest. Subclasses decide
 * whether a rule has rollback, generate its undo data and execute it. Undo data is saved before
 * any rule is executed inline.
 */
#nullable disable
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Extensions;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Common.VaultExtensionMethodsExtensions;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.VAF.Helpers.Extensions;
using Newtonsoft.Json;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    public abstract class IntegrationWithRollbackModule<C, G, R, A> : TriggerBasedModuleHybrid<C, G, R, A>
        where C : TriggerBasedModuleConfig<G, R, A>
        where G : RuleGroup<R>
        where R : TriggerBasedRule
        where A : AdvancedModuleSettings, new()
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        
        protected IntegrationWithRollbackModule(IApplicationLicense license, C config, EnvironmentsConfiguration env, string vaultApplicationClassName, MFilesAPI.Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }

        /// <summary>
        /// Called only after a rule of this module matched the entry's rule name and the entry's
        /// Data is non-blank; any exception is caught and logged by TryExecuteRuleRollback.
        /// </summary>
        protected abstract void ExecuteRuleRollback(RuleRollback rollback, R rule);
        /// <summary>
        /// The returned object is serialized with JsonConvert and stored as the entry's Data, which
        /// is later passed back to ExecuteRuleRollback.
        /// </summary>
        protected abstract object GenerateRollbackQuery(ObjVerEx source, R matchedRule);

        /// <summary>
        /// Only rules returning true get an entry in the stored record.
        /// </summary>
        protected abstract bool RollbackConfigured(R rule);

        /// <summary>
        /// Replays the undo data stored under the transaction ID for each rule of this module, then
        /// removes this module's entries from the stored record.
        /// </summary>
        public void RollbackEventHandler(string transactionID)
        {
            // Nothing happens if no record exists under this transaction ID or it cannot be read.
            if (!PermanentVault.TryGetValueFromNVS<TransactionRollbackNvsValue>(transactionID, out var data, "Fenleno.ExtensionKit.VAF.VaultApplication.Transactions"))
                return;

            if (data == null)
                return;

            bool executedAtLeastOne = false;
            // Every entry is attempted even after one fails; entries of other modules return false
            // inside TryExecuteRuleRollback.
            foreach (var rollback in data.Rules ?? new List<RuleRollback>())
            {
                if (rollback is not null)
                    executedAtLeastOne |= TryExecuteRuleRollback(rollback);
            }
            
            // The transaction record is changed only after at least one rule rollback ran; if none
            // ran (no matching rule, empty data, or every attempt threw), the record stays in the
            // named value storage. Entries of other modules are kept; the record is deleted once none remain.
            if (!executedAtLeastOne)
                return;

            // Once anything ran, all of this module's entries are dropped, including those whose
            // rollback returned false.
            var remaining = (data.Rules ?? new List<RuleRollback>()).Where(r => r is not null && r.ModuleName != Name).ToList();
            if (remaining.Any())
            {
                // The remaining entries are rewritten with a new UTC timestamp so other modules
                // can still roll back their part.
                PermanentVault.TrySetValueToNVS(transactionID,
                    JsonConvert.SerializeObject(new TransactionRollbackNvsValue(remaining, DateTime.UtcNow)),
                    "Fenleno.ExtensionKit.VAF.VaultApplication.Transactions");
                return;
            }
            
            // A failed delete is only traced, so the handler never throws here.
            if(!PermanentVault.TryRemoveValueFromNVS(transactionID, out var deleteErr, "Fenleno.ExtensionKit.VAF.VaultApplication.Transactions"))
                Logger.Trace(deleteErr, "Error deleting transaction info from NVS after rollback.");
        }
        
        private bool TryExecuteRuleRollback(RuleRollback rollback)
        {
            try
            {
                if (rollback is null)
                    return false;

                // The predicate compares Name with the entry's ModuleName for every rule, so an
                // entry with ModuleName "B" read by module "A" finds nothing; otherwise the first
                // rule with the same name wins.
                var matchedRule = Config?.Rules?.FirstOrDefault(r =>
                    Name == rollback.ModuleName && r?.Name == rollback.RuleName);

                if(matchedRule is null)
                    return false;

                if(string.IsNullOrWhiteSpace(rollback.Data))
                    return false;
                
                ExecuteRuleRollback(rollback, matchedRule);
                return true;
            }
            catch (Exception e)
            {
                // rollback may be null here only in theory, hence the null-conditional access.
                Logger.Warn(e, "Error executing rollback query for rule {RuleName}.", rollback?.RuleName);
                return false;
            }
        }
        
        public override void EventHandler(MFilesAPI.Vault permanentVault, C config, IEnumerable<R> rules, 
            ObjVerEx source, int currentUserID, string transactionID, MFilesAPI.MFEventHandlerType eventType)
        {
            // The match type is kept beside each rule so queued tasks receive it; a null result
            // from FilterEventBasedRules becomes an empty list.
            var eventBasedRules = rules.FilterEventBasedRules()
                ?.Select(r => (Rule: (R)r, MatchType: SourceMatches(r, source, transactionID, eventType)))
                .Where(t => t.MatchType != TriggerMatchType.None)
                .ToList() ?? new List<(R Rule, TriggerMatchType MatchType)>();
            
            if (!eventBasedRules.Any())
                return;

            // Runs before ExecuteInEventHandler so GenerateRollbackQuery sees the source before
            // any inline rule acts; rules of every execution mode get entries, and a persistence
            // failure is only logged, so rules still run.
            TryPersistRollbackData(source, transactionID, eventBasedRules.Select(r => r.Rule).ToList());
            
            // Only rules with ExecutionMode.EventHandler run inline.
            ExecuteInEventHandler(source,
                eventBasedRules.Where(r => r.Rule?.ExecutionMode == ExecutionMode.EventHandler),
                currentUserID,
                eventType);

            var backgroundableRules = eventBasedRules
                .Where(r => r.Rule?.ExecutionMode == ExecutionMode.BackgroundTransaction).ToList();

            // BackgroundTransaction rules are queued only for AfterCreateNewObjectFinalize; on
            // other event types they are matched and get undo data but are not queued here.
            if (backgroundableRules.Any() && eventType == MFilesAPI.MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)
            {
                var taskId = TaskManager?.AddTask(
                    source?.Vault,
                    QueueId,
                    ExecuteRuleTransactionTaskType,
                    new ExecuteRuleTaskDirective(source?.ObjVer?.ObjID, Key,
                        backgroundableRules.Select(r => (Rule: r.Rule?.Name, r.MatchType))));
                // If TaskManager is null, taskId is null and only the trace records the attempt.
                Logger.Trace("Queued {TaskType} task {TaskID} for background rules execution on object {Obj} in queue {TaskQueueId}.", ExecuteRuleTransactionTaskType, taskId, source.TryGetObjIDString(), QueueId);
            }
            
            var nonTransactionBackgroundable = eventBasedRules
                .Where(r => r.Rule?.ExecutionMode == ExecutionMode.Background).ToList();
            
            // Background rules follow the same event gate but use the non-transaction task type.
            if (!nonTransactionBackgroundable.Any() || eventType != MFilesAPI.MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize) 
                return;
            
            var nonTransTaskId = TaskManager?.AddTask(
                source?.Vault,
                QueueId,
                ExecuteRuleNoTransactionTaskType,
                new ExecuteRuleTaskDirective(source?.ObjVer?.ObjID, Key,
                    nonTransactionBackgroundable.Select(r => (Rule: r.Rule?.Name, r.MatchType))));
            Logger.Trace("Queued {TaskType} task {TaskID} for non-transactional background rules execution on object {Obj} in queue {TaskQueueId}.", ExecuteRuleNoTransactionTaskType, nonTransTaskId, source.TryGetObjIDString(), QueueId);
        }
        
        private void TryPersistRollbackData(ObjVerEx source, string transactionID, List<R> matchedRules)
        {
            try
            {
                var ruleRollbacks = new List<RuleRollback>();
                
                foreach (var matchedRule in matchedRules ?? new List<R>())
                {
                    if (matchedRule is null)
                        continue;

                    if(!RollbackConfigured(matchedRule))
                        continue;

                    dynamic rollback = GenerateRollbackQuery(source, matchedRule);

                    ruleRollbacks.Add(new RuleRollback(Name, matchedRule.Name, JsonConvert.SerializeObject(rollback)));
                }

                if (ruleRollbacks.Any())
                {
                    // Entries of other modules are put first and this module's earlier entries are
                    // replaced: existing [A:r1, B:r2] plus new [B:r3] from module B gives [A:r1,
                    // B:r3].
                    if (PermanentVault.TryGetValueFromNVS<TransactionRollbackNvsValue>(transactionID, out var existing, "Fenleno.ExtensionKit.VAF.VaultApplication.Transactions")
                        && existing?.Rules != null)
                        ruleRollbacks.InsertRange(0, existing.Rules.Where(r => r is not null && r.ModuleName != Name));
                    PermanentVault.TrySetValueToNVS(transactionID,
                        JsonConvert.SerializeObject(new TransactionRollbackNvsValue(ruleRollbacks, DateTime.UtcNow)),
                        "Fenleno.ExtensionKit.VAF.VaultApplication.Transactions");
                }
            }
            catch (Exception e)
            {
                // Exceptions are swallowed so a storage failure cannot stop EventHandler.
                Logger.Warn(e, "Error storing transaction {TransactionID} rollback data in NVS.", transactionID);
            }
        }
    }
}
