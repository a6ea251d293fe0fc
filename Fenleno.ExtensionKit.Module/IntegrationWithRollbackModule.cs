/*
 * Lets trigger-driven modules undo their work for a transaction. When an event fires, the subclass
 * builds a rollback query for each matched rule that has rollback configured. These queries are
 * stored as JSON in the vault's named value storage under the transaction ID, alongside entries
 * from other modules. The rules then run, either at once or on a background thread after a delay.
 * Later, RollbackEventHandler reads that entry, runs this module's rollbacks through the subclass,
 * and rewrites or deletes the entry.
 */
using MFiles.VAF;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Common.Config.Environments;
using System;
using Newtonsoft.Json;
using MFiles.VAF.Common;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;
using MFilesAPI;
using Fenleno.ExtensionKit.Common;
using Serilog;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.NamedValueStorage;

namespace Fenleno.ExtensionKit.Module
{
    public abstract class IntegrationWithRollbackModule<C, G, R, A>
        : TriggerBasedModule<C, G, R, A>
        where C : TriggerBasedModuleConfig<G, R, A>
        where G : RuleGroup<R>
        where R : TriggerBasedRule
        where A : AdvancedModuleSettings, new()
    {
        #region Constructors

        protected IntegrationWithRollbackModule(IApplicationLicense license, C config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault)
            : base(license, config, env, vaultApplicationClassName, permanentVault)
        {
        }

        #endregion

        #region Rollback

        public void RollbackEventHandler(string transactionID)
        {
            // The path and type must match the ones used in TryPersistRollbackData, or the stored
            // entry is never found.
            string vaultOperationNVSPath = "Fenleno.ExtensionKit.VAF.VaultApplication.Transactions";
            MFNamedValueType vaultOperationNVSType = MFNamedValueType.MFAdminConfiguration;

            bool gotStored = NamedValueStorageOperations.TryGetValueFromNVS<TransactionRollback>(
                PermanentVault,
                transactionID,
                out var transactionData,
                vaultOperationNVSPath,
                vaultOperationNVSType);

            if (!gotStored || transactionData == null)
                return;

            bool anyExecuted = false;

            // The list also holds other modules' rules; TryExecuteRuleRollback returns false for
            // them because its lookup requires the module name to equal Name.
            foreach (var rollback in transactionData.Rules)
            {
                if (rollback == null)
                    continue;

                // The non-short-circuit OR means every rollback runs; a single success is enough
                // to set the flag.
                anyExecuted |= TryExecuteRuleRollback(rollback);
            }

            // When no rollback ran, the stored transaction entry is left in place rather than
            // deleted. Entries of other modules are kept; the entry is deleted once none remain.
            if (!anyExecuted)
                return;

            // After a successful rollback, every entry of this module is dropped, including ones
            // whose rollback returned false. Only other modules' entries are written back.
            var remaining = transactionData.Rules.Where(r => r != null && r.ModuleName != Name).ToList();
            if (remaining.Any())
            {
                NamedValueStorageOperations.TrySetValueToNVS(PermanentVault, transactionID,
                    JsonConvert.SerializeObject(new TransactionRollback(remaining)), vaultOperationNVSPath, vaultOperationNVSType);
                return;
            }

            if (!NamedValueStorageOperations.TryRemoveValueFromNVS(
                    PermanentVault,
                    transactionID,
                    out Exception removeError,
                    vaultOperationNVSPath,
                    vaultOperationNVSType))
            {
                // A failed removal is only logged at debug level; the handler does not throw.
                Log.Debug(removeError, "Error deleting transaction info from NVS after rollback.");
            }
        }

        private bool TryExecuteRuleRollback(RuleRollback rollback)
        {
            try
            {
                if (rollback == null)
                    return false;

                // The Name comparison does not depend on r, so a rollback tagged with another
                // module matches no rule. For example, ModuleName "X" with Name "Y" yields null,
                // and the method returns false.
                var rule = Config.Rules.FirstOrDefault(r => Name == rollback.ModuleName && r.Name == rollback.RuleName);
                if (rule == null)
                    return false;

                // A rollback with blank serialized query data is skipped and counts as not
                // executed.
                if (string.IsNullOrWhiteSpace(rollback.Data))
                    return false;

                ExecuteRuleRollback(rollback, rule);

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from the subclass are logged and reported as false, so the caller's
                // loop carries on with the remaining rollbacks.
                Log.Warning(ex, "Error executing rollback query for rule {RuleName}.", rollback?.RuleName);

                return false;
            }
        }

        protected abstract void ExecuteRuleRollback(RuleRollback rollback, R rule);
        protected abstract object GenerateRollbackQuery(ObjVerEx source, R matchedRule);
        protected abstract bool RollbackConfigured(R rule);

        #endregion
        
        #region execution

        /// <summary>
        /// Rollback data is stored before any matched rule executes, in either mode.
        /// </summary>
        public override void EventHandler(BackgroundOperationManager backgroundOperations, Vault permanentVault, C config, ObjVerEx source, int currentUserID, IEnumerable<R> rules, string transactionID)
        {
            // Find matching rules based on entered rules and source.
            var eventBasedRules = FilterEventBasedRules(rules);
            // A null result from the filter becomes an empty list, which leads to the early
            // return.
            var matchedRules = eventBasedRules?.Where(r => SourceMatches(r, source)).ToList() ?? new List<R>();
            if (!matchedRules.Any())
                return;

            // export data for rollback
            TryPersistRollbackData(
                source,
                transactionID,
                matchedRules
            );

            // Normal event handler (server thread) stuff.
            ExecuteInEventHandler(source, matchedRules.Where(r => (r as R)?.ExecutionMode == ExecutionMode.EventHandler), currentUserID);

            // Background (background thread) stuff.
            if (backgroundOperations != null)
                backgroundOperations.RunOnce($"{Name} from {source?.TryGetObjIDString()}", () =>
                {
                    // Sleep.
                    var timeToWait = (config as EKModuleConfig<A>)?.AdvancedSettings?.TimeToWait;
                    // With no advanced settings or no TimeToWait, the background work waits 5000
                    // ms before running.
                    System.Threading.Thread.Sleep(timeToWait ?? 5000);

                    // Execute rules.
                    ExecuteInBackground(source?.ObjVer, permanentVault, matchedRules.Where(r => (r as R)?.ExecutionMode == ExecutionMode.Background));
                });
        }

        /// <summary>
        /// Any failure here is swallowed after logging, so rule execution in EventHandler still
        /// proceeds without stored rollback data.
        /// </summary>
        private void TryPersistRollbackData(ObjVerEx source, string transactionID, List<R> matchedRules)
        {
            try
            {
                var ruleData = new List<RuleRollback>();

                foreach (var rule in matchedRules)
                {
                    if (!RollbackConfigured(rule)) continue;

                    // The query is serialized to JSON and becomes the RuleRollback data that
                    // rollback later checks for being non-blank.
                    var query = GenerateRollbackQuery(source, rule);

                    ruleData.Add(
                        new RuleRollback(
                                Name,
                                rule.Name,
                                JsonConvert.SerializeObject(query)
                            )
                        );
                }

                if (ruleData.Any())
                {
                    // Merges with an entry already stored for this transaction: other modules'
                    // rules go first, and this module's earlier rules are replaced. For example,
                    // existing [A:r1, B:r2] with Name B and new [B:r3] gives [A:r1, B:r3].
                    if (NamedValueStorageOperations.TryGetValueFromNVS<TransactionRollback>(PermanentVault, transactionID, out var existing,
                            "Fenleno.ExtensionKit.VAF.VaultApplication.Transactions", MFNamedValueType.MFAdminConfiguration) && existing?.Rules != null)
                        ruleData.InsertRange(0, existing.Rules.Where(r => r != null && r.ModuleName != Name));
                    NamedValueStorageOperations.TrySetValueToNVS(
                        PermanentVault,
                        transactionID,
                        JsonConvert.SerializeObject(new TransactionRollback(ruleData)),
                        "Fenleno.ExtensionKit.VAF.VaultApplication.Transactions",
                        MFNamedValueType.MFAdminConfiguration
                        );
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error storing transaction {TransactionID} rollback data in NVS.", transactionID);
            }
        }
        #endregion

    }
}
