/*
 * Provides a base for configurable vault modules whose rules each carry a trigger. It validates
 * the configuration, sorts rules by trigger kind, and runs them from vault events, on demand, or
 * through two admin dashboard commands. On an event, EventHandler keeps the event-based rules
 * whose source matches. It runs Immediate rules at once in a transactional context and queues
 * Background rules to run after a wait against the stored version. ExecuteRuleOnDemand instead
 * searches the vault for objects matching one rule and runs it on each, recording an outcome per
 * object. Both paths go through SourceMatches and VaultSearchMatches before calling the subclass's
 * ExecuteRule through a timed wrapper, and UpdatePropertiesOnObjectIfChanged writes changes back
 * with a checkout, sending workflow state changes to extension methods.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using Serilog;
using Serilog.Context;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Actions;
using Fenleno.ExtensionKit.Common.Config.Common.Dependencies;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Triggers;
using Fenleno.ExtensionKit.Common.ExtMethods;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.OperationExecution;
using Fenleno.ExtensionKit.Common.RuleActions;
using Fenleno.ExtensionKit.Common.Triggers;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Module
{
    /// <summary>
    /// Vault Application Framework Configurable Module
    /// </summary>
    public abstract class TriggerBasedModule<C, R, A> : BaseModule<C, A>, ITriggerBasedModule
        where C : TriggerBasedModuleConfig<R, A>
        where R : TriggerBasedRule
        where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Subclasses do the rule's work here. ExecuteRuleMeasured completes its timing when this
        /// returns true and abandons it on false, and ExecuteRuleOnDemand turns true into Success
        /// and false into Skipped for the object. The background and on-demand paths never pass
        /// currentUserID, so they get the default -1; only the event-handler path forwards the
        /// caller's user ID.
        /// </summary>
        protected abstract bool ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, R rule, ExecutionContext executionContext, int currentUserID = -1);
     
        /// <summary>
        /// Registers the two RunOnce admin commands built from the initial configuration. When
        /// Commands is null nothing is added. OnConfigUpdate rebuilds this list whenever the
        /// configuration changes.
        /// </summary>
        protected TriggerBasedModule(IApplicationLicense license, C config, string vaultApplicationClassName, Vault permanentVault) : base(license, config, vaultApplicationClassName, permanentVault)
        {
            Commands?.Add(ExecuteRunOnceCommand(config));
            Commands?.Add(StopRunOnceCommand(config));
        }

        /// <summary>
        /// Verifies the configuration of the module.
        /// </summary>
        /// <param name="config">The configuration that should be verified.</param>
        /// <returns>An enumerable set of any configuration problems.</returns>
        public override IEnumerable<MFiles.VAF.Configuration.ValidationFinding> Validate(C config)
        {
            // Base findings may be null, so they are copied into a new list that the
            // duplicate-name and duplicate-alias errors can be appended to.
            var results = base.Validate(config)?.ToList() ?? new List<MFiles.VAF.Configuration.ValidationFinding>();

            results.AddRange(ValidateRuleNamesUnique(config) ?? new List<MFiles.VAF.Configuration.ValidationFinding>());
            results.AddRange(ValidateRuleAliasesUnique(config) ?? new List<MFiles.VAF.Configuration.ValidationFinding>());

            return results;
        }
        /// <summary>
        /// Lazy iterator. The first rule with a given name is recorded and every later rule with
        /// that name yields an error, so names A, B, A, A give two errors for A. The default string
        /// comparer is used, so "A" and "a" count as different. Null rules and null or empty names
        /// are skipped, and a null config yields nothing.
        /// </summary>
        protected IEnumerable<MFiles.VAF.Configuration.ValidationFinding> ValidateRuleNamesUnique(C config)
        {
            HashSet<string> ruleNamesUsed = new HashSet<string>();

            foreach (R rule in config?.Rules ?? new List<R>())
            {
                if (rule != null && !string.IsNullOrEmpty(rule.Name))
                {
                    if (ruleNamesUsed.Contains(rule.Name))
                        yield return new MFiles.VAF.Configuration.ValidationFinding(MFiles.VAF.Configuration.ValidationFindingType.Error, rule.Name, $"Rule name '{rule.Name}' is not unique in {Name} module.");

                    ruleNamesUsed.Add(rule.Name);
                }
            }
        }

        /// <summary>
        /// Same scheme as the name check but keyed on Alias. The finding is still reported against
        /// the rule's Name, so a duplicate alias shared by rules named X and Y is attached to Y,
        /// the later one.
        /// </summary>
        protected IEnumerable<MFiles.VAF.Configuration.ValidationFinding> ValidateRuleAliasesUnique(C config)
        {
            HashSet<string> ruleAliasesUsed = new HashSet<string>();

            foreach (R rule in config?.Rules ?? new List<R>())
            {
                if (rule != null && !string.IsNullOrEmpty(rule.Alias))
                {
                    if (ruleAliasesUsed.Contains(rule.Alias))
                        yield return new MFiles.VAF.Configuration.ValidationFinding(MFiles.VAF.Configuration.ValidationFindingType.Error, rule.Name, $"Rule alias '{rule.Alias}' is not unique in {Name} module.");

                    ruleAliasesUsed.Add(rule.Alias);
                }
            }
        }

        /// <summary>
        /// After the base update, the command list is emptied and rebuilt from newConfig so the
        /// RunOnce confirm messages list the rules enabled now. RefreshDomainCommand is added back
        /// first because Clear removes it as well.
        /// </summary>
        public override void OnConfigUpdate(Vault vault, C oldConfig, C newConfig)
        {
            base.OnConfigUpdate(vault, oldConfig, newConfig);
            Commands?.Clear();
            Commands?.Add(RefreshDomainCommand);
            Commands?.Add(ExecuteRunOnceCommand(newConfig));
            Commands?.Add(StopRunOnceCommand(newConfig));
        }

        /// <summary>
        /// Any trigger other than Schedule, RunOnce and Orchestration counts as event based, so an
        /// unlisted Trigger value lands here. Null rules are dropped, and a null sequence returns
        /// null rather than an empty one.
        /// </summary>
        public static IEnumerable<R> FilterEventBasedRules(IEnumerable<R> rules)
        {
            return rules?.Where(r => r != null && r.Trigger != Trigger.Schedule && r.Trigger != Trigger.RunOnce && r.Trigger != Trigger.Orchestration);
        }

        public static IEnumerable<R> FilterRunOnceRules(IEnumerable<R> rules)
        {
            // Null elements fail the null-conditional comparison and are excluded. As in the other
            // filters, a null sequence gives null.
            return rules?.Where(r => r?.Trigger == Trigger.RunOnce);
        }

        public static IEnumerable<R> FilterScheduledRules(IEnumerable<R> rules)
        {
            return rules?.Where(r => r?.Trigger == Trigger.Schedule);
        }

        public static IEnumerable<R> FilterOrchestratedRules(IEnumerable<R> rules)
        {
            return rules?.Where(r => r?.Trigger == Trigger.Orchestration);
        }

        /// <summary>
        /// Exposed to ITriggerBasedModule with base rule types. The R sequences convert by
        /// covariance, and a null Config gives null.
        /// </summary>
        public IEnumerable<Fenleno.ExtensionKit.Common.Config.Common.Rules.Rule> GetEventBasedRules() 
            => FilterEventBasedRules(Config?.Rules);

        public IEnumerable<Fenleno.ExtensionKit.Common.Config.Common.Rules.Rule> GetRunOnceRules() 
            => FilterRunOnceRules(Config?.Rules);

        public IEnumerable<TriggerBasedRule> GetScheduledRules() 
            => FilterScheduledRules(Config?.Rules);

        public IEnumerable<TriggerBasedRule> GetOrchestratedRules() 
            => FilterOrchestratedRules(Config?.Rules);

        /// <summary>
        /// Does nothing while the module is disabled; otherwise runs every configured rule through
        /// the overload below.
        /// </summary>
        public void EventHandler(BackgroundOperationManager? backgroundOperations, Vault permanentVault, C config, ObjVerEx? source, int currentUserID)
        {
            if (!Enabled)
                return;

                EventHandler(backgroundOperations, permanentVault, config, source, currentUserID, config?.Rules);

        }

        public void EventHandler(BackgroundOperationManager? backgroundOperations, Vault permanentVault, C config, ObjVerEx? source, int currentUserID, IEnumerable<R> rules)
        {
            // Keeps only event-based rules. Schedule, RunOnce and Orchestration rules are never
            // run from an event.
            var eventBasedRules = FilterEventBasedRules(rules);

            // Only rules whose trigger accepts this source go on. A null rules sequence becomes an
            // empty list and ends the call here.
            List<R> rulesToExecute = eventBasedRules?.Where(r => SourceMatches(r, source)).ToList() ?? new List<R>();
            if (!rulesToExecute.Any())
                return;

            // Immediate rules run synchronously inside the event, so an exception from a rule set
            // to ThrowsException reaches the caller of EventHandler.
            ExecuteInEventHandler(source, rulesToExecute.Where(r => r?.ExecutionMode == ExecutionMode.Immediate), currentUserID);

            // Background rules are queued only when a background manager is supplied; without one
            // they are not run at all.
            if (backgroundOperations is not null)
                backgroundOperations.RunOnce($"{Name} from {source?.TryGetObjIDString()}", () =>
                {
                    // Waits TimeToWait milliseconds, or 5000 when no advanced setting is given,
                    // before running. Only the ObjVer is handed over, and ExecuteInBackground
                    // loads the object again from the permanent vault.
                    Thread.Sleep(config?.AdvancedSettings?.TimeToWait ?? 5000);
                    ExecuteInBackground(source?.ObjVer, permanentVault, rulesToExecute.Where(r => r?.ExecutionMode == ExecutionMode.Background));
                });
        }

        /// <summary>
        /// Runs Immediate rules within the event. Each rule that passes VaultSearchMatches for obj
        /// is executed with ExecutionContext.Transactional and the caller's user ID, unlike the
        /// NonTransactional background and on-demand paths. A disabled module or null input returns
        /// at once.
        /// </summary>
        protected virtual void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<R> rules, int currentUserID)
        {
            if (!Enabled || obj is null || rules is null)
                return;

            // Materialized once so that Any, First and the loop do not each re-evaluate the
            // filtered sequence.
            var rulesList = rules.ToList();
            if (!rulesList.Any())
                return;

            // For lineage purposes
            var name = rulesList.First()?.Name;

            using (LogContext.PushProperty("Rules", rulesList.Select(r => r?.Name)))
            using (var operation = SerilogTimings.Operation.At(LogEventLevel.Debug)?.Begin("Executing {Module} event handler action for object {Obj}, version {ObjVer}", this.Name, obj.TryGetObjIDString(), obj.TryGetObjVerString())
                       ?.EnrichWith("ModuleName", this.Name))
            {
                // Enabled is checked again after the logging scope opens. A module disabled in
                // between completes the timing and leaves.
                if (!Enabled)
                {
                    operation?.Complete();
                    return;
                }

                try
                {
                    foreach (var r in rulesList)
                    {
                        // For lineage purposes
                        name = r?.Name;
                        using (LogContext.PushProperty("Rules", new[] { name }))
                        using (LogContext.PushProperty(nameof(r.BusinessCritical), r?.BusinessCritical))
                        {
                            // Errors are isolated per rule. A rule set to ThrowsException rethrows
                            // and aborts the remaining rules; any other rule only logs a warning
                            // and the loop moves to the next rule.
                            try
                            {
                                Log.Verbose("Checking if object {Obj}, version {ObjVer} satisfies conditions for rule {Rules}.", obj.TryGetObjIDString(), obj.Version);
                                if (VaultSearchMatches(r, obj, out ObjVerEx vaultSearchResult))
                                {
                                    Log.Verbose("Object {Obj}, version {ObjVer} satisfies conditions for rule {Rules}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                                    ExecuteRuleMeasured(obj, vaultSearchResult, r, ExecutionContext.Transactional, currentUserID);
                                }
                            }
                            catch (Exception e)
                            {
                                if (r?.ErrorHandlingBehaviour == ErrorHandlingBehaviour.ThrowsException)
                                    throw;

                                Log.Warning(e, "Error executing rule on source {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    // Reached when a rule rethrows or something outside the per-rule try fails. If
                    // any rule in the list is set to ThrowsException the exception escapes.
                    // Otherwise it is logged under the name of the last rule reached, held in
                    // name.
                    if (rulesList.Any(r => r?.ErrorHandlingBehaviour == ErrorHandlingBehaviour.ThrowsException))
                        throw;

                    using (LogContext.PushProperty("Rules", new[] { name }))
                    {
                        Log.Warning(e, "Error on source object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                    }
                }
            }
        }

        /// <summary>
        /// Runs Background-mode rules after the event through the permanent vault. Conditions are
        /// checked against the version that raised the event, while the rules run on the latest
        /// version, which can already include later saves such as those made by Immediate rules.
        /// </summary>
        protected void ExecuteInBackground(ObjVer obj, Vault permanentVault, IEnumerable<R> rules)
        {
            if (!Enabled || obj is null || permanentVault is null || rules is null)
                return;

            var rulesList = rules.ToList();
            if (!rulesList.Any())
                return;

            // For lineage purposes
            var name = rulesList.First()?.Name;

            using (LogContext.PushProperty("Rules", rulesList.Select(r => r?.Name)))
            using (var operation = SerilogTimings.Operation.At(LogEventLevel.Debug)?.Begin("Executing {Module} background action for object {Obj}, version {ObjVer}", this.Name, obj.TryGetObjIDString(), obj.TryGetObjVerString())
                       ?.EnrichWith("ModuleName", this.Name))
            {
                try
                {
                    // The whole pass, including loading both versions, runs inside Retry keyed by
                    // the object ID. Each time the delegate is invoked it rebuilds vaultObj and
                    // latestObj and reruns every rule in the list.
                    Retry(obj.ObjID, () =>
                    {
                        ObjVerEx vaultObj = new ObjVerEx(permanentVault, obj);
                        ObjVerEx latestObj = new ObjVerEx(permanentVault, permanentVault.ObjectOperations?.GetLatestObjVer(obj.ObjID, true, false));

                        foreach (var r in rulesList)
                        {
                            // For lineage purposes
                            name = r?.Name;
                            using (LogContext.PushProperty("Rules", new[] { name }))
                            using (LogContext.PushProperty(nameof(r.BusinessCritical), r?.BusinessCritical))
                                if (VaultSearchMatches(r, vaultObj, out ObjVerEx vaultSearchResult))
                                    ExecuteRuleMeasured(latestObj, vaultSearchResult, r, ExecutionContext.NonTransactional);
                        }
                    });
                }
                catch (Exception e)
                {
                    // An exception that escapes Retry ends the pass for all remaining rules. It is
                    // only logged, with the last rule name reached, and never propagates into the
                    // background job.
                    using (LogContext.PushProperty("Rules", new[] { name }))
                    {
                        Log.Warning(e, "Error on source object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                    }
                }

                // The timing is completed whether or not an exception was logged.
                operation?.Complete();
            }
        }

        /// <summary>
        /// Runs one enabled rule across the objects its trigger finds, checking cancelFunction
        /// before the search and again before each object. A disabled rule or a null argument
        /// returns without logging.
        /// </summary>
        protected virtual void ExecuteRuleOnDemand(R rule, Vault permanentVault, Func<R, bool>? cancelFunction = null)
        {
            if (rule is null || permanentVault is null)
                return;

            if (rule is not R typedRule || !typedRule.Enabled)
                return;

            using (var operation = SerilogTimings.Operation.At(LogEventLevel.Debug)?.Begin("Executing {Module} rule", this.Name)
                       ?.EnrichWith("ModuleName", this.Name)?.EnrichWith("Rules", new[] { typedRule.Name }))
            {
                // A cancellation before the search cancels the timing instead of completing it.
                if (IsCanceled(rule, cancelFunction))
                {
                    operation?.Cancel();
                    return;
                }

                Log.Verbose("Getting objects that match rule conditions.");
                // The search runs with retry set to true. A null result, which
                // TryGetMatchingObjects returns on error or invalid input, is treated as no
                // matches. Each entry pairs a candidate object with its vault search result.
                var objectsForOperationExecution = TryGetMatchingObjects(typedRule, permanentVault, true)?.ToList() ?? new List<(ObjVerEx, ObjVerEx)>();

                if (!objectsForOperationExecution.Any())
                {
                    Log.Information("No objects match rule conditions.");
                    operation?.Complete();
                    return;
                }
                // Keeps an outcome per candidate object so that LogObjectOperationResults can
                // report them at the end.
                var operationExecution = new ObjectBasedExecution(objectsForOperationExecution.Select(o => o.Item1), "Execution", "object");

                Log.Information("Executing rule in {ObjectsForRuleExecutionCount} objects.", objectsForOperationExecution.Count);
                foreach (var objectForRuleExecution in objectsForOperationExecution)
                {
                    // Checked between objects, so an object already being processed finishes.
                    // After the break the results gathered so far are still logged and the timing
                    // completed.
                    if (IsCanceled(typedRule, cancelFunction))
                    {
                        Log.Information("Execution canceled.");
                        break;
                    }

                    try
                    {
                        // Each object gets its own Retry. An exception that escapes Retry marks
                        // only this object Failed, and the loop goes on with the next one.
                        Retry(objectForRuleExecution.Item1?.ObjID, () =>
                        {
                            var ruleExecutionResult = ExecuteRuleMeasured(objectForRuleExecution.Item1, objectForRuleExecution.Item2, typedRule, ExecutionContext.NonTransactional);
                            var ruleExecutionResultOutcome = ruleExecutionResult ? OperationResult.Success : OperationResult.Skipped;

                            operationExecution.SetObjectOperationResult(objectForRuleExecution.Item1, ruleExecutionResultOutcome);

                            Log.Information("Rule execution for object {Obj}, version {ObjVer} {RuleExecutionResult}.", objectForRuleExecution.Item1.TryGetObjIDString(), objectForRuleExecution.Item1.TryGetObjVerString(), ruleExecutionResultOutcome);
                        });
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e, "Error executing rule on source {Obj}, version {ObjVer}.", objectForRuleExecution.Item1?.TryGetObjIDString(), objectForRuleExecution.Item1?.TryGetObjVerString());
                        operationExecution.SetObjectOperationResult(objectForRuleExecution.Item1, OperationResult.Failed);
                    }
                    
                }

                operationExecution.LogObjectOperationResults();
                operation?.Complete();
            }
        }

        /// <summary>
        /// Wraps ExecuteRule in a debug timing operation. A true result completes it and false
        /// abandons it. An exception leaves it disposed without either call. The result is returned
        /// unchanged.
        /// </summary>
        private bool ExecuteRuleMeasured(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, R rule, ExecutionContext executionContext, int currentUserID = -1)
        {
            bool r;
            using (var operation = SerilogTimings.Operation.At(LogEventLevel.Debug)?.Begin("Execution of rule for object {Obj}, version {ObjVer}", triggerObj?.TryGetObjIDString(), triggerObj?.TryGetObjVerString()))
            {
                r = ExecuteRule(triggerObj, vaultSearchResult, rule, executionContext, currentUserID);
                if (r)
                    operation?.Complete();
                else
                    operation?.Abandon();
            }
            return r;
        }

        /// <summary>
        /// First of two gates. It asks the rule's trigger, created anew by TriggersFactory on each
        /// call, whether the source object fits. A disabled rule, a null source, a null trigger or
        /// any exception all give false. Exceptions are logged only at Verbose level, so a failing
        /// trigger looks like a non-match.
        /// </summary>
        protected virtual bool SourceMatches(TriggerBasedRule rule, ObjVerEx source)
        {
            using (LogContext.PushProperty("Rules", new[] { rule?.Name }))
            using (LogContext.PushProperty(nameof(rule.BusinessCritical), rule?.BusinessCritical))
            using (var operation = SerilogTimings.Operation.At(LogEventLevel.Debug)?.Begin("Checking if object {Obj}, version {ObjVer}, matches rule source conditions", source.TryGetObjIDString(), source.TryGetObjVerString())?.EnrichWith("ModuleName", this.Name))
            {
                bool matches = false;
                if (rule is TriggerBasedRule r && r.Enabled && source is not null)
                {
                    try
                    {
                        ITrigger trigger = TriggersFactory.CreateTrigger(rule);
                        matches = trigger?.MatchesSource(rule, source) ?? false;
                    }
                    catch (Exception e)
                    {
                        Log.Verbose(e, "Error checking source for rule.");
                    }
                }

                if (matches)
                    operation?.Complete();
                else
                    operation?.Abandon();

                return matches;
            }
        }

        /// <summary>
        /// Second gate, built like SourceMatches, but the trigger also returns a search result
        /// through vaultSearchResult, which callers pass on to ExecuteRule. The out value starts as
        /// null and stays null unless the trigger sets it. Because it is passed straight through, a
        /// value assigned before an exception is kept.
        /// </summary>
        protected virtual bool VaultSearchMatches(TriggerBasedRule rule, ObjVerEx source, out ObjVerEx? vaultSearchResult)
        {
            using (LogContext.PushProperty("Rules", new[] { rule?.Name }))
            using (LogContext.PushProperty(nameof(rule.BusinessCritical), rule?.BusinessCritical))
            using (var operation = SerilogTimings.Operation.At(LogEventLevel.Debug)?.Begin("Checking if rule vault search conditions are matched for object {Obj}, version {ObjVer}", source.TryGetObjIDString(), source.TryGetObjVerString())?.EnrichWith("ModuleName", this.Name))
            {
                vaultSearchResult = null;

                bool matches = false;
                if (rule is TriggerBasedRule r && r.Enabled && source is not null)
                {
                    try
                    {
                        ITrigger trigger = TriggersFactory.CreateTrigger(rule);
                        matches = trigger?.MatchesVaultSearch(rule, source, out vaultSearchResult) ?? false;
                    }
                    catch (Exception e)
                    {
                        Log.Verbose(e, "Error checking vault search for rule.");
                    }
                }

                if (matches)
                    operation?.Complete();
                else
                    operation?.Abandon();

                return matches;
            }
        }

       /// <summary>
       /// Returns null for a null rule or vault and for any exception, but returns an empty list
       /// when nothing matches, so callers can tell the two apart. ToList forces the lazy
       /// GetMatchingObjects inside the delegate, so the search and every per-object check are
       /// repeated on each Retry invocation.
       /// </summary>
       protected IEnumerable<(ObjVerEx, ObjVerEx)>? TryGetMatchingObjects<T>(T rule, Vault vault, bool retry) where T : TriggerBasedRule
        {
            using (LogContext.PushProperty("Rules", new[] { rule?.Name }))
            using (LogContext.PushProperty(nameof(rule.BusinessCritical), rule?.BusinessCritical))
            {
                if (rule is TriggerBasedRule r && vault is not null)
                {
                    try
                    {
                        List<(ObjVerEx, ObjVerEx)>? ret = null;
                        if (retry)
                            Retry(() =>
                            {
                                ret = GetMatchingObjects(rule, vault)?.ToList();
                            });
                        else
                            ret = GetMatchingObjects(rule, vault)?.ToList();

                        // Only reached when GetMatchingObjects itself returned null, since ToList
                        // never yields null.
                        ret = ret ?? new List<(ObjVerEx, ObjVerEx)>();
                        Log.Verbose("Got {Cnt} matching objects.", ret?.Count);
                        return ret;
                    }
                    catch (Exception e)
                    {
                        Log.Verbose(e, "Error getting all objects matching trigger object conditions for rule.");
                        return null;
                    }
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Iterator: nothing runs, including the Enabled check, until the caller enumerates. Each
        /// candidate from the rule's TriggerObj search, bounded by ObjectsRetrievalTimeout, must
        /// pass SourceMatches and then VaultSearchMatches. It is then yielded paired with its
        /// search result. A null TriggerObj or Find result gives no candidates.
        /// </summary>
        private IEnumerable<(ObjVerEx, ObjVerEx)> GetMatchingObjects(TriggerBasedRule rule, Vault vault)
        {
            if (Enabled && rule is TriggerBasedRule r && vault is not null)
            {
                // with Hashset we avoid triggering on multiple objects, if so (for example because of paged inheritance)
                HashSet<ObjVerEx>? allObjs = rule.TriggerObj?.Find(vault, rule.ObjectsRetrievalTimeout) ?? new HashSet<ObjVerEx>();
                foreach (var o in allObjs)
                {
                    if (!SourceMatches(rule, o))
                        continue;

                    if (!VaultSearchMatches(rule, o, out var searchResult))
                        continue;

                    yield return (o, searchResult);
                }
            }
        }

        /// <summary>
        /// Single-property form that passes no deletions.
        /// </summary>
        protected bool UpdatePropertyOnObjectIfChanged(R rule, ObjVerEx obj, PropertyValue newPropVal, int currUser, bool workflowChangesAllowed = true)
            => UpdatePropertiesOnObjectIfChanged(rule, obj, new[] { newPropVal }, null, currUser, workflowChangesAllowed);

        /// <summary>
        /// Applies changes only where they differ from the object's current values, then saves. A
        /// deletion counts only for a property the object has. For each new value, newTypedVal is
        /// the object's current value and newRawVal the requested one. Both null means no change,
        /// both set with MFilesHelpers.Compare equal to 0 means no change, and null on only one
        /// side is a change. So current 5 and new 5 is skipped, while current empty and new 5 is
        /// set. Returns true when anything changed.
        /// </summary>
        protected bool UpdatePropertiesOnObjectIfChanged(R rule, ObjVerEx obj, IEnumerable<PropertyValue>? newProps, IEnumerable<PropertyValue>? deletedProps, int currUser = -1, bool workflowChangesAllowed = true)
        {
            using (LogContext.PushProperty("Rules", new[] { rule?.Name }))
            using (LogContext.PushProperty(nameof(rule.BusinessCritical), rule?.BusinessCritical))
            {
                if (obj is null)
                    return false;
                bool r = false;

                // Null inputs become empty lists. The full lists, not just the entries that
                // changed, are later passed to UpdatePropertiesOnObject.
                var deleted = (deletedProps != null ? deletedProps.ToList() : new List<PropertyValue?>()) ?? new List<PropertyValue?>();
                foreach (var p in deleted)
                {
                    if (p is not null && obj.HasProperty(p.PropertyDef))
                    {
                        r = true;
                        obj.RemoveProperty(p.PropertyDef);
                    }
                }

                var modified = (newProps != null ? newProps.ToList() : new List<PropertyValue?>()) ?? new List<PropertyValue?>();
                foreach (var p in modified)
                {
                    if (p is not null)
                    {
                        var newTypedVal = obj.GetProperty(p.PropertyDef)?.Value;
                        var newRawVal = p.Value;

                        if (newTypedVal is null && newRawVal is null)
                        {
                            Log.Verbose("Property {Prop} value hasn't changed on object {Obj}, version {ObjVer}.", p.PropertyDef, obj.TryGetObjIDString(), obj.TryGetObjVerString());
                            continue;
                        }
                        else if (newTypedVal is not null && newRawVal is not null)
                        {
                            if (MFilesHelpers.Compare(newRawVal, newTypedVal) == 0)
                            {
                                Log.Verbose("Property {Prop} value hasn't changed on object {Obj}, version {ObjVer}.", p.PropertyDef, obj.TryGetObjIDString(), obj.TryGetObjVerString());
                                continue;
                            }
                        }

                        r = true;
                        // The value is also set on obj in memory, which matters when
                        // UpdatePropertiesOnObjectDirectly finds the object already checked out.
                        obj.SetProperty(p);
                    }
                }

                if (r)
                {
                    UpdatePropertiesOnObject(rule, obj, modified, deleted, currUser, workflowChangesAllowed);
                    Log.Information("Rule updated object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                }

                return r;
            }
        }

        /// <summary>
        /// With workflowChangesAllowed false, every property is written in one checkout. Otherwise,
        /// properties for which IsWorkflowBasedProperty is false are written directly, and workflow
        /// changes go to extension methods. The first state property among the modified ones drives
        /// ChangeState, or failing that the first workflow property. The same choice among the
        /// deleted ones drives RemoveState.
        /// </summary>
        private void UpdatePropertiesOnObject(R rule, ObjVerEx obj, List<PropertyValue?> modified, List<PropertyValue?> deleted, int currUser, bool workflowChangesAllowed = true)
        {
            if (obj is null)
                return;

            modified = modified ?? new List<PropertyValue?>();
            deleted = deleted ?? new List<PropertyValue?>();

            if (!workflowChangesAllowed)
                UpdatePropertiesOnObjectDirectly(rule, obj, currUser, modified, deleted);
            else
            {
                var nonWorkflowModified = modified.Where(p => !p.IsWorkflowBasedProperty()).ToList();
                var nonWorkflowDeleted = deleted.Where(p => !p.IsWorkflowBasedProperty()).ToList();

                if (nonWorkflowModified.Any() || nonWorkflowDeleted.Any())
                    UpdatePropertiesOnObjectDirectly(rule, obj, currUser, nonWorkflowModified, nonWorkflowDeleted);

                var stateProperty = modified?.Where(p => p.IsStateProperty())?.FirstOrDefault();
                if (stateProperty == null)
                    stateProperty = modified?.Where(p => p.IsWorkflowProperty())?.FirstOrDefault();

                if (stateProperty is not null)
                {
                    var data = new ChangeStateExtMethodInput(obj, stateProperty, obj.Vault);
                    // Only one ChangeState call is made; any further state or workflow entries in
                    // modified are not used.
                    ExecuteExtMethodInBackgroundMeasurePerformance(nameof(ExtensionMethods.ChangeState), data, obj.ObjID, obj.Vault);
                }

                var remWorkflowState = deleted.Where(p => p.IsStateProperty())?.FirstOrDefault();
                if (remWorkflowState is null)
                    remWorkflowState = deleted.Where(p => p.IsWorkflowProperty())?.FirstOrDefault();

                if (remWorkflowState is not null)
                {
                    // RemoveState receives only the object version, not which property was
                    // removed.
                    var data = new ObjectVersion(obj);
                    ExecuteExtMethodInBackgroundMeasurePerformance(nameof(ExtensionMethods.RemoveState), data, obj.ObjID, obj.Vault);
                }
            }
        }

        /// <summary>
        /// Writes properties under a checkout. StartRequireCheckedOut reports whether this call
        /// checked the object out, and only then are the values set and removed here.
        /// EndRequireCheckedOut receives the same flag. An empty pair of lists returns before any
        /// checkout.
        /// </summary>
        private void UpdatePropertiesOnObjectDirectly(R rule, ObjVerEx obj, int currUser, List<PropertyValue?> modified, List<PropertyValue?> deleted)
        {
            if (obj is null || rule is null)
                return;

            modified = modified ?? new List<PropertyValue?>();
            deleted = deleted ?? new List<PropertyValue?>();

            if (!modified.Any() && !deleted.Any())
                return;

            bool checkedOut = false;
            try
            {
                checkedOut = obj.StartRequireCheckedOut();
                if (checkedOut)
                {
                    Log.Verbose("Checked out object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                    foreach (var p in modified)
                        obj.SetProperty(p);

                    foreach (var p in deleted)
                        if (p is not null)
                            obj.RemoveProperty(p.PropertyDef);
                }

                // Runs whether or not this call checked the object out. In the other case the
                // loops above were skipped and this saves whatever is already set on obj, such as
                // values applied by UpdatePropertiesOnObjectIfChanged.
                obj.SaveProperties(null);

                if (rule.UpdateMetadataInFiles)
                    obj.Vault?.ObjectFileOperations?.UpdateMetadataInFile(obj.ObjVer, -1, false);

                // Modified-by is overridden only for a positive user ID. The default -1 from the
                // background and on-demand paths leaves it as it is.
                if (currUser > 0)
                    obj.TrySetModifiedBy(currUser);

                obj.EndRequireCheckedOut(checkedOut);
                if (checkedOut)
                    Log.Verbose("Checked in object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }
            catch (Exception e)
            {
                // The checkout is undone only if this call made it. A failure to undo is logged,
                // and the original error is still rethrown, wrapped with the version string.
                if (checkedOut)
                {
                    try
                    {
                        obj.ForceUndoCheckout();
                    }
                    catch (Exception e2)
                    {
                        Log.Warning(e2, "Error undoing checkout of object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                    }
                }

                throw new Exception($"Error updating properties on object {obj.TryGetObjVerString()}.", e);
            }
        }

        /// <summary>
        /// Builds the admin command that runs RunOnce rules. The confirm message is fixed when the
        /// command is built, listing enabled RunOnce rule names one per line, which is why
        /// OnConfigUpdate rebuilds the command. Key is part of the ID, so each module gets its own
        /// command. Execute calls the vault extension method named ExecuteRunOnceCommand with the
        /// module Name, then refreshes the dashboard.
        /// </summary>
        private MFiles.VAF.Configuration.AdminConfigurations.CustomDomainCommand ExecuteRunOnceCommand(C config)
        {
            var runOnceRules = FilterRunOnceRules(config?.Rules);
            var enabledRunOnceRules = runOnceRules?.Where(r => r?.Enabled == true)?.ToList() ?? new List<R>();

            string confirmMessage;
            if (enabledRunOnceRules.Any())
                confirmMessage = "Are you sure? \nThe following rules will be executed: \n" +
                                 String.Join("\n", enabledRunOnceRules.Where(r => r is not null).Select(r => r.Name));
            else
                confirmMessage = "No rules with RunOnce trigger configured.";

            return new MFiles.VAF.Configuration.AdminConfigurations.CustomDomainCommand
            {
                ID = "RunOnce" + Key + "Cmd",
                DisplayName = "Execute RunOnce rules",
                Blocking = false,
                ConfirmMessage = confirmMessage,
                Execute = (c, o) =>
                {
                    c?.Vault?.ExtensionMethodOperations?.ExecuteVaultExtensionMethod("ExecuteRunOnceCommand", this.Name);
                    o?.RefreshDashboard();
                }
            };
        }

        /// <summary>
        /// Mirror of ExecuteRunOnceCommand that calls the StopRunOnceCommand extension method
        /// instead. Its message lists the same enabled RunOnce rules.
        /// </summary>
        private MFiles.VAF.Configuration.AdminConfigurations.CustomDomainCommand StopRunOnceCommand(C config)
        {
            var runOnceRules = FilterRunOnceRules(config?.Rules);
            var enabledRunOnceRules = runOnceRules?.Where(r => r?.Enabled == true)?.ToList() ?? new List<R>();

            string confirmMessage;
            if (enabledRunOnceRules.Any())
                confirmMessage = "Are you sure? \nThe following rules will be stopped, if executing: \n" +
                                 String.Join("\n", enabledRunOnceRules.Where(r => r is not null).Select(r => r.Name));
            else
                confirmMessage = "No rules with RunOnce trigger configured.";

            return new MFiles.VAF.Configuration.AdminConfigurations.CustomDomainCommand
            {
                ID = "StopRunOnce" + Key + "Cmd",
                DisplayName = "Stop RunOnce rules",
                Blocking = false,
                ConfirmMessage = confirmMessage,
                Execute = (c, o) =>
                {
                    c?.Vault?.ExtensionMethodOperations?.ExecuteVaultExtensionMethod("StopRunOnceCommand", this.Name);
                    o?.RefreshDashboard();
                }
            };
        }

        /// <summary>
        /// Cancellation is opt-in: a null rule or no cancelFunction means not canceled. Otherwise
        /// the function's answer is returned, and a true answer is logged at Information level.
        /// </summary>
        protected bool IsCanceled(R rule, Func<R, bool>? cancelFunction = null)
        {
            using (LogContext.PushProperty("Rules", new[] { rule?.Name }))
            using (LogContext.PushProperty(nameof(rule.BusinessCritical), rule?.BusinessCritical))
            {
                if (rule is null || cancelFunction is null)
                    return false;

                var ret = cancelFunction(rule);
                if (ret)
                    Log.Information("Execution canceled by user.", rule.Name);

                return ret;
            }
        }
    }
}
