/*
 * Runs configured rules against vault objects, choosing how each rule runs from its trigger. For
 * an object event, event-based rules are those whose trigger is not RunOnce, Scheduled or
 * Orchestrated; the ones whose source conditions match the object are kept. Static-mode rules then
 * run inside the event handler, and Runtime-mode rules are queued as a background job that waits
 * and then works on the object's latest version. On demand, a rule instead finds every matching
 * object and runs on each, tracking per-object results. Each run passes SourceMatches, then
 * VaultSearchMatches, then the abstract ExecuteRule, whose property updates are diffed and saved
 * through a checkout and check-in. Dashboard commands that start or stop RunOnce rules are built
 * from the current configuration and rebuilt on each configuration update.
 */
using System;
using System.Collections.Generic;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Module.Config;
using MFiles.VAF.Configuration;
using MFiles.VAF;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Environments;
using System.Reflection;
using Serilog;
using Serilog.Events;
using MFiles.VAF.Configuration.AdminConfigurations;
using SerilogTimings;
using System.Threading;
using Fenleno.ExtensionKit.Common.ExtMethods;
using MFiles.VAF.Core;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Triggers;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Common.Config.Common;
using Newtonsoft.Json;
using Polly;
using Fenleno.ExtensionKit.Common.OperationExecution;
using System.Collections.Concurrent;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Persistence;

