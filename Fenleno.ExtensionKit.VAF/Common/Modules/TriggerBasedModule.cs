/*
 * Runs configured trigger-based rules against vault objects, either from vault events or on
 * demand. On the event path, EventHandler keeps the enabled, event-triggered rules whose source
 * preconditions match. It runs the EventHandler-mode ones at once inside the event transaction,
 * then queues a background operation that waits and runs the Background-mode ones against the
 * object's latest version. On the on-demand path, ExecuteRuleOnDemand searches for every object
 * matching a rule and runs the rule on each, with retry and cancellation checks. Derived modules
 * supply ExecuteRule and use the property helpers, which write only changed values; when workflow
 * changes are disallowed, those helpers send state changes to background extension methods.
 * Dashboard commands for RunOnce rules are built from the configuration and rebuilt on every
 * configuration update.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Core;
using MFilesAPI;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Common.ExtMethods;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Common.Triggers;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Rule = Fenleno.ExtensionKit.Common.Config.Common.Rules.Rule;
using Trigger = Fenleno.ExtensionKit.VAF.Config.Common.Trigger;

namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
    /// <summary>
    /// C is the module configuration holding rules of type R; its advanced settings supply the wait
    /// time used before background execution.
    /// </summary>
    public abstract class TriggerBasedModule<C, R, A> : BaseModule<C, A>, ITriggerBasedRuleModule
        where C : TriggerBasedModuleConfig<R, A>
        where R : TriggerBasedRule
        where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Commands are built from the startup configuration, so the run and stop buttons exist
        /// before any update; OnConfigUpdate rebuilds them. If the base class left Commands null,
        /// nothing is added.
        /// </summary>
        protected TriggerBasedModule(IApplicationLicense license, VAF.Config.Configuration config) : base(license, config)
        {
            Commands?.Add(ExecuteRunOnceCommand(GetConfigFromAppConfig(config)));
            Commands?.Add(StopRunOnceCommand(GetConfigFromAppConfig(config)));
        }

        /// <summary>
        /// Event entry point. It does nothing when the module is disabled; otherwise it evaluates
        /// every rule in the given configuration, and a null config gives a null rule list, which
        /// the overload treats as empty.
        /// </summary>
        public void EventHandler(BackgroundOperationManager backgroundOperations, Vault vault, C config, ObjVerEx source, int currentUserID)
        {
            if (!Enabled)
                return;

            EventHandler(backgroundOperations, vault, config, source, currentUserID, config?.Rules);
        }

        /// <summary>
        /// Example: given a RunOnce rule, a matching EventHandler-mode rule and a matching
        /// Background-mode rule, the first is dropped. The second runs now in the event
        /// transaction, and the third runs later in the queued background operation.
        /// </summary>
        public void EventHandler(BackgroundOperationManager backgroundOperations, Vault vault, C config, ObjVerEx source, int currentUserID, IEnumerable<R> rules)
        {
            // RunOnce and Scheduled rules are excluded here and exposed through GetRunOnceRules
            // and GetScheduledRules. A null rule sequence becomes an empty list, so the early
            // return below covers it.
            var matchingRules = rules?
                .Where(r => r != null && r.Trigger != Trigger.RunOnce && r.Trigger != Trigger.Scheduled) // Only rules on a trigger of event.
                .Where(r => SourceMatches(r, source)) // Only those that "match" the source as defined by the rule preconditions.
                .ToList() ?? []; // Ensure that the filters are evaluated once.

            if (!matchingRules.Any())
                return;

            // Rules in event handler execution mode are executed inside the event's transaction.
            ExecuteInEventHandler(source,
                matchingRules.Where(r => r is { ExecutionMode: ExecutionMode.EventHandler }),
                currentUserID
            );

            // Labels the background operation with the module name and the source object's ID.
            string operationName = $"{Name} from {source?.UniqueObjectID()}";

            // Execute rules in background, not transactionally.
            backgroundOperations?.RunOnce(operationName, () =>
            {
                // Handle cases when tasks are generated as a result of other tasks, as part of the same transaction.
                System.Threading.Thread.Sleep(config?.AdvancedSettings?.TimeToWait ?? 5000);

                // The wait above defaults to 5000 ms when the config or its advanced settings are
                // null. The captured list is reused, not re-filtered; if no rule is
                // Background-mode, ExecuteInBackground returns at its empty-list check.
                ExecuteInBackground(source?.ObjVer, vault,
                    matchingRules.Where(r => r is { ExecutionMode: ExecutionMode.Background }) // Only those that are executed in the background.
                );
            });

        }

        /// <summary>
        /// Returns null, not an empty sequence, when no configuration or rule list is loaded; the
        /// filter runs lazily over the rule list held at call time.
        /// </summary>
        public IEnumerable<Rule> GetRunOnceRules()
        {
            return Config?.Rules?.Where(r => r is { Trigger: Trigger.RunOnce });
        }

        /// <summary>
        /// Same as GetRunOnceRules, but for the Scheduled trigger.
        /// </summary>
        public IEnumerable<TriggerBasedRule> GetScheduledRules()
        {
            return Config?.Rules?.Where(r => r is { Trigger: Trigger.Scheduled });
        }

        /// <summary>
        /// Each rule's vault search is matched against the source, and the found object is passed
        /// to ExecuteRule with the Transactional context and the event's user ID. A failing rule is
        /// logged as a warning and the loop moves on, so one rule does not stop the others and no
        /// exception leaves this method.
        /// </summary>
        protected virtual void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<R> rules, int currentUserID)
        {
            if (!Enabled || obj == null || rules == null)
                return;

            var rulesList = rules.ToList();

            if (!rulesList.Any())
                return;

            // Tracks the name of the rule being processed so the outer catch can tag its log entry
            // with it; it starts as the first rule's name.
            var operationName = rulesList.First()?.Name;

            using var op = SerilogTimings.Operation.At(LogEventLevel.Debug)?.Begin("Executing {Module} event handler action for object {Obj}", Name, obj.UniqueObjectID())
                ?.EnrichWith("ModuleName", Name);

            try
            {
                if (!Enabled)
                {
                    op?.Complete();
                    return;
                }

                foreach (var rule in rulesList)
                {
                    operationName = rule?.Name;

                    // Rule and BusinessCritical are pushed for each iteration and popped when it
                    // ends, so every log entry inside carries the current rule.
                    using var oe = Serilog.Context.LogContext.PushProperty("Rule", operationName);
                    using var ote = Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

                    try
                    {
                        // A rule whose vault search does not match is skipped; the found object
                        // becomes the second argument of ExecuteRule.
                        if (!VaultSearchMatches(rule, obj, out var vaultSearchResult))
                            continue;

                        ExecuteRule(obj, vaultSearchResult, rule, ExecutionContext.Transactional, currentUserID);
                    }
                    catch (Exception e)
                    {
                        Serilog.Log.Warning(e, "Error in rule on source {Obj}.", rule, obj.UniqueObjectID());
                    }
                }
            }
            catch (Exception e)
            {
                using var oe = Serilog.Context.LogContext.PushProperty("Rule", operationName);

                Serilog.Log.Warning(e, "Error on source object {Obj}.", obj.UniqueObjectID());
            }
        }

        /// <summary>
        /// Runs rules outside any transaction. Inside Retry, keyed by object ID, it rebuilds the
        /// version that raised the event as srcObj and loads the latest version as trgObj, allowing
        /// checked-out versions. The vault search is matched against srcObj while the rule runs on
        /// trgObj, so the rule sees changes saved after the event. An exception escaping Retry is
        /// logged with the last rule processed.
        /// </summary>
        protected void ExecuteInBackground(ObjVer obj, Vault vault, IEnumerable<R> rules)
        {
            if (!Enabled || obj == null || vault == null || rules == null)
                return;

            var rulesList = rules.ToList();

            if (!rulesList.Any())
                return;

            var operationName = rulesList.First()?.Name;

            using var op = SerilogTimings.Operation.At(LogEventLevel.Debug)?.Begin("Executing {Module} background action for object {Obj}", Name, obj.UniqueObjectID())
                ?.EnrichWith("ModuleName", Name);

            try
            {
                // Both objects are created inside the retried action, so each attempt loads them
                // from the vault again.
                Retry(obj.ObjID, () =>
                {
                    var srcObj = new ObjVerEx(vault, obj);
                    var trgObj = new ObjVerEx(vault, vault.ObjectOperations?.GetLatestObjVer(obj.ObjID, true, false));

                    foreach (var rule in rulesList)
                    {
                        operationName = rule?.Name;

                        using var oe = Serilog.Context.LogContext.PushProperty("Rule", operationName);
                        using var ote = Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

                        if (!VaultSearchMatches(rule, srcObj, out var vaultSearchResult))
                            continue;

                        // No user ID is passed, so ExecuteRule gets its default of -1 and the
                        // property helpers set no modifier.
                        ExecuteRule(trgObj, vaultSearchResult, rule, ExecutionContext.NonTransactional);
                    }
                });
            }
            catch (Exception e)
            {
                using var oe = Serilog.Context.LogContext.PushProperty("Rule", operationName);

                Serilog.Log.Warning(e, "Error on source object {Obj}.", obj.UniqueObjectID());
            }

            op?.Complete();
        }

        /// <summary>
        /// Implemented by derived modules. triggerObj is the object the rule acts on and
        /// vaultSearchResult is the object found by the rule's vault search. executionContext tells
        /// whether the call runs inside an event transaction; a currentUserID of zero or less means
        /// no modifier is set by the property helpers.
        /// </summary>
        protected abstract void ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, R rule, ExecutionContext executionContext, int currentUserID = -1);

        /// <summary>
        /// Public entry that takes the base Rule type, logs start and end with the rule name, and
        /// forwards to the typed overload. A rule that is not an R arrives there as null and is
        /// ignored.
        /// </summary>
        public void ExecuteRuleOnDemand(Rule rule, Vault vault, Func<Rule, bool> cancelFunction = null)
        {
            using var oe = Serilog.Context.LogContext.PushProperty("Rule", rule?.Name);

            Serilog.Log.Information("Executing rule.");

            ExecuteRuleOnDemand(rule as R, vault, (Func<R, bool>)cancelFunction);

            Serilog.Log.Information("Executed rule.");
        }

        /// <summary>
        /// Runs one rule on every object that currently meets its trigger conditions. Cancellation
        /// is checked before the search and again before each object, so a stop request takes
        /// effect between objects, not within one. Each object runs under Retry; a failure is
        /// logged and the loop continues with the next object.
        /// </summary>
        protected virtual void ExecuteRuleOnDemand(R rule, Vault vault, Func<R, bool> cancelFunction = null)
        {
            if (vault == null || rule is not { Enabled: true })
                return;

            using var op = SerilogTimings.Operation.At(LogEventLevel.Debug)?.Begin("Executing {Module} scheduled action", Name)
                ?.EnrichWith("ModuleName", Name)
                ?.EnrichWith("Rule", rule?.Name);

            if (IsCanceled(rule, cancelFunction))
            {
                op?.Cancel();
                return;
            }

            // The search runs with retry. A failed search returns null, which is treated here as
            // no matches, so the operation completes without running the rule.
            var matchingObjects = TryGetMatchingObjects(rule, vault, true)?.ToList() ?? [];

            if (!matchingObjects.Any())
            {
                op?.Complete();
                return;
            }

            // src is the matched trigger object and trg its vault search result; the rule runs on
            // src with trg as its search result.
            foreach (var (src, trg) in matchingObjects)
            {
                if (IsCanceled(rule, cancelFunction))
                {
                    op?.Cancel();
                    return;
                }

                try
                {
                    Retry(src?.ObjID, () =>
                    {
                        ExecuteRule(src, trg, rule, ExecutionContext.NonTransactional);
                    });
                }
                catch (Exception e)
                {
                    Serilog.Log.Warning(e, "Error in rule on source {Obj}.", src?.UniqueObjectID());
                }
            }
            op?.Complete();
        }

        /// <summary>
        /// After the base update, the command list is emptied and rebuilt, so the confirmation
        /// texts list the new configuration's RunOnce rules. RefreshDomainCommand is added first
        /// because Clear empties the whole list.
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
        /// Asks the trigger created for the rule whether the source meets the rule's preconditions.
        /// Disabled or null rules and null sources never match; a null trigger or any exception
        /// counts as no match, and the exception is logged only at Verbose.
        /// </summary>
        protected virtual bool SourceMatches(TriggerBasedRule rule, ObjVerEx source)
        {
            using var lc = Serilog.Context.LogContext.PushProperty("Rule", rule?.Name);
            using var ote = Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            if (rule is not { Enabled: true } || source == null)
                return false;

            try
            {
                return TriggersFactory.CreateTrigger(rule)?.MatchesSource(rule, source) ?? false;
            }
            catch (Exception e)
            {
                Serilog.Log.Verbose(e, "Error checking source for rule.");
            }

            return false;
        }

        /// <summary>
        /// Like SourceMatches, but runs the rule's vault search for the source and returns the
        /// found object through the out parameter, which is reset to null first so the early return
        /// leaves it null.
        /// </summary>
        protected virtual bool VaultSearchMatches(TriggerBasedRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult)
        {
            using var lc = Serilog.Context.LogContext.PushProperty("Rule", rule?.Name);
            using var ote = Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            vaultSearchResult = null;

            if (rule is not { Enabled: true } || source == null)
                return false;

            try
            {
                return TriggersFactory.CreateTrigger(rule)?.MatchesVaultSearch(rule, source, out vaultSearchResult) ?? false;
            }
            catch (Exception e)
            {
                Serilog.Log.Verbose(e, "Error checking vault search for rule.");
            }

            return false;
        }

        /// <summary>
        /// Lists GetMatchingObjects' lazy results so that the search and matching finish inside
        /// this try, optionally under Retry, where each attempt reruns the whole search and
        /// replaces ret. It returns null for null input or a thrown search, and an empty list when
        /// nothing matched, so callers must handle both.
        /// </summary>
        protected IEnumerable<(ObjVerEx srcObj, ObjVerEx trgObj)> TryGetMatchingObjects<T>(T rule, Vault vault, bool retry) where T : TriggerBasedRule
        {
            using var lc = Serilog.Context.LogContext.PushProperty("Rule", rule?.Name);
            using var ote = Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            if (rule == null || vault == null)
                return null;

            try
            {
                List<(ObjVerEx srcObj, ObjVerEx trgObj)> ret = null;

                if (retry)
                {
                    Retry(() => { var r = GetMatchingObjects(rule, vault); ret = r?.ToList(); });
                }
                else
                {
                    var r = GetMatchingObjects(rule, vault);
                    ret = r?.ToList();
                }

                // A null result becomes empty, so only the failure paths return null.
                ret ??= [];

                Serilog.Log.Verbose("Got {Cnt} matching objects.", ret?.Count ?? 0);

                return ret;
            }
            catch (Exception e)
            {
                Serilog.Log.Verbose(e, "Error getting all objects matching trigger object conditions for rule.");
                return null;
            }
        }

        /// <summary>
        /// Iterator: nothing runs until it is enumerated. It finds candidates through the rule's
        /// TriggerObj search within ObjectsRetrievalTimeout and yields each candidate that passes
        /// both the source and vault-search checks, paired with its search result. A missing
        /// TriggerObj gives no results.
        /// </summary>
        private IEnumerable<(ObjVerEx srcObj, ObjVerEx trgObj)> GetMatchingObjects(TriggerBasedRule rule, Vault vault)
        {
            if (!Enabled || rule == null || vault == null)
                yield break;

            var objects = (rule.TriggerObj?.Find(vault, rule.ObjectsRetrievalTimeout) ?? []);

            foreach (var triggerObj in objects)
            {
                if (!SourceMatches(rule, triggerObj))
                    continue;

                if (!VaultSearchMatches(rule, triggerObj, out var vaultSearchResult))
                    continue;

                yield return (triggerObj, vaultSearchResult);
            }
        }

        /// <summary>
        /// Writes one property only if it differs from the current value, comparing with
        /// MFilesHelpers.Compare. Two nulls count as unchanged, and exactly one null counts as a
        /// change; for example, current null with new value set leads to a write. It returns true
        /// after a write, and a failed write throws from the helper.
        /// </summary>
        protected bool UpdatePropertyOnObjectIfChanged(R rule, ObjVerEx obj, PropertyValue newPropVal, int currUser, bool workflowChangesAllowed = true)
        {
            using var lc = Serilog.Context.LogContext.PushProperty("Rule", rule?.Name);
            using var ote = Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            if (rule == null || obj == null || newPropVal == null)
                return false;

            var modified = false;

            var currentPropVal = obj.GetProperty(newPropVal.PropertyDef);
            var currentValue = currentPropVal?.Value;
            var newValue = newPropVal.Value;

            if (currentValue == null && newValue == null)
            {
                Serilog.Log.Verbose("Rule hasn't changed object {Obj}. Property value hasn't changed.", obj.UniqueObjectID());
                return false;
            }

            if (currentValue != null && newValue != null && MFilesHelpers.Compare(newValue, currentValue) == 0)
            {
                Serilog.Log.Verbose("Rule hasn't changed object {Obj}. Property value hasn't changed.", obj.UniqueObjectID());
                return false;
            }

            UpdatePropertyOnObject(rule, obj, newPropVal, currUser, workflowChangesAllowed);

            Serilog.Log.Information("Rule updated property {Prop} on object {Obj}.", newPropVal.PropertyDef, obj.UniqueObjectID());
            modified = true;

            return modified;
        }

        /// <summary>
        /// Writes directly when workflow changes are allowed. Otherwise a workflow-based property
        /// goes to the ChangeState vault extension method run in the background, and any other
        /// property is saved directly.
        /// </summary>
        private void UpdatePropertyOnObject(R rule, ObjVerEx obj, PropertyValue propVal, int currUser, bool workflowChangesAllowed = true)
        {
            if (obj == null || propVal == null)
                return;

            if (workflowChangesAllowed)
            {
                UpdatePropertyOnObjectDirectly(rule, obj, propVal, currUser);
            }
            else
            {
                if (MFilesHelpers.IsWorkflowBasedProperty(propVal))
                {
                    var method = new ChangeStateExtMethodInput(obj, propVal, obj.Vault);
                    ExecuteExtMethodInBackground("ChangeState", method, obj.ObjID, obj.Vault);
                }
                else
                {
                    UpdatePropertyOnObjectDirectly(rule, obj, propVal, currUser);
                }
            }
        }

        /// <summary>
        /// Checks out the object if needed, saves the property, refreshes metadata in files when
        /// the rule asks for it, and sets the modifier for a positive user ID. The flag returned by
        /// StartRequireCheckedOut decides both EndRequireCheckedOut and whether a failure
        /// force-undoes the checkout. Any failure is rethrown wrapped with the property and object.
        /// </summary>
        private void UpdatePropertyOnObjectDirectly(R rule, ObjVerEx obj, PropertyValue propVal, int currUser)
        {
            if (obj == null || propVal == null)
                return;

            var checkedOut = false;
            try
            {
                checkedOut = obj.StartRequireCheckedOut();

                obj.SaveProperty(propVal);

                if (rule.UpdateMetadataInFiles)
                    obj.Vault.ObjectFileOperations.UpdateMetadataInFile(obj.ObjVer, -1, false);

                if (currUser > 0)
                    obj.TrySetModifiedBy(currUser);

                obj.EndRequireCheckedOut(checkedOut);
                Serilog.Log.Verbose("Updated property {Prop} on {Obj}.", propVal.PropertyDef, obj.UniqueObjectID());
            }
            catch (Exception e)
            {
                if (checkedOut)
                {
                    try
                    {
                        obj.ForceUndoCheckout();
                    }
                    catch (Exception ec)
                    {
                        Serilog.Log.Warning(ec, "Error undoing checkout of object {Obj}.", obj.UniqueObjectID());
                    }
                }

                throw new Exception($"Error updating property {propVal.PropertyDef} on object {obj.UniqueObjectID()}.", e);
            }
        }

        /// <summary>
        /// Applies deletions and new values to the in-memory object first, tracking whether
        /// anything actually differs, and saves only if so. A deletion counts only for a property
        /// the object has; new values are compared as in UpdatePropertyOnObjectIfChanged. Example:
        /// deleting an absent property and setting a value equal to the current one leaves modified
        /// false, and nothing is saved.
        /// </summary>
        protected bool UpdatePropertiesOnObjectIfChanged(R rule, ObjVerEx obj, IEnumerable<PropertyValue> newProps, IEnumerable<PropertyValue> deletedProps, int currUser = -1, bool workflowChangesAllowed = true)
        {
            using var lc = Serilog.Context.LogContext.PushProperty("Rule", rule?.Name);
            using var ote = Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            if (obj == null)
                return false;

            var modified = false;

            var deleted = deletedProps?.ToList() ?? [];

            foreach (var p in deleted)
            {
                if (p == null)
                    continue;

                if (!obj.HasProperty(p.PropertyDef))
                    continue;

                modified = true;
                obj.RemoveProperty(p.PropertyDef);
            }

            var modified_ = newProps?.ToList() ?? [];

            foreach (var t in modified_)
            {
                if (t == null)
                    continue;

                var c = obj.GetProperty(t.PropertyDef);

                // Do not compare TypedValues with Equals(), see: https://developer.m-files.com/Frequently-Asked-Questions/#why-does-the-typedvalue-class-not-override-the-gethashcode-and-equals-methods
                if (c?.Value == null && t.Value == null)
                {
                    Serilog.Log.Verbose("Property {Prop} value hasn't changed on object {Obj}.", t.PropertyDef, obj.UniqueObjectID());
                    continue;
                }

                if (c?.Value != null && t.Value != null && MFilesHelpers.Compare(t.Value, c.Value) == 0)
                {
                    Serilog.Log.Verbose("Property {Prop} value hasn't changed on object {Obj}.", t.PropertyDef, obj.UniqueObjectID());
                    continue;
                }

                modified = true;
                obj.SetProperty(t);
            }

            if (modified)
            {
                // The full lists are passed on, including values found unchanged above.
                UpdatePropertiesOnObject(rule, obj, modified_, deleted, currUser, workflowChangesAllowed);

                Serilog.Log.Information("Rule updated object {Obj}.", obj.UniqueObjectID());
            }

            return modified;
        }

        /// <summary>
        /// With workflow changes disallowed, plain properties are saved directly. The first
        /// modified state property, or failing that the first workflow property, goes to the
        /// background ChangeState extension method. A deleted state or workflow property queues
        /// RemoveState for the object's version.
        /// </summary>
        private void UpdatePropertiesOnObject(R rule, ObjVerEx obj, List<PropertyValue> modified, List<PropertyValue> deleted, int currUser, bool workflowChangesAllowed = true)
        {
            if (obj == null)
                return;

            modified ??= new List<PropertyValue>();
            deleted ??= new List<PropertyValue>();

            if (workflowChangesAllowed)
            {
                UpdatePropertiesOnObjectDirectly(rule, obj, currUser, modified, deleted);
            }
            else
            {
                var simpleMod = modified.Where(p => !MFilesHelpers.IsWorkflowBasedProperty(p)).ToList();
                var simpleDel = deleted.Where(p => !MFilesHelpers.IsWorkflowBasedProperty(p)).ToList();

                if (simpleMod.Any() || simpleDel.Any())
                {
                    UpdatePropertiesOnObjectDirectly(rule, obj, currUser, simpleMod, simpleDel);
                }

                {
                    var stateProp = modified.FirstOrDefault(p => MFilesHelpers.IsStateProperty(p)) ?? modified.FirstOrDefault(p => MFilesHelpers.IsWorkflowProperty(p));
                    if (stateProp != null)
                    {
                        var method = new ChangeStateExtMethodInput(obj, stateProp, obj.Vault);
                        ExecuteExtMethodInBackground("ChangeState", method, obj.ObjID, obj.Vault);
                    }
                }

                if (deleted.FirstOrDefault(p => MFilesHelpers.IsStateProperty(p)) != null || deleted.FirstOrDefault(p => MFilesHelpers.IsWorkflowProperty(p)) != null)
                {
                    var method = new ObjectVersion(obj);
                    ExecuteExtMethodInBackground("RemoveState", method, obj.ObjID, obj.Vault);
                }
            }
        }

        /// <summary>
        /// Null lists become empty, and with nothing to write it returns before checking out.
        /// Properties are set and removed only when the checkout flag is true; the save, metadata
        /// refresh, modifier update and checkout end run either way. Failure handling matches the
        /// single-property version.
        /// </summary>
        private void UpdatePropertiesOnObjectDirectly(R rule, ObjVerEx obj, int currUser, List<PropertyValue> modified, List<PropertyValue> deleted)
        {
            if (obj == null)
                return;

            modified ??= new List<PropertyValue>();
            deleted ??= new List<PropertyValue>();

            var anyMod = modified.Any();
            var anyDel = deleted.Any();

            if (!anyMod && !anyDel)
                return;

            var checkedOut = false;
            try
            {
                checkedOut = obj.StartRequireCheckedOut();

                if (checkedOut)
                {
                    foreach (var p in modified)
                        obj.SetProperty(p);

                    foreach (var p in deleted)
                        if (p != null)
                            obj.RemoveProperty(p.PropertyDef);
                }

                obj.SaveProperties();

                if (rule.UpdateMetadataInFiles)
                    obj.Vault.ObjectFileOperations.UpdateMetadataInFile(obj.ObjVer, -1, false);

                if (currUser > 0)
                    obj.TrySetModifiedBy(currUser);

                obj.EndRequireCheckedOut(checkedOut);
                Serilog.Log.Verbose("Updated properties on {Obj}.", obj.UniqueObjectID());
            }
            catch (Exception e)
            {
                if (checkedOut)
                {
                    try
                    {
                        obj.ForceUndoCheckout();
                    }
                    catch (Exception ec)
                    {
                        Serilog.Log.Warning(ec, "Error undoing checkout of object {Obj}.", obj.UniqueObjectID());
                    }
                }

                throw new Exception($"Error updating properties on object {obj.UniqueObjectID()}.", e);
            }
        }

        /// <summary>
        /// Builds the dashboard command that starts RunOnce rules. The confirmation lists the
        /// enabled RunOnce rules of the given config, and the module key in the ID keeps modules
        /// with different keys from sharing a command. Execute calls the ExecuteRunOnceCommand
        /// vault extension method with the module name, then refreshes the dashboard.
        /// </summary>
        private CustomDomainCommand ExecuteRunOnceCommand(C config)
        {
            var rules = config is { Rules: not null } ? config.Rules.Where(r => r is { Enabled: true, Trigger: Trigger.RunOnce }).ToList() : [];

            var confirmMsg = rules.Any() ? ("Are you sure? \nThe following rules will be executed: \n" + string.Join("\n", rules.Where(r => r != null).Select(r => r.Name))) : "No rules with RunOnce trigger configured.";

            return new CustomDomainCommand()
            {
                ID = $"RunOnce{Key}Cmd",
                DisplayName = "Execute RunOnce rules",
                Blocking = false,
                ConfirmMessage = confirmMsg,
                Execute = (c, o) =>
                {
                    c?.Vault?.ExtensionMethodOperations?.ExecuteVaultExtensionMethod("ExecuteRunOnceCommand", Name);
                    o?.RefreshDashboard(null);
                }
            };
        }

        /// <summary>
        /// Same shape as ExecuteRunOnceCommand, but it calls the StopRunOnceCommand vault extension
        /// method and lists the same enabled RunOnce rules in its confirmation.
        /// </summary>
        private CustomDomainCommand StopRunOnceCommand(C config)
        {
            var rules = config is { Rules: not null } ? config.Rules.Where(r => r is { Enabled: true, Trigger: Trigger.RunOnce }).ToList() : [];

            var confirmMsg = rules.Any() ? ("Are you sure? \nThe following rules will be stopped, if executing: \n" + string.Join("\n", rules.Where(r => r != null).Select(r => r.Name))) : "No rules with RunOnce trigger configured.";

            return new CustomDomainCommand()
            {
                ID = $"StopRunOnce{Key}Cmd",
                DisplayName = "Stop RunOnce rules",
                Blocking = false,
                ConfirmMessage = confirmMsg,
                Execute = (c, o) =>
                {
                    c?.Vault?.ExtensionMethodOperations?.ExecuteVaultExtensionMethod("StopRunOnceCommand", Name);
                    o?.RefreshDashboard(null);
                }
            };
        }

        /// <summary>
        /// Returns the callback's verdict for the rule and logs when it is true; with no rule or no
        /// callback it never cancels.
        /// </summary>
        protected bool IsCanceled(R rule, Func<R, bool> cancelFunction = null)
        {
            using var lc = Serilog.Context.LogContext.PushProperty("Rule", rule?.Name);
            using var ote = Serilog.Context.LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            if (rule == null || cancelFunction == null)
                return false;

            var isCanceled = cancelFunction(rule);

            if (isCanceled)
                Serilog.Log.Information("Rule canceled by user.", rule.Name);

            return isCanceled;
        }
    }
}
