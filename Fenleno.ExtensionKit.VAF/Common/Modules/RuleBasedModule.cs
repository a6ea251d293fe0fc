/*
 * Gives modules a base for running configured trigger-based rules against vault objects. Rules
 * come from the module configuration and are filtered by trigger type. They are matched against
 * objects found by each rule's trigger-object search, while subclasses supply the actual execution
 * for event handlers, background work and on-demand runs. Property changes are compared with
 * current values before any write and saved under a check-out that is undone on failure. State or
 * workflow changes that may not be written directly go to background vault extension methods. Two
 * dashboard commands, rebuilt on each configuration update, start and stop RunOnce rules by
 * passing the module name to vault extension methods.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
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
using Fenleno.ExtensionKit.VAF.Logging;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Rule = Fenleno.ExtensionKit.Common.Config.Common.Rules.Rule;

namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
    public abstract class RuleBasedModule<C, R, A> : BaseModule<C, A>, ITriggerBasedRuleModule
        where C : RuleBasedModuleConfig<R, A>
        where R : TriggerBasedRule
        where A : AdvancedModuleSettings, new()
    {
        #region Constructors

        protected RuleBasedModule(IApplicationLicense license, VAF.Config.Configuration config) : base(license, config)
        {
            // The command list is filled from the configuration passed in here; the
            // null-conditional calls mean nothing is added when the base class leaves Commands
            // null.
            Commands?.Add(ExecuteRunOnceCommand(GetConfigFromAppConfig(config)));
            Commands?.Add(StopRunOnceCommand(GetConfigFromAppConfig(config)));
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns null, not an empty sequence, when there is no configuration or rule list, so
        /// callers must check for null. The filter is deferred and ignores the Enabled flag; null
        /// rules drop out because a null trigger never equals RunOnce.
        /// </summary>
        public IEnumerable<Rule> GetRunOnceRules()
        {
            if (Config is null || Config.Rules is null)
                return null;

            return Config.Rules.Where(r => r?.Trigger == Trigger.RunOnce);
        }

        public IEnumerable<TriggerBasedRule> GetScheduledRules()
        {
            if (Config is null || Config.Rules is null)
                return null;

            return Config.Rules.Where(r => r?.Trigger == Trigger.Scheduled);
        }

        public abstract void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<R> rules, int currentUserID);

        public abstract void ExecuteInBackground(ObjID objID, Vault vault, IEnumerable<R> rules);

        public abstract void ExecuteRuleOnDemand(R rule, Vault vault, Func<R, bool> cancelFunction = null);

        /// <summary>
        /// Bridges the non-generic interface to the typed overload. A rule that is not of type R
        /// arrives there as null because of the 'as' cast. The delegate cast succeeds because Func
        /// is contravariant in its argument and R derives from Rule. The closing log line is
        /// reached only if the typed call does not throw.
        /// </summary>
        public void ExecuteRuleOnDemand(Rule rule, Vault vault, Func<Rule, bool> cancelFunction = null)
        {
            Log?.Information("Executing rule {Rule}.", rule?.Name);
            ExecuteRuleOnDemand(rule as R, vault, cancelFunction:(Func<R, bool>)cancelFunction);
            Log?.Information("Executed rule {Rule}.", rule?.Name);
        }

        public abstract void ExecuteRule(ObjVerEx triggerObj, R rule, ExecutionContext executionContext, int currentUserID = -1);

        /// <summary>
        /// Rebuilding after the base update means the confirmation texts list the rules of the new
        /// configuration. Clearing first drops every command added earlier, so only these three
        /// remain.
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
        /// Returns true only for an enabled, non-null rule whose trigger matches the source. A new
        /// trigger is built from the rule on every call. Any exception is logged at verbose level
        /// and counts as no match, so a broken trigger silently excludes objects rather than
        /// stopping the caller.
        /// </summary>
        protected virtual bool ObjectMatchesRule(TriggerBasedRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult)
        {
            vaultSearchResult = null;

            if (rule == null)
                return false;

            if (rule.Enabled == false)
                return false;

            if (source == null)
                return false;

            try
            {
                var trigger = TriggersFactory.CreateTrigger(rule);

                return (trigger != null) && trigger.IsMatch(rule, source, out vaultSearchResult);
            }
            catch (Exception ex)
            {
                Log?.Verbose(ex, "Error checking trigger for rule {Rule}.", rule.Name);
            }
            return false;
        }

        /// <summary>
        /// Null means the search could not run or failed; an empty list means it ran and found
        /// nothing, so callers can tell the two apart.
        /// </summary>
        protected IEnumerable<(ObjVerEx, ObjVerEx)> TryGetMatchingObjects<T>

            (T rule, Vault vault, bool retry)

            where T : TriggerBasedRule
        {
            if (rule == null)
                return null;

            if (vault == null)
                return null;

            try
            {
                List<(ObjVerEx, ObjVerEx)> triggerObjsAndMatchingObjs = null;

                // GetMatchingObjects is an iterator, so its body, including the vault search, runs
                // only when ToList enumerates it. That keeps its exceptions inside this try block
                // and inside Retry when retry is requested.
                if (retry)
                    Retry(() => triggerObjsAndMatchingObjs = GetMatchingObjects(rule, vault)?.ToList());
                else
                    triggerObjsAndMatchingObjs = GetMatchingObjects(rule, vault)?.ToList();

                if (triggerObjsAndMatchingObjs == null)
                    triggerObjsAndMatchingObjs = new List<(ObjVerEx, ObjVerEx)>();

                Log?.Verbose("Got {Cnt} matching objects.", triggerObjsAndMatchingObjs?.Count ?? 0);

                return triggerObjsAndMatchingObjs;
            }
            catch (Exception ex)
            {
                Log?.Verbose(ex, "Error getting all objects matching trigger object conditions for rule {Rule}.", rule.Name);
            }

            return null;
        }

        /// <summary>
        /// Yields (trigger object, search result) pairs. Because this is an iterator, the module's
        /// Enabled flag is checked when enumeration starts, not when the method is called.
        /// </summary>
        private IEnumerable<(ObjVerEx, ObjVerEx)> GetMatchingObjects(TriggerBasedRule rule, Vault vault)
        {
            if (!Enabled)
                yield break;
            if (rule == null)
                yield break;
            if (vault == null)
                yield break;

            // A missing trigger-object definition or a null search result becomes an empty set, so
            // the loop simply yields nothing.
            var sourceObjects = rule.TriggerObj?.Find(vault, rule.ObjectsRetrievalTimeout);

            if (sourceObjects == null)
                sourceObjects = new HashSet<ObjVerEx>();

            foreach (var source in sourceObjects)
            {
                if (!ObjectMatchesRule(rule, source, out var vaultSearchResult))
                    continue;
                yield return (source, vaultSearchResult);                
            }
        }


        /// <summary>
        /// Decides whether a write is needed by comparing typed values. Both null means unchanged;
        /// exactly one null means changed; otherwise CompareTo of zero means unchanged. Example:
        /// old value empty and new value "Approved" leads to an update and returns true. Errors
        /// from the write are not caught here.
        /// </summary>
        protected bool UpdatePropertyOnObjectIfChanged(Rule rule, ObjVerEx obj, PropertyValue newPropVal, int currUser, bool workflowChangesAllowed = true)
        {
            if (rule == null)
                return false;
            if (obj == null)
                return false;
            if (newPropVal == null)
                return false;

            var oldPropVal = obj.GetProperty(newPropVal.PropertyDef);
            var oldPropTypedVal = oldPropVal?.Value;
            var newPropTypedVal = newPropVal.Value;

            if (oldPropTypedVal == null && newPropTypedVal == null)
            {
                Log?.Verbose("Rule {Rule} hasn't changed object {Obj}. Property value hasn't changed.", rule.Name, obj.UniqueObjectID());
                return false;
            }

            if (oldPropTypedVal != null && newPropTypedVal != null && newPropTypedVal.CompareTo(oldPropTypedVal) == 0)
            {
                Log?.Verbose("Rule {Rule} hasn't changed object {Obj}. Property value hasn't changed.", rule.Name, obj.UniqueObjectID());
                return false;
            }

            UpdatePropertyOnObject(obj, newPropVal, currUser, workflowChangesAllowed);
            Log?.Information("Rule {Rule} updated property {Prop} on object {Obj}.", rule.Name, newPropVal.PropertyDef, obj.UniqueObjectID());

            return true;
        }

        /// <summary>
        /// currUser is used only on the direct path. When the workflow-based property may not be
        /// written here, a background "ChangeState" call gets the object, value and vault instead,
        /// and the method returns before that call has run.
        /// </summary>
        private void UpdatePropertyOnObject(ObjVerEx obj, PropertyValue propVal, int currUser, bool workflowChangesAllowed = true)
        {
            if (obj == null)
                return;
            if (propVal == null)
                return;

            if (workflowChangesAllowed || MFilesHelpers.IsWorkflowBasedProperty(propVal) == false)
                UpdatePropertyOnObjectDirectly(obj, propVal, currUser);
            else
            {
                var input = new ChangeStateExtMethodInput(obj, propVal, obj.Vault);
                ExecuteExtMethodInBackground("ChangeState", input, obj.ObjID, obj.Vault);
            }
        }

        private void UpdatePropertyOnObjectDirectly(ObjVerEx obj, PropertyValue propVal, int currUser)
        {
            if (obj == null)
                return;
            if (propVal == null)
                return;

            bool wasCheckedOut = false;
            try
            {
                // The returned flag records whether this call did the check-out, so
                // EndRequireCheckedOut checks in only what it checked out, and the catch undoes
                // only that check-out.
                wasCheckedOut = obj.StartRequireCheckedOut();
                    obj.SaveProperty(propVal);
                // A non-positive user, such as the -1 default used elsewhere, leaves the
                // modified-by value as it is.
                if (currUser > 0)
                    obj.TrySetModifiedBy(currUser);
                obj.EndRequireCheckedOut(wasCheckedOut);
                
                Log?.Verbose("Updated property {Prop} on {Obj}.", propVal.PropertyDef, obj.UniqueObjectID());
            }
            catch (Exception ex)
            {
                if (wasCheckedOut)
                    try { obj.ForceUndoCheckout(); } catch (Exception exc2) { Log?.Warning(exc2, "Error undoing checkout of object {Obj}.", obj.UniqueObjectID()); }

                // The original error is kept as the inner exception; callers see a single wrapped
                // exception naming the property and object.
                throw new Exception($"Error updating property {propVal.PropertyDef} on object {obj.UniqueObjectID()}.", ex);
            }
        }

        /// <summary>
        /// Applies removals first and then value changes to the in-memory object, then saves once
        /// if anything differs. A removal counts only when the object actually has the property,
        /// and an unchanged value is skipped. Example: deleting a property the object lacks and
        /// setting a property to its current value returns false with no save.
        /// </summary>
        protected bool UpdatePropertiesOnObjectIfChanged(string ruleName, ObjVerEx obj, IEnumerable<PropertyValue> newProps, IEnumerable<PropertyValue> deletedProps, int currUser = -1, bool workflowChangesAllowed = true)
        {
            if (obj == null)
                return false;

            var workflowChanges = false;

            var deletedPropsList = deletedProps?.ToList() ?? new List<PropertyValue>();
            foreach (var prop in deletedPropsList)
            {
                if (prop == null)
                    continue;

                if (obj.HasProperty(prop.PropertyDef))
                {
                    // Despite its name, this flag means "something was removed or set". Any
                    // removal or changed value causes a save and makes the method return true.
                    // A state or workflow removal that is not allowed here is left on the object
                    // and goes to the background "RemoveState" call.
                    workflowChanges = true;
                    if (workflowChangesAllowed || MFilesHelpers.IsWorkflowBasedProperty(prop) == false)
                        obj.RemoveProperty(prop.PropertyDef);
                }
            }

            var nonLifecycleProps = (newProps?.ToList() ?? new List<PropertyValue>());
            foreach (var prop in nonLifecycleProps)
            {
                if (prop == null)
                    continue;

                var oldPropVal = obj.GetProperty(prop.PropertyDef);
                var oldPropTypedVal = oldPropVal?.Value;
                var newPropTypedVal = prop.Value;

                if (oldPropTypedVal == null && newPropTypedVal == null)
                {
                    Log?.Verbose("Property {Prop} value hasn't changed on object {Obj}.", prop.PropertyDef, ruleName, obj.UniqueObjectID());
                    continue;
                }

                if (oldPropTypedVal != null && newPropTypedVal != null && newPropTypedVal.CompareTo(oldPropTypedVal) == 0)
                {
                    Log?.Verbose("Property {Prop} value hasn't changed on object {Obj}.", prop.PropertyDef, ruleName, obj.UniqueObjectID());
                    continue;
                }

                // A changed state or workflow that is not allowed here still counts; it is not
                // set on the object but goes to the background "ChangeState" call.
                workflowChanges = true;
                if (workflowChangesAllowed || MFilesHelpers.IsWorkflowBasedProperty(prop) == false)
                    obj.SetProperty(prop);
            }

            if (workflowChanges)
            {
                // The full lists are passed on, including entries that turned out unchanged, and
                // not only the ones that differed.
                UpdatePropertiesOnObject(obj, nonLifecycleProps, deletedPropsList, currUser, workflowChangesAllowed);

                Log?.Information("Rule {Rule} updated object {Obj}.", ruleName, obj.UniqueObjectID());
            }

            return workflowChanges;
        }

        /// <summary>
        /// With workflow changes allowed, everything is saved directly. Otherwise ordinary
        /// properties are saved first, then background calls are queued for lifecycle properties.
        /// </summary>
        private void UpdatePropertiesOnObject(ObjVerEx obj, List<PropertyValue> modified, List<PropertyValue> deleted, int currUser, bool workflowChangesAllowed = true)
        {
            if (obj == null)
                return;

            modified = modified ?? new List<PropertyValue>();
            deleted = deleted ?? new List<PropertyValue>();

            if (workflowChangesAllowed)
            {
                UpdatePropertiesOnObjectDirectly(obj, currUser, modified, deleted);
                return;
            }

            var normalProps = modified.Where(p => !MFilesHelpers.IsWorkflowBasedProperty(p)).ToList();
            var deletedNormalProps = deleted.Where(p => !MFilesHelpers.IsWorkflowBasedProperty(p)).ToList();

            if (normalProps.Any() || deletedNormalProps.Any())
                UpdatePropertiesOnObjectDirectly(obj, currUser, normalProps, deletedNormalProps);

            // Only one lifecycle change is sent: the first state property if there is one, else
            // the first workflow property. Any other state or workflow values in the list are not
            // applied.
            var statePropVal = modified.FirstOrDefault(p => MFilesHelpers.IsStateProperty(p)) ?? modified.FirstOrDefault(p => MFilesHelpers.IsWorkflowProperty(p));
            if (statePropVal != null)
            {
                var input = new ChangeStateExtMethodInput(obj, statePropVal, obj.Vault);
                ExecuteExtMethodInBackground("ChangeState", input, obj.ObjID, obj.Vault);
            }

            var deletedLifecycleProp = deleted.FirstOrDefault(p => MFilesHelpers.IsStateProperty(p));
            // A removed state or workflow property triggers a single "RemoveState" call for the
            // current object version, however many such properties were listed.
            if (deletedLifecycleProp != null || deleted.FirstOrDefault(p => MFilesHelpers.IsWorkflowProperty(p)) != null)
            {
                var input = new ObjectVersion(obj);
                ExecuteExtMethodInBackground("RemoveState", input, obj.ObjID, obj.Vault);
            }
        }

        private void UpdatePropertiesOnObjectDirectly(ObjVerEx obj, int currUser, List<PropertyValue> modified, List<PropertyValue> deleted)
        {
            if (obj == null)
                return;

            modified = modified ?? new List<PropertyValue>();
            deleted = deleted ?? new List<PropertyValue>();

            // With nothing to add or remove, the method returns before any check-out, so no empty
            // version is created.
            if (!modified.Any() && !deleted.Any())
                return;

            bool wasCheckedOut = false;
            try
            {
                wasCheckedOut = obj.StartRequireCheckedOut();

                // The lists are applied only when this call did the check-out. If the object was
                // already checked out, SaveProperties writes whatever the object holds in memory.
                // From UpdatePropertiesOnObjectIfChanged, that already includes the changes set
                // there.
                if (wasCheckedOut)
                {
                    foreach (var modProp in modified)
                        obj.SetProperty(modProp);

                    foreach (var delProp in deleted)
                    {
                        if (delProp == null)
                            continue;

                        obj.RemoveProperty(delProp.PropertyDef);
                    }
                }

                obj.SaveProperties();

                if (currUser > 0)
                    obj.TrySetModifiedBy(currUser);

                obj.EndRequireCheckedOut(wasCheckedOut);
                Log?.Verbose("Updated properties on {Obj}.", obj.UniqueObjectID());
            }
            catch (Exception ex)
            {
                if (wasCheckedOut)
                    try { obj.ForceUndoCheckout(); } catch (Exception exc2) { Log?.Warning(exc2, "Error undoing checkout of object {Obj}.", obj.UniqueObjectID()); }

                throw new Exception($"Error updating properties on object {obj.UniqueObjectID()}.", ex);
            }
        }

        /// <summary>
        /// The confirmation text is fixed when the command is built. Example: an enabled RunOnce
        /// rule A, a disabled RunOnce rule B and a scheduled rule C produce a message listing only
        /// A. The command ID includes the module key so each module gets its own command.
        /// </summary>
        private CustomDomainCommand ExecuteRunOnceCommand(C config)

        {
            var runOnceRules = (config as RuleBasedModuleConfig<R, A>)?.Rules?.Where(r => r?.Trigger == Trigger.RunOnce && r.Enabled)?.ToList() ?? new List<R>();

            var confirmation = runOnceRules.Any() ? "Are you sure? \nThe following rules will be executed: \n" +
                    string.Join("\n", runOnceRules.Where(r => r != null).Select(r => r.Name)) : "No rules with RunOnce trigger configured.";

            return new CustomDomainCommand()
            {
                ID = $"RunOnce{Key}Cmd",
                DisplayName = "Execute RunOnce rules",
                Blocking = false,
                ConfirmMessage = confirmation,
                Execute = (c, o) =>
                {
                    // The module name is passed as the argument, so the vault extension method can
                    // tell which module's RunOnce rules to start.
                    c?.Vault?.ExtensionMethodOperations?.ExecuteVaultExtensionMethod("ExecuteRunOnceCommand", Name);
             
                    o?.RefreshDashboard();
                }
            };
        }

        /// <summary>
        /// Mirrors ExecuteRunOnceCommand with its own ID and extension method, listing the same
        /// enabled RunOnce rules in its confirmation text.
        /// </summary>
        private CustomDomainCommand StopRunOnceCommand(C config)

        {
            var runOnceRules = (config as RuleBasedModuleConfig<R, A>)?.Rules?.Where(r => r?.Trigger == Trigger.RunOnce && r.Enabled)?.ToList() ?? new List<R>();

            var confirmation = runOnceRules.Any() ?
                "Are you sure? \nThe following rules will be stopped, if executing: \n" +
                    string.Join("\n", runOnceRules.Where(r => r != null).Select(r => r.Name)) :
                "No rules with RunOnce trigger configured.";

            return new CustomDomainCommand()
            {
                ID = $"StopRunOnce{Key}Cmd",
                DisplayName = "Stop RunOnce rules",
                Blocking = false,
                ConfirmMessage = confirmation,
                Execute = (c, o) =>
                {
                    c?.Vault?.ExtensionMethodOperations?.ExecuteVaultExtensionMethod("StopRunOnceCommand", Name);
                    o?.RefreshDashboard();
                }
            };
        }


        /// <summary>
        /// Returns false when there is no rule or no cancel function, so passing no function means
        /// a run is never canceled. A true result is logged as a user cancellation before it is
        /// returned.
        /// </summary>
        protected bool IsCanceled(R rule, Func<R, bool> cancelFunction = null)
        {
            if (rule == null)
                return false;
            if (cancelFunction == null)
                return false;

            var canceled = cancelFunction(rule);

            if (canceled)
                Log?.Information("Rule {Rule} canceled by user.", rule.Name);

            return canceled;
        }
        #endregion Methods
    }
}
