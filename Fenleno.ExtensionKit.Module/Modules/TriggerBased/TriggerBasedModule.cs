using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Core;
using MFilesAPI;
using NLog;
using NLog.Fluent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Interfaces;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Core;

namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    public abstract partial class TriggerBasedModule<C, G, R, A> : BaseModule<C, A>, ITriggerBasedModule, IEKModule
        where C : TriggerBasedModuleConfig<G, R, A>
        where G : RuleGroup<R>
        where R : TriggerBasedRule
        where A : AdvancedModuleSettings, new()
    {
        // VAF Task Queue name
        protected const string QueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.Rules";

        // Task type for transactional execution (modifies vault, supports rollback)
        protected const string ExecuteRuleTransactionTaskType = "ExecuteRuleTransaction";

        // Task type for non-transactional execution (modifies vault, no rollback)
        protected const string ExecuteRuleNoTransactionTaskType = "ExecuteRuleNoTransaction";

        // Names of the internally created state rules
        private const string ChangeStateRuleName = "ChangeStateInRule";
        private const string RemoveStateRuleName = "RemoveStateInRule";

        // Custom command Ids
        private const string ExecuteRunOnceCommandId = "Fenleno.ExtensionKit.VAF.VaultApplication.RunOnce";
        private const string StopRunOnceCommandId = "RunOnce";

        /// <summary>
        /// If set to true, the rules hook will still be executed on system changes (user changes with
        /// code 0 - MFSystemUserRegistration). True will be need for example when working with Member ACL rules
        /// </summary>
        protected virtual bool AllowExecutionWithoutSource { get; } = false;

        /// <summary>
        /// Registers the run-once execute and stop commands at construction, and OnConfigUpdate
        /// rebuilds them.
        /// </summary>
        protected TriggerBasedModule(IApplicationLicense license, C config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
            // ReSharper disable once InconsistentlySynchronizedField
            Commands?.Add(ExecuteRunOnceCommand());
            Commands?.Add(StopRunOnceCommand());
        }

        public override void OnConfigUpdate(Vault vault, C oldConfig, C newConfig, EnvironmentsConfiguration env)
        {
            // Pushes the module key and name onto the logging scope so that every log entry
            // written during the config update carries them.
            using (ScopeContext.PushProperty("ModuleKey", Key))
            using (ScopeContext.PushProperty("ModuleName", Name))
            {
                base.OnConfigUpdate(vault, oldConfig, newConfig, env);

                // ReSharper disable once InconsistentlySynchronizedField
                Commands?.RemoveAll(c => c?.ID == ExecuteRunOnceCommand().ID || c?.ID == StopRunOnceCommand().ID);

                // ReSharper disable once InconsistentlySynchronizedField
                Commands?.Add(ExecuteRunOnceCommand());
                // ReSharper disable once InconsistentlySynchronizedField
                Commands?.Add(StopRunOnceCommand());
            }
        }

        /// <summary>
        /// Combines the base validation with the uniqueness checks for rule names and aliases. Any
        /// of these critical findings marks the configuration as invalid.
        /// </summary>
        public override IEnumerable<ValidationFinding> Validate(C config)
        {
            // The base result may be null, so it falls back to an empty list that the uniqueness
            // findings can be added to.
            var findings = base.Validate(config)?.ToList() ?? new List<ValidationFinding>();
            
            // Additional custom validations
            foreach (var finding in ValidateRuleNamesUnique(config) ?? new List<ValidationFinding>())
                findings.Add(finding);
            
            foreach (var finding in ValidateRuleAliasesUnique(config) ?? new List<ValidationFinding>())
                findings.Add(finding);
            
            return findings;
        }

        /// <summary>
        /// Produces at most one critical finding that lists every duplicated Name. When there is no
        /// config or no rule list, it produces nothing.
        /// </summary>
        private IEnumerable<ValidationFinding> ValidateRuleNamesUnique(C config)
        {
            if (config?.Rules == null)
                yield break;

            // Check if all rules in Config have a unique Name
            var names = config.Rules.Select(p => p.Name).ToList();
            // GroupBy uses default string equality, so the check is case-sensitive: "Rule" and
            // "rule" are not duplicates. Two or more rules with a null Name are reported as one
            // duplicate key.
            var duplicates = names.GroupBy(x => x)
                .Where(x => x.Count() > 1)
                .Select(x => x.Key)
                .ToList();

            if (duplicates.Any())
            {
                var message = $"All rules must have a unique Name property. Duplicate names found: {string.Join(System.Environment.NewLine + ", ", duplicates)}";

                yield return new ValidationFinding
                {
                    Type = ValidationFindingType.Error,
                    Context = "Duplicate rule names detected.",
                    Message = message
                };
            }
        }

        /// <summary>
        /// Produces at most one critical finding that lists every duplicated Alias. When there is
        /// no config or no rule list, it produces nothing.
        /// </summary>
        private IEnumerable<ValidationFinding> ValidateRuleAliasesUnique(C config)
        {
            if (config?.Rules == null)
                yield break;

            // Check if all rules in Config have a unique Alias
            var aliases = config.Rules.Select(p => p.Alias).Where(a => !string.IsNullOrEmpty(a)).ToList();
            // Case-sensitive, as for names; rules without an Alias are left out, since the alias is
            // optional.
            var duplicates = aliases.GroupBy(x => x)
                .Where(x => x.Count() > 1)
                .Select(x => x.Key)
                .ToList();

            if (duplicates.Any())
            {
                var message = $"All rules must have a unique Alias property. Duplicate aliases found: {string.Join(System.Environment.NewLine + ", ", duplicates)}";

                yield return new ValidationFinding
                {
                    Type = ValidationFindingType.Error,
                    Context = "Duplicate rule aliases detected.",
                    Message = message
                };
            }
        }

        public TriggerBasedRule GetRule(string name)
        {
            List<R> TmpRules = Config?.Rules;
            // Returns the first rule with a matching name, or null when there is no config or no
            // match. Name validation is what keeps this lookup unambiguous.
            return TmpRules?.FirstOrDefault(r => r?.Name == name);
        }

        public IEnumerable<TriggerBasedRule> GetEventBasedRules()
        {
            List<R> TmpRules = Config?.Rules;
            // A missing rule list yields null rather than an empty sequence, so callers must check
            // for null before enumerating.
            if (TmpRules == null)
                return null;
            return TmpRules.FilterEventBasedRules();
        }

        public virtual IEnumerable<TriggerBasedRule> GetRunOnceRules()
        {
            List<R> TmpRules = Config?.Rules;
            if (TmpRules == null)
                return null;
            return TmpRules.FilterRunOnceRules();
        }

        public IEnumerable<TriggerBasedRule> GetScheduledRules()
        {
            List<R> TmpRules = Config?.Rules;
            if (TmpRules == null)
                return null;
            return TmpRules.FilterScheduledRules();
        }

        public IEnumerable<TriggerBasedRule> GetOrchestratedRules()
        {
            List<R> TmpRules = Config?.Rules;
            if (TmpRules == null)
                return null;
            return TmpRules.FilterOrchestratedRules();
        }

        public IEnumerable<TriggerBasedRule> GetBackgroundTransactionalRules()
        {
            List<R> TmpRules = Config?.Rules;
            if (TmpRules == null)
                return null;
            return TmpRules.FilterBackgroundTransactionalRules();
        }

        public IEnumerable<TriggerBasedRule> GetBackgroundNonTransactionalRules()
        {
            List<R> TmpRules = Config?.Rules;
            if (TmpRules == null)
                return null;
            return TmpRules.FilterBackgroundNonTransactionalRules();
        }

        /// <summary>
        /// Generic event handler for event handler rules
        /// </summary>
        /// <param name="permanentVault">Permanent vault</param>
        /// <param name="config">Module configuration whose rules are evaluated</param>
        /// <param name="source">Source object version</param>
        /// <param name="currentUserID">Current user ID</param>
        /// <param name="transactionID">Transaction ID</param>
        /// <param name="eventType">Event type</param>
        public void EventHandler(Vault permanentVault, C config, ObjVerEx source, int currentUserID, string transactionID, MFEventHandlerType eventType)
        {
            if (!Enabled)
                return;

            // Only this overload checks Enabled; callers of the overload that takes a rule list
            // directly bypass that check.
            EventHandler(permanentVault, config, config?.Rules, source, currentUserID, transactionID, eventType);
        }
    
        /// <summary>
        /// Generic event handler for event handler rules
        /// </summary>
        /// <param name="permanentVault">The permanent vault connection.</param>
        /// <param name="config">The module configuration, including groups and rules.</param>
        /// <param name="ruleNames">The rules to evaluate for the event.</param>
        /// <param name="source">Object version in object that has triggered the event</param>
        /// <param name="currentUserID">User ID that has triggered the event</param>
        /// <param name="transactionID">Transaction ID</param>
        /// <param name="eventType">Event type as passed in event handler (for example MFEventHandlerAfterCheckOut)</param>
        public virtual void EventHandler(Vault permanentVault, C config, IEnumerable<R> ruleNames, ObjVerEx source, int currentUserID, string transactionID, MFEventHandlerType eventType)
        {
            // The object is refreshed so trigger conditions are checked against its current state,
            // except before a destroy, where the source is used as passed in.
            if (eventType != MFEventHandlerType.MFEventHandlerBeforeDestroyObject)
                source.Refresh();

            //Only rules with evoked from specified event
            var ofType = ruleNames.FilterEventBasedRules();

            //Matched rules (which trigger condition was fulfilled)
            var rules = ofType?.Select(rule => (Rule: (R)rule, MatchType: SourceMatches(rule, source, transactionID, eventType))).Where(t => t.MatchType != TriggerMatchType.None).ToList() ?? new List<(R Rule, TriggerMatchType MatchType)>();

            // Logs each matched rule with its execution mode, so the log shows which rules ran in
            // the handler and which went to the background.
            Log.Trace("There are {RuleCnt} rules to execute on source {Obj}: {Rules}.", rules.Count, source?.TryGetObjIDString(), rules.Select(r => $"{r.Rule?.Name} (runs in {r.Rule?.ExecutionMode} mode)"));

            // Returning here also skips queuing background rules, which is fine because every rule
            // in the background split comes from this same matched list.
            if (!rules.Any())
                return;

            // Rules executed directly in the event handler
            var eventHandlerRules = rules.Where(t => t.Rule?.ExecutionMode == ExecutionMode.EventHandler).ToList();

            Log.Trace("There are {RuleCnt} event handler rules to execute on source {Obj}: {Rules}.", eventHandlerRules.Count, source?.TryGetObjIDString(), eventHandlerRules);

            // Rules in EventHandler mode run synchronously inside the event handler, before any
            // background rules are queued for the same event.
            if (eventHandlerRules.Any())
                ExecuteEventHandlerRules(source, currentUserID, transactionID, eventType, eventHandlerRules);

            // Execute background rules - transactional and non transactional
            ExecuteInBackground(source, rules, eventType);
        }

        protected abstract CommittedRuleVaultModifications ExecuteAndCommitLogic(ObjVerEx triggerObj, ObjVerEx vaultSearch, R rule, TriggerMatchType matchType, Fenleno.ExtensionKit.Common.ExecutionContext executionContext, MFEventHandlerType eventType, int currentUserID = -1);
    }
}