namespace Fenleno.ExtensionKit.Module
{
    /// <summary>
    /// Base for modules whose configuration holds trigger-driven rules; subclasses supply
    /// ExecuteRule. C is the module configuration holding rules of type R in groups of type G, and
    /// A is the advanced settings type, which needs a parameterless constructor.
    /// </summary>
    public abstract class TriggerBasedModule<C,G,R,A> : BaseModule<C,A>, ITriggerBasedModule
        where C : TriggerBasedModuleConfig<G, R, A> //Module Configuration
        where G : RuleGroup<R>
        where R : TriggerBasedRule
        where A : AdvancedModuleSettings, new() //Advanced Module Configuration
    {
        /// <summary>
        /// Adds the RunOnce start and stop commands built from the initial configuration. Their
        /// confirm messages hold the rule names known now, until OnConfigUpdate rebuilds them;
        /// nothing is added when Commands is null.
        /// </summary>
        protected TriggerBasedModule(IApplicationLicense license, C config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault) : base(license, config, env, vaultApplicationClassName, permanentVault)
        {
            Commands?.Add(ExecuteRunOnceCommand(config));
            Commands?.Add(StopRunOnceCommand(config));
        }

        /// <summary>
        /// Validates the module configuration.
        /// </summary>
        /// <param name="config">Configuration to validate.</param>
        /// <returns>Validation problems. Empty if no problems are found.</returns>
        public override IEnumerable<ValidationFinding> Validate(C config)
        {
            // A null result from the base validation becomes an empty list, so the rule checks
            // below always have somewhere to add their findings.
            var problems = base.Validate(config)?.ToList();

            if (problems == null)
                problems = new List<ValidationFinding>();

            // Both uniqueness checks are lazy iterators, so their duplicate scans only run while
            // being enumerated here.
            foreach (var problem in ValidateRuleNamesUnique(config))
            {
                problems.Add(problem);
            }

            foreach (var problem in ValidateRuleAliasesUnique(config))
            {
                problems.Add(problem);
            }

            return problems;
        }

        /// <summary>
        /// Reports each repeat of a rule name after its first occurrence, using HashSet.Add
        /// returning false on a repeat. For names A, B, A, A this yields two findings, both for A.
        /// The comparison is case-sensitive, null rules and empty names are skipped, and a null
        /// config yields nothing.
        /// </summary>
        protected IEnumerable<ValidationFinding> ValidateRuleNamesUnique(C config)
        {
            var checkedAliases = new HashSet<string>();

            // Context: unique rule names
            foreach (var rule in config?.Rules ?? new List<R>())
            {
                if (rule == null || string.IsNullOrEmpty(rule.Name))
                    continue;

                // Is this a new value? If so, no problems
                if (checkedAliases.Add(rule.Name))
                    continue;

                // No, must be a repeat
                yield return new ValidationFinding(
                    problemType: ValidationFindingType.Error
                    , affectedProperty: rule.Name
                    , validationErrorMessage: $"Rule name '{rule.Name}' is not unique in {Name} module.");

            }
        }

        /// <summary>
        /// Same duplicate scan as for names, but over aliases. The finding's affected property is
        /// the duplicate rule's name, not its alias, and rules with no alias are never reported.
        /// </summary>
        protected IEnumerable<ValidationFinding> ValidateRuleAliasesUnique(C config)
        {
            var checkedAliases = new HashSet<string>();

            // Context: unique alias names
            foreach (var rule in config?.Rules ?? new List<R>())
            {
                if (rule == null || string.IsNullOrEmpty(rule.Alias))
                    continue;

                // Is this a new value? If so, no problems
                if (checkedAliases.Add(rule.Alias))
                    continue;

                // No, must be a repeat
                yield return new ValidationFinding(
                    problemType: ValidationFindingType.Error
                    , affectedProperty: rule.Name
                    , validationErrorMessage: $"Rule alias '{rule.Alias}' is not unique in {Name} module.");

            }
        }

        /// <summary>
        /// Runs when the configuration has been updated.
        /// </summary>
        public override void OnConfigUpdate(Vault vault, C oldConfig, C newConfig, EnvironmentsConfiguration env)
        {
            // Commands are cleared and rebuilt so the RunOnce confirm messages list the rules from
            // the new configuration, not the old one; the refresh command is added back first.
            base.OnConfigUpdate(vault, oldConfig, newConfig, env);
            Commands?.Clear();
            Commands?.Add(RefreshDomainCommand);
            Commands?.Add(ExecuteRunOnceCommand(newConfig));
            Commands?.Add(StopRunOnceCommand(newConfig));
        }

        /// <summary>
        /// Event-based means any trigger other than RunOnce, Scheduled or Orchestrated, so a newly
        /// added trigger kind counts as event-based unless it is added to this exclusion list. Null
        /// rules are dropped, and a null sequence returns null, not an empty sequence.
        /// </summary>
        public static IEnumerable<R> FilterEventBasedRules(IEnumerable<R> rules)
        {
            return rules?.Where((r) => r != null && r.Trigger != Trigger.RunOnce && r.Trigger != Trigger.Scheduled && r.Trigger != Trigger.Orchestrated);
        }

        /// <summary>
        /// Null rules drop out because r?.Trigger is null and never equals RunOnce; a null sequence
        /// returns null.
        /// </summary>
        public static IEnumerable<R> FilterRunOnceRules(IEnumerable<R> rules)
        {
            return rules?.Where((r) => r?.Trigger == Trigger.RunOnce);
        }

        public static IEnumerable<R> FilterScheduledRules(IEnumerable<R> rules)
        {
            return rules?.Where((r) => r?.Trigger == Trigger.Scheduled);
        }

        public static IEnumerable<R> FilterOrchestratedRules(IEnumerable<R> rules)
        {
            return rules?.Where((r) => r?.Trigger == Trigger.Orchestrated);
        }

        /// <summary>
        /// Config is cast to the base configuration type to reach Rules; the result is widened to
        /// IEnumerable&lt;Rule&gt; through IEnumerable covariance.
        /// </summary>
        public IEnumerable<Rule> GetEventBasedRules()
        {
            return FilterEventBasedRules(((TriggerBasedModuleConfig<G,R,A>)Config)?.Rules);
        }

        public IEnumerable<Rule> GetRunOnceRules()
        {
            return FilterRunOnceRules(((TriggerBasedModuleConfig<G, R, A>)Config)?.Rules);
        }

        public IEnumerable<TriggerBasedRule> GetScheduledRules()
        {
            return FilterScheduledRules(((TriggerBasedModuleConfig<G, R, A>)Config)?.Rules);
        }

        public IEnumerable<TriggerBasedRule> GetOrchestratedRules()
        {
            return FilterOrchestratedRules(((TriggerBasedModuleConfig<G, R, A>)Config)?.Rules);
        }

        /// <summary>
        /// The event handler for this module.
        /// </summary>
        public void EventHandler(BackgroundOperationManager backgroundOperations, Vault permanentVault, C config, ObjVerEx source, int currentUserID, string transactionID)
        {
            // A disabled module ignores events entirely, before any rule is filtered or matched.
            if (!Enabled)
                return;

            EventHandler(backgroundOperations, permanentVault, config, source, currentUserID, ((TriggerBasedModuleConfig<G,R,A>)config)?.Rules, transactionID);
        }

        /// <summary>
        /// The event handler for this module.
        /// </summary>
        public virtual void EventHandler(BackgroundOperationManager backgroundOperations, Vault permanentVault, C config, ObjVerEx source, int currentUserID, IEnumerable<R> rules, string transactionID)
        {
            // Only rules whose source conditions match the triggering object go on; a null rule
            // list ends up as an empty list, so the method returns below.
            var configEventBasedRules = FilterEventBasedRules(rules);
            //List of rules with the same Source trigger attributes as the triggered objEx
            var eventBasedRules = configEventBasedRules?.Where((r) => SourceMatches(r, source))?.ToList()
                                  ?? new List<R>();

            if (!eventBasedRules.Any())
                return;

            // Static-mode rules run synchronously inside the event, in the same transaction and
            // with the event's user. Null rules were already removed by FilterEventBasedRules, so
            // the null check here never filters anything out.
            ExecuteInEventHandler(source, eventBasedRules.Where((rule) => {
                                                                                var rr = (TriggerBasedRule)rule;
                                                                                if (rr == null)
                                                                                    return false;
                                                                                return rr.ExecutionMode == ExecutionMode.Static;
                                                                            })
                                , currentUserID
                                );

            // With no background operation manager, Runtime-mode rules are skipped for this event.
            if (backgroundOperations == null)
                return;

            // The job name combines the module name and the source object ID, so logs can tell the
            // jobs for different objects apart.
            backgroundOperations.RunOnce(
                Name + " from " 
                + source?.TryGetObjIDString()
                ,
                () =>
                {
                    // Waits TimeToWait milliseconds, or 5000 when the config, its advanced
                    // settings or the value is null, before loading and processing the object
                    // again.
                    System.Threading.Thread.Sleep(((EKModuleConfig<A>)config)?.AdvancedSettings?.TimeToWait ?? 5000);

                    // Passes the version that raised the event; ExecuteInBackground checks vault
                    // search conditions against that version but runs each rule on the object's
                    // latest version.
                    ExecuteInBackground(source?.ObjVer, permanentVault, eventBasedRules.Where((r) => ((TriggerBasedRule)r)?.ExecutionMode == ExecutionMode.Runtime));
                });
        }

        /// <summary>
        /// Runs each rule in order: the vault search check, then a transactional execution as the
        /// given user. An exception from one rule is rethrown only when that rule's
        /// ErrorHandlingBehaviour is Throw; otherwise it is logged and the next rule runs. A
        /// rethrown exception reaches the outer catch, which rethrows again because at least one
        /// rule in the list is Throw, so the event fails.
        /// </summary>
        protected virtual void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<R> rules, int currentUserID)
        {
            if(!Enabled || obj == null)
                return;

            if(rules == null)
                return;

            var rulesList = rules.ToList();

            if (!rulesList.Any())
                return;

            // ruleName is updated inside the loop so the outer catch logs which rule was running
            // when it failed.
            var ruleName = ((Rule)rulesList.First())?.Name;
            // The Rules log property holds every rule name for the whole operation; each iteration
            // pushes a narrower value for its own rule.
            using (Serilog.Context.LogContext.PushProperty("Rules", rulesList?.Select(r => ((Rule)r)?.Name)))
            using (var op = SerilogTimings.Operation.At(LogEventLevel.Debug)?.Begin("Executing {Module} event handler action for object {Obj}, version {ObjVer}"
                    , Name
                    , obj.TryGetObjIDString()
                    ,obj.TryGetObjVerString())
                    ?.EnrichWith("ModuleName", Name))
            {
                // When the module is disabled here, the timed operation is completed rather than
                // left to be abandoned on dispose.
                if (!Enabled)
                {
                    op?.Complete();
                    return;
                }

                try
                {
                    foreach (var rule in rulesList)
                    {
                        ruleName = ((Rule)rule)?.Name;
                        using (Serilog.Context.LogContext.PushProperty("Rules", new string[] { ruleName }))
                        using (Serilog.Context.LogContext.PushProperty("BusinessCritical", ((TriggerBasedRule)rule)?.BusinessCritical))
                        {
                            try
                            {
                                Log.Verbose("Checking if object {Obj}, version {ObjVer} satisfies conditions for rule {Rules}.", obj.TryGetObjIDString(), obj.Version);

                                if (VaultSearchMatches(rule, obj, out ObjVerEx vaultSearchResult))
                                {
                                    Log.Verbose("Object {Obj}, version {ObjVer} satisfies conditions for rule {Rules}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());

                                    // Transactional context with the event's user ID, unlike the
                                    // background and on-demand paths, which pass NonTransactional.
                                    ExecuteRuleMeasured(obj, vaultSearchResult, rule, ExecutionContext.Transactional, currentUserID);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Only a Throw rule rethrows; any other behaviour swallows the
                                // error so the remaining rules still run on this object.
                                if (rule != null && ((TriggerBasedRule)rule).ErrorHandlingBehaviour == ErrorHandlingBehaviour.Throw)
                                    throw;

                                Log.Warning(ex, "Error occurred executing rule on source {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                            }
                        }
                    }

                    // Reached only when nothing escaped the loop; if an exception is rethrown, the
                    // operation is disposed without completion, which SerilogTimings logs as
                    // abandoned.
                    op?.Complete();
                }
                catch(Exception e)
                {
                    // Rethrows when any rule in the list has Throw behaviour, including a Throw
                    // rule that failed before a non-Throw rule was reached.
                    if (rulesList.Any((r) => ((TriggerBasedRule)r)?.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Throw))
                        throw;

                    using (Serilog.Context.LogContext.PushProperty("Rules", new string[] { ruleName }))
                    {
                        Log.Warning(e, "Error on source object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                    }
                }
            }
        }

        /// <summary>
        /// Background counterpart of ExecuteInEventHandler. Everything runs inside one Retry keyed
        /// by the object ID, and any exception left after Retry is logged as a warning and never
        /// rethrown. The timed operation is completed even after such an error.
        /// </summary>
        protected void ExecuteInBackground(ObjVer obj, Vault permanentVault, IEnumerable<R> rules)
        {
            if (!Enabled || obj == null || permanentVault == null || rules == null)
                return;

            var rulesList = rules.ToList();

            if (!rulesList.Any())
                return;

            // Seeded with the first rule name so the catch can log a rule even if the failure
            // happens before the loop starts.
            var ruleName = ((Rule)rulesList.First())?.Name;
            using (Serilog.Context.LogContext.PushProperty("Rules", rulesList?.Select(r => ((Rule)r)?.Name)))
            using (var op = SerilogTimings.Operation.At(LogEventLevel.Debug)?.Begin("Executing {Module} background action for object {Obj}, version {ObjVer}"
                    , Name
                    , obj.TryGetObjIDString()
                    , obj.TryGetObjVerString())
                    ?.EnrichWith("ModuleName", Name))
            {
                try
                {
                    Retry(obj.ObjID, () =>
                    {
                        // Both ObjVerEx instances are created inside the delegate, so each call of
                        // it loads fresh object data from the vault.
                        var src = new ObjVerEx(permanentVault, obj);
                        var latestObjVer = new ObjVerEx(permanentVault, permanentVault.ObjectOperations?.GetLatestObjVer(obj.ObjID,true,false));

                        foreach (var rule in rulesList)
                        {
                            ruleName = ((Rule)rule)?.Name;

                            using (Serilog.Context.LogContext.PushProperty("Rules", new string[] { ruleName }))
                            using (Serilog.Context.LogContext.PushProperty("BusinessCritical", ((TriggerBasedRule)rule)?.BusinessCritical))
                            {
                                // Source matching is not rechecked here; it was done in
                                // EventHandler before the job was queued. Vault search is
                                // evaluated against the triggering version.
                                if (!VaultSearchMatches(rule, src, out ObjVerEx vaultSearchResult))
                                    continue;

                                // Executes against the latest version, not the triggering one,
                                // with no user ID, so ModifiedBy is not overridden.
                                ExecuteRuleMeasured(latestObjVer, vaultSearchResult, rule, ExecutionContext.NonTransactional);
                            }
                        }
                    }
                    );
                }
                catch (Exception e)
                {
                    using (Serilog.Context.LogContext.PushProperty("Rules", new string[] { ruleName }))
                    {
                        Log.Warning(e, "Error on source object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                    }
                }


                op?.Complete();
            }
        }

        /// <summary>
        /// Runs one rule on all objects that currently match it. It first queries matches with
        /// retry, then executes each match in its own Retry, recording Success, Failure or Error
        /// per object and logging a summary at the end. Cancellation is checked before the query
        /// and before each object. Nothing runs if the module or rule is disabled or no vault is
        /// given.
        /// </summary>
        protected virtual void ExecuteRuleOnDemand(R rule, Vault permanentVault, Func<R,bool> cancelFunction = null)
        {
            if (Enabled == false 
             || rule == null 
             || rule.Enabled == false 
             || permanentVault == null)
            {
                return;
            }

            using (var op = SerilogTimings.Operation.At(LogEventLevel.Debug)?.Begin("Executing {Module} rule"
                    , Name)
                    ?.EnrichWith("ModuleName", Name)
                    ?.EnrichWith("Rules", new string[] { rule.Name }))
            {
                // A cancel before any work marks the timed operation as cancelled instead of
                // completed or abandoned.
                if(IsCanceled(rule, cancelFunction))
                {
                    op?.Cancel();
                    return;
                }

                Log.Verbose("Getting objects that match rule conditions.");

                // TryGetMatchingObjects returns null when the query fails, so a failed query is
                // logged the same way as having no matches.
                var objects = TryGetMatchingObjects(rule, permanentVault, true)?.ToList() ?? new List<(ObjVerEx,ObjVerEx)>();
                if (!objects.Any())
                {
                    Log.Information("No objects match rule conditions.");
                    op?.Complete();
                    return;
                }

                // The result tracker starts with every trigger object; each one gets a result as
                // it is processed below.
                var exec = new ObjectBasedExecution(
                    objects.Select(o => o.Item1)
                    , "Execution"
                    , "object")
                    ;


                Log.Information("Executing rule in {ObjectsForRuleExecutionCount} objects.", objects.Count);

                foreach (var trigger in objects)
                {
                    // A cancel mid-run stops the loop but still logs the results and completes the
                    // operation.
                    if(IsCanceled(rule, cancelFunction))
                    {
                        Log.Information("Execution canceled.");
                        break;
                    }

                    try
                    {
                        Retry(trigger.Item1?.ObjID,
                             () => {
                                 // User ID -1 means no ModifiedBy override, because
                                 // UpdatePropertiesOnObjectDirectly only sets it when the user ID
                                 // is greater than zero.
                                 var success = ExecuteRuleMeasured(trigger.Item1, trigger.Item2, rule, ExecutionContext.NonTransactional, -1);
                                 // A false result from ExecuteRule is recorded as Failure; an
                                 // exception is recorded as Error in the catch below.
                                 var result = success ? OperationResult.Success : OperationResult.Failure;

                                 Log.Information("Rule execution for object {Obj}, version {ObjVer} {RuleExecutionResult}."
                                 , trigger.Item1.TryGetObjIDString()
                                 , trigger.Item1.TryGetObjVerString()
                                 , result
                                 );

                                 exec.SetObjectOperationResult(trigger.Item1, result);
                             });
                    }
                    catch(Exception e)
                    {
                        // Errors are per object: one failing object is logged and the loop goes on
                        // to the next.
                        Log.Warning(e
                            , "Error executing rule on source {Obj}, version {ObjVer}."
                            , trigger.Item1?.TryGetObjIDString()
                            , trigger.Item1?.TryGetObjVerString()
                        );

                        exec.SetObjectOperationResult(trigger.Item1, OperationResult.Error);
                    }
                }


                exec.LogObjectOperationResults();

                op?.Complete();
            }
        }

        /// <summary>
        /// Wraps ExecuteRule in a timed operation that is completed when the rule reports success
        /// and abandoned when it reports false. Exceptions from ExecuteRule are not caught here;
        /// they propagate to the caller.
        /// </summary>
        private bool ExecuteRuleMeasured(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, R rule, ExecutionContext executionContext, int currentUserID = -1)
        {
            using(var op = SerilogTimings.Operation.At(LogEventLevel.Debug)
                                               ?.Begin("Execution of rule for object {Obj}, version {ObjVer}"
                                                     , triggerObj != null ? triggerObj.TryGetObjIDString() : null
                                                     , triggerObj != null ? triggerObj.TryGetObjVerString() : null
                                               )
                )
            {
                var ret = ExecuteRule(triggerObj, vaultSearchResult, rule, executionContext, currentUserID);

                if(ret)
                {
                    op?.Complete();
                }
                else
                {
                    op?.Abandon();
                }

                return ret;
            }
        }

        /// <summary>
        /// Creates the rule's trigger through TriggersFactory and asks whether the source object
        /// meets the rule's source conditions. A null or disabled rule, a null source, a null
        /// trigger and any exception all give false; exceptions are logged only at Verbose, so a
        /// broken trigger looks like a non-match.
        /// </summary>
        protected virtual bool SourceMatches(TriggerBasedRule rule, ObjVerEx source)
        {
            using (Serilog.Context.LogContext.PushProperty("Rules", new string[] { rule?.Name }))
            using (Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            using (var op = SerilogTimings.Operation.At(LogEventLevel.Debug)
                ?.Begin("Checking if object {Obj}, version {ObjVer}, matches rule source conditions"
                                                     , source.TryGetObjIDString()
                                                     , source.TryGetObjVerString()
                )
                ?.EnrichWith("ModuleName", Name))
            {
                var ret = false;

                if(rule != null && rule.Enabled && source != null)
                {
                    try
                    {
                        ret = TriggersFactory.CreateTrigger(rule)?.MatchesSource(rule, source) ?? false;
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose(ex, "Error checking source for rule.");
                    }
                }

                if (ret)
                {
                    op?.Complete();
                }
                else
                {
                    op?.Abandon();
                }

                return ret;
            }
        }

        /// <summary>
        /// Same pattern as SourceMatches, but for the rule's vault search conditions.
        /// vaultSearchResult starts as null and is set by the trigger; callers pass it to
        /// ExecuteRule. Exceptions are logged at Verbose and give false.
        /// </summary>
        protected virtual bool VaultSearchMatches(TriggerBasedRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult)
        {
            using (Serilog.Context.LogContext.PushProperty("Rules", new string[] { rule?.Name}))
            using (Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            using (var op = SerilogTimings.Operation.At(LogEventLevel.Debug)
                ?.Begin("Checking if rule vault search conditions are matched for object {Obj}, version {ObjVer}"
                                                     , source.TryGetObjIDString()
                                                     , source.TryGetObjVerString()
                )
                ?.EnrichWith("ModuleName", Name))
            {
                vaultSearchResult = null;
                var ret = false;

                if(rule != null && rule.Enabled && source != null)
                {
                    try
                    {
                        ret = TriggersFactory.CreateTrigger(rule)?.MatchesVaultSearch(rule, source, out vaultSearchResult) ?? false;
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose(ex, "Error checking vault search for rule.");
                    }
                }

                if (ret)
                {
                    op?.Complete();
                }
                else
                {
                    op?.Abandon();
                }

                return ret;
            }
        }

        /// <summary>
        /// Executes the action on object matching trigger.
        /// </summary>
        /// <param name="vaultSearchResult">Objects matching the source conditions and vault search conditions.</param>
        /// <returns>True if rule was properly executed.</returns>
        protected abstract bool ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, R rule , ExecutionContext executionContext , int currentUserID = -1);

        /// <summary>
        /// Collects (trigger object, vault search result) pairs for a rule. ToList forces the lazy
        /// GetMatchingObjects to run inside this try and inside Retry. It returns null for a null
        /// rule or vault and on any exception, and an empty list when nothing matches.
        /// </summary>
        protected IEnumerable<(ObjVerEx triggerObj, ObjVerEx vaultSearchResult)> TryGetMatchingObjects<T>(T rule, Vault vault, bool retry)
            where T : TriggerBasedRule
        {
            using (Serilog.Context.LogContext.PushProperty("Rules", new string[] { rule?.Name }))
            using (Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (rule == null || vault == null)
                    return null;

                try
                {
                    List<(ObjVerEx triggerObj, ObjVerEx vaultSearchResult)> ret = null;

                    if(retry)
                    {
                        // ret is captured by the delegate and overwritten by each call, so only
                        // the list from the last call that finished is returned.
                        Retry( () => {
                            ret = GetMatchingObjects(rule,vault)?.ToList();
                        }
                        );
                    }
                    else
                    {
                        ret = GetMatchingObjects(rule, vault)?.ToList();
                    }

                    if(ret == null)
                        ret = new List<(ObjVerEx triggerObj, ObjVerEx vaultSearchResult)>();

                    Log.Verbose("Got {Cnt} matching objects.", ret?.Count ?? 0);

                    return ret;
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex, "Error getting all objects matching trigger object conditions for rule.");
                    return null;
                }
            }
        }

        /// <summary>
        /// Lazily finds candidate objects through the rule's trigger source, within the rule's
        /// retrieval timeout, and yields each candidate that passes both the source and the vault
        /// search checks. As an iterator, its Enabled and null checks run when enumeration starts,
        /// not when the method is called. A null result from Find becomes an empty set.
        /// </summary>
        IEnumerable<(ObjVerEx triggerObj, ObjVerEx vaultSearchResult)> GetMatchingObjects(TriggerBasedRule rule, Vault vault)
        {
            if (!Enabled || rule == null || vault == null)
                yield break;

            var triggerObjs = ((TriggerSourceObj)rule.TriggerObj)?.Find(vault, rule.ObjectsRetrievalTimeout)
                ?? new HashSet<ObjVerEx>();

            // Iterate through all objects.
            var enumerator = triggerObjs.GetEnumerator();
             
            // The finally block disposes the enumerator even when the consumer stops early or a
            // check throws.
            try
            {
                while (enumerator.MoveNext())
                {
                    var trigObj = enumerator.Current;

                    if (!SourceMatches(rule, trigObj))
                        continue;

                    if (!VaultSearchMatches(rule, trigObj, out ObjVerEx ret))
                        continue;

                    yield return (trigObj, ret);
                }
            }
            finally
            {
                enumerator.Dispose();
            }

            yield break;
        }

        /// <summary>
        /// Updates a property on an object, tracking if changes have been made.
        /// </summary>
        /// <param name="rule">The rule being applied.</param>
        /// <param name="obj">The object with the property to be updated.</param>
        /// <param name="newPropVal">The new property value.</param>
        /// <returns>True if the object has been changed, otherwise false.</returns>
        /// <remarks>This method will change the state of <paramref name="obj"/>., including
        /// timestamp.</remarks>
        protected bool UpdatePropertyOnObjectIfChanged(R rule, ObjVerEx obj, MFilesAPI.PropertyValue newPropVal, int currUser, bool workflowChangesAllowed = true)
        {
            // Single-value form of UpdatePropertiesOnObjectIfChanged with no properties to delete.
            return UpdatePropertiesOnObjectIfChanged(rule, obj, new[] { newPropVal }, null, currUser, workflowChangesAllowed);
        }

        /// <summary>
        /// Updates a properties on an object, tracking if changes have been made.
        /// </summary>
        /// <param name="rule">The rule being applied.</param>
        /// <param name="obj">The object with the properties to be updated.</param>
        /// <param name="newProps">The new property values.</param>
        /// <returns>True if the object has been changed, otherwise false.</returns>
        /// <remarks>This method will change the state of <paramref name="obj"/>., including
        /// timestamp.</remarks>
        protected bool UpdatePropertiesOnObjectIfChanged(R rule, ObjVerEx obj, IEnumerable<MFilesAPI.PropertyValue> newProps, IEnumerable<MFilesAPI.PropertyValue> deletedProps, int currUser = -1, bool workflowChangesAllowed = true)
        {
            // Applies the deletions and new values to obj in memory, then persists them only if
            // something changed. A deletion counts as a change only when obj has the property; a
            // new value counts only when it differs from the current one. Once changed, the full
            // lists are persisted, including unchanged values. For example, one new value equal to
            // the current one plus one deletion of a property obj has gives changed = true, and
            // both lists are saved.
            using (Serilog.Context.LogContext.PushProperty("Rules", new string[] { rule?.Name }))
            using (Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (obj == null)
                    return false;

                var changed = false;

                // A null deletion list becomes empty; ToList also keeps the sequence from being
                // enumerated twice.
                var deleted = (deletedProps != null ? deletedProps.ToList() : null) 
                           ?? new List<MFilesAPI.PropertyValue>();

                foreach (var pv in deleted)
                {
                    if (pv == null)
                        continue;

                    // Deleting a property the object does not have is ignored and does not count
                    // as a change.
                    if (!obj.HasProperty(pv.PropertyDef))
                        continue;

                    changed = true;
                    obj.RemoveProperty(pv.PropertyDef);
                }

                var props = (newProps != null ? newProps.ToList() : null)
                         ?? new List<MFilesAPI.PropertyValue>();

                foreach (var newPropVal in props)
                {
                    if (newPropVal == null)
                        continue;

                    // Get the current property value.
                    var currPropVal = obj.GetProperty(newPropVal.PropertyDef);

                    // Get the current typed value.
                    var currTypedVal = currPropVal?.Value;

                    // Get the new typed value.
                    var newTypedVal = newPropVal.Value;

                    // Check whether property is the same.
                    if ((currTypedVal == null && newTypedVal == null) || (currTypedVal != null && newTypedVal != null && MFilesHelpers.Compare(newTypedVal, currTypedVal) == 0))
                    {
                        Log.Verbose("Property {Prop} value hasn't changed on object {Obj}, version {ObjVer}.", newPropVal.PropertyDef, obj.TryGetObjIDString(), obj.TryGetObjVerString());
                        continue;
                    }

                    changed = true;
                    // Sets the value on the in-memory object only; it is saved by
                    // UpdatePropertiesOnObject below.
                    obj.SetProperty(newPropVal);
                }

                // Did this change something?
                if (changed)
                {
                    // Update the properties of the object.
                    UpdatePropertiesOnObject(rule, obj, props, deleted, currUser, workflowChangesAllowed);

                    Log.Information("Rule updated object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                }

                // Return the flag.
                return changed;
            }
        }

        /// <summary>
        /// Updates the properties on an object.
        /// </summary>
        /// <param name="rule">The rule being applied.</param>
        /// <param name="obj">The object to update.</param>
        /// <param name="modified">The modified properties.</param>
        private void UpdatePropertiesOnObject(R rule, ObjVerEx obj, List<MFilesAPI.PropertyValue> modified, List<MFilesAPI.PropertyValue> deleted, int currUser, bool workflowChangesAllowed = true)
        {
            // Validate.
            if (obj == null)
                return;

            if (modified == null)
                modified = new List<MFilesAPI.PropertyValue>();

            if (deleted == null)
                deleted = new List<MFilesAPI.PropertyValue>();

            // With workflow changes allowed, every property, including state and workflow
            // properties, is saved in one checkout.
            if (workflowChangesAllowed)
            {
                UpdatePropertiesOnObjectDirectly(rule, obj, currUser, modified, deleted);
                return;
            }

            // Otherwise workflow-based properties are held back from the direct save. A state or
            // workflow change is then queued as a background extension method call instead.
            var markForSaving = modified.Where(p => !MFilesHelpers.IsWorkflowBasedProperty(p)).ToList();

            var deletedForSaving = deleted.Where(p => !MFilesHelpers.IsWorkflowBasedProperty(p)).ToList();

            // The direct save is skipped when only workflow-based properties were modified or
            // deleted.
            if ((markForSaving?.Any()).Value || deletedForSaving.Any())
                UpdatePropertiesOnObjectDirectly(rule, obj, currUser, markForSaving, deletedForSaving);

            // If the state was changed, change it in the background.
            var state = modified.FirstOrDefault(p => MFilesHelpers.IsStateProperty(p)) 
                     ?? modified.FirstOrDefault(p => MFilesHelpers.IsWorkflowProperty(p));

            if(state != null)
            {
                // The input carries the object, the state or workflow property value and the vault
                // for the ChangeState extension method.
                var input = new ChangeStateExtMethodInput(obj, state, obj.Vault);
                this.ExecuteExtMethodInBackgroundMeasurePerformance(
                        "ChangeState"
                    , input
                    , obj.ObjID
                    , obj.Vault
                    )
                    ;
            }

            // If the state was removed, remove it in the background.
            state = deleted.FirstOrDefault(p => MFilesHelpers.IsStateProperty(p)) 
                  ?? deleted.FirstOrDefault(p => MFilesHelpers.IsWorkflowProperty(p));

            if (state != null)
            {
                var input = new ObjectVersion(obj);
                this.ExecuteExtMethodInBackgroundMeasurePerformance(
                        "RemoveState"
                    , input
                    , obj.ObjID
                    , obj.Vault
                    )
                    ;
            }
        }


        /// <summary>
        /// Persists modified and deleted properties. StartRequireCheckedOut reports whether this
        /// call did the checkout; the property loops run only in that case, while SaveProperties,
        /// the optional metadata-in-files update and the ModifiedBy override run either way.
        /// EndRequireCheckedOut gets the same flag. On any error, a checkout made here is
        /// force-undone and the error is rethrown wrapped, with the object version in its message.
        /// </summary>
        public void UpdatePropertiesOnObjectDirectly(R rule, ObjVerEx obj, int currUser, List<MFilesAPI.PropertyValue> modified, List<MFilesAPI.PropertyValue> deleted)
        {
            // Validate.
            if (obj == null || rule == null)
                return;

            if (modified == null)
                modified = new List<MFilesAPI.PropertyValue>();

            if (deleted == null)
                deleted = new List<MFilesAPI.PropertyValue>();

            // Nothing to save: returns before any checkout happens.
            if (!modified.Any() && !deleted.Any())
                return;

            // Checkout the object.
            var checkedOut = false;
            try
            {
                checkedOut = obj.StartRequireCheckedOut();
                if(checkedOut)
                {
                    Log.Verbose("Checked out object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());

                    // Update the properties of the object.
                    foreach (var p in modified)
                        obj.SetProperty(p);

                    foreach (var p in deleted)
                    {
                        if (p == null)
                            continue;

                        obj.RemoveProperty(p.PropertyDef);
                    }
                }

                obj.SaveProperties();

                // When the rule asks for it, the saved metadata is written into the object's files
                // for the current version.
                if(rule.UpdateMetadataInFiles)
                {
                    var vault = obj.Vault;
                    if (vault != null)
                    {
                        var fileOps = vault.ObjectFileOperations;
                        if (fileOps != null)
                            fileOps.UpdateMetadataInFile(obj.ObjVer, -1, false);
                    }
                }

                // Positive user IDs only; the default -1 and 0 leave the modified-by value set by
                // the save.
                if (currUser > 0)
                {
                    obj.TrySetModifiedBy(currUser);
                }

                // Check the object back in.
                obj.EndRequireCheckedOut(checkedOut, -1);

                if(checkedOut)
                    Log.Verbose("Checked in object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }
            catch (Exception ex)
            {
                if(checkedOut)
                {
                    try
                    {
                        // Undo errors are only logged, so the original failure is what reaches the
                        // caller.
                        obj.ForceUndoCheckout();
                    }
                    catch (Exception ex2)
                    {
                        Log.Warning(ex2, "Error undoing checkout of object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                    }
                }

                // The original exception is kept as the inner exception of the wrapper.
                throw new Exception("Error updating properties on object " + obj.TryGetObjVerString() + ".", ex);
            }
        }

        #region ISchedulableModule implementation

        /// <summary>
        /// Builds the dashboard command that starts RunOnce rules. The confirm message lists
        /// enabled RunOnce rules as configured when the command is built. Execute calls the vault
        /// extension method ExecuteRunOnceCommand with the module name as input and then refreshes
        /// the dashboard. It is non-blocking, and its ID embeds the module Key so commands of
        /// different modules stay distinct.
        /// </summary>
        private CustomDomainCommand ExecuteRunOnceCommand(C config)
        {
            var r = FilterRunOnceRules(((TriggerBasedModuleConfig<G,R,A>)config)?.Rules);

            var rules  = r?.Where((rr) => rr?.Enabled ?? false)
                          .ToList() 
                       ?? new List<R>();

            // With no enabled RunOnce rules, the message says so, but the command is still added
            // and can still be run.
            var confirmMessage = rules.Any()
                                ? "Are you sure? "
                                + "\nThe following rules will be executed: "
                                + "\n"
                                + string.Join("\n",rules.Where(rr=> rr != null).Select(rr=>rr.Name))
                                : "No rules with RunOnce trigger configured.";

            return new CustomDomainCommand
            {
                ID = "RunOnce" + Key + "Cmd",
                DisplayName = "Execute RunOnce rules",
                Blocking = false,
                ConfirmMessage = confirmMessage,
                Execute = (c, o) =>
                {

                    if(c != null) 
                    { 
                        c.Vault?.ExtensionMethodOperations?.ExecuteVaultExtensionMethod(
                                "ExecuteRunOnceCommand"
                            , Name);
                    }

                    o?.RefreshDashboard(null);
                }
            };
        }

        /// <summary>
        /// Same construction as ExecuteRunOnceCommand, but Execute calls StopRunOnceCommand; the
        /// stop ID embeds the module Key in the same way.
        /// </summary>
        private CustomDomainCommand StopRunOnceCommand(C config)
        {
            var r = FilterRunOnceRules(((TriggerBasedModuleConfig<G, R, A>)config)?.Rules);

            var rules = r?.Where((rr) => rr?.Enabled ?? false)
                          .ToList()
                       ?? new List<R>();

            var confirmMessage = rules.Any()
                                ? "Are you sure? "
                                + "\nThe following rules will be stopped, if executing: "
                                + "\n"
                                + string.Join("\n", rules.Where(rr => rr != null).Select(rr => rr.Name))
                                : "No rules with RunOnce trigger configured.";

            return new CustomDomainCommand
            {
                ID = "StopRunOnce" + Key + "Cmd",
                DisplayName = "Stop RunOnce rules",
                Blocking = false,
                ConfirmMessage = confirmMessage,
                Execute = (c, o) =>
                {

                    if (c != null)
                    {
                        c.Vault?.ExtensionMethodOperations?.ExecuteVaultExtensionMethod(
                                "StopRunOnceCommand"
                            , Name);
                    }

                    o?.RefreshDashboard(null);
                }
            };
        }

        /// <summary>
        /// True only when a rule and a cancel function are both given and the function returns true
        /// for the rule. A null rule or a missing function means not cancelled.
        /// </summary>
        protected bool IsCanceled(R rule, Func<R, bool> cancelFunction = null)
        {
            using (Serilog.Context.LogContext.PushProperty("Rules", new string[] { rule?.Name }))
            using (Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (rule != null)
                {
                    if (cancelFunction != null)
                    {
                        var cancel = cancelFunction(rule);

                        if (cancel)
                            Log.Information("Execution canceled by user.", rule.Name);

                        return cancel;
                    }
                }

                return false;
            }
        }
        #endregion 
    }
}
