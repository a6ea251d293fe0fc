/*
 * Provides a generic base for modules that act on lists of object rules. Derived classes supply
 * the entry points for event handlers, background jobs and on-demand runs, while this base holds
 * shared matching and property-update helpers. Matching builds a trigger for each rule.
 * TryGetMatchingObjects runs the rule's trigger-object search, filters each found object through
 * ObjectMatchesRule, and returns null rather than throwing. The update helpers compare old and new
 * typed values and check out and save only when something differs. An admin command for RunOnce
 * rules is built at construction and rebuilt on every configuration update.
 */
using Dapper;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Common.Config;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
    /// <summary>
    /// C is the module configuration, which carries a list of rules of type R; helpers below accept
    /// any ObjectRule.
    /// </summary>
    public abstract class RuleBasedModule<C,R> : BaseModule<C> where C: RuleBasedModuleConfig<R> where R: ObjectRule 
    {
        protected RuleBasedModule(ushort eventId, string name, string prettyName, string description, MFiles.VAF.IApplicationLicense license, C config) 
            : base(eventId, name, prettyName, description, license, config)
        {
            // The command's confirmation text is computed from this config, so it goes stale
            // unless OnConfigUpdate rebuilds it.
            Commands.Add(CreateRunOnceRuleCommand(config));
        }

        public abstract void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<R> rules, int currentUserID);

        public abstract void ExecuteInBackground(ObjID objID, Vault vault, IEnumerable<R> rules);

        public abstract void ExecuteRuleOnDemand(R rule, Vault vault);

        /// <summary>
        /// A currentUserID of -1 means no user is known; the update helpers set the modified-by
        /// user only for values above zero.
        /// </summary>
        public abstract void ExecuteRule(ObjVerEx triggerObj, R rule, ExecutionContext executionContext, int currentUserID = -1);

        public override void OnConfigUpdate(Vault vault, C oldConfig, C newConfig)
        {
            base.OnConfigUpdate(vault, oldConfig, newConfig);
            // Clear drops every command in the collection, so afterwards it holds only the rebuilt
            // RunOnce command.
            Commands.Clear();
            Commands.Add(CreateRunOnceRuleCommand(newConfig));
        }

        #region helper methods
        /// <summary>
        /// Returns false if unable to check if object meets trigger conditions.
        /// </summary>
        protected virtual bool ObjectMatchesRule(ObjectRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult)
        {
            vaultSearchResult = null;
            // A null or disabled rule, or a null source, returns false exactly like an error, so
            // callers cannot tell the cases apart.
            if (rule == null || !rule.Enabled || source == null) return false;
            try
            {
                // The factory picks the trigger for the rule; any exception from creating or
                // evaluating it is logged and treated as no match.
                var trigger = TriggersFactory.CreateTrigger(rule);
                return trigger.IsMatch(rule, source, out vaultSearchResult);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error checking trigger for rule {Rule}.", rule.Name);
            }

            return false;
        }

        protected IEnumerable<(ObjVerEx obj, ObjVerEx trigger)> TryGetMatchingObjects<T>(T rule, Vault vault)
            where T: ObjectRule
        {
            IEnumerable <(ObjVerEx obj, ObjVerEx trigger)>  matchingObjects = null;
            try
            {
                // GetMatchingObjects is a lazy iterator, so ToList forces the vault search and
                // matching inside this try block; otherwise their exceptions would surface later
                // in the caller's loop.
                var matchingList = GetMatchingObjects(vault, rule)?.ToList();
                matchingObjects = matchingList;
                Log.Verbose("Got {Cnt} matching objects.", matchingList.Count);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error getting all objects matching trigger object condtions for rule {Rule}.",
                    (rule as Rule)?.Name);
                // Failure yields null rather than an empty sequence, so callers must check for
                // null.
                matchingObjects = null;
            }

            return matchingObjects;
        }

        private IEnumerable<(ObjVerEx obj, ObjVerEx trigger)> GetMatchingObjects(Vault vault, ObjectRule rule)
        {
            // A disabled module yields an empty sequence.
            if (!Enabled) yield break;

            var r = rule;
            // A rule without a trigger-object search yields nothing.
            HashSet<ObjVerEx> cachedObj = r.TriggerObj?.Find(vault) ?? new HashSet<ObjVerEx>();

            foreach (var obj in cachedObj)
            {
                if (ObjectMatchesRule(r, obj, out var vaultSearchResult))
                {
                    // The second item is whatever the trigger's IsMatch produced for this object.
                    yield return (obj, vaultSearchResult);
                }
            }
        }

        /// <summary>
        /// Updates property on object only if its value has changed.
        /// </summary>
        /// <param name="currUser">Current user, only to be used when in the event handler. -1 if not specified.</param>
        /// <returns>True if updated. False if not. </returns>
        protected bool UpdatePropertyOnObjectIfChanged(Rule rule, ObjVerEx obj, PropertyValue newPropVal, int currUser)
        {
            // newPropVal must not be null, because its PropertyDef is read before the null checks
            // below.
            var oldPropVal = obj.GetProperty(newPropVal.PropertyDef);

            var oldPropTypedVal = oldPropVal?.Value;
            var newPropTypedVal = newPropVal?.Value;
            // Both values null counts as unchanged. If only one is null, for example clearing a
            // set value, it counts as a change and is saved.
            if (oldPropTypedVal == null && newPropTypedVal == null)
            {
                Log.Verbose("Rule {Rule} hasn't changed object {Obj}. Property value hasn't changed.", rule?.Name, obj?.UniqueObjectID());
                return false;
            }
            // Two non-null values that CompareTo reports as equal (0) skip the write entirely.
            if (oldPropTypedVal != null && newPropTypedVal != null && newPropTypedVal.CompareTo(oldPropTypedVal) == 0)
            {
                Log.Verbose("Rule {Rule} hasn't changed object {Obj}. Property value hasn't changed.", rule?.Name, obj?.UniqueObjectID());
                return false;
            }

            // Errors from the save come out as a wrapped exception; this method does not catch
            // them.
            UpdatePropertyOnObject(obj, newPropVal, currUser);
            Log.Information("Rule {Rule} updated object {Obj}.", rule?.Name, obj?.UniqueObjectID());
            return true;
        }

        /// <summary>
        /// Updates properties on object only if at least one value has changed.
        /// </summary>
        /// <returns>True if updated. False if not. </returns>
        protected bool UpdatePropertiesOnObjectIfChanged(Rule rule, ObjVerEx obj, IEnumerable<PropertyValue> newPropVals, int currUser)
        {
            // A null list becomes empty, so nothing changes and the method returns false.
            if (newPropVals == null) newPropVals = new PropertyValue[0];

            bool atLeastOneChanged = false;
            foreach (var newVal in newPropVals)
            {
                var oldPropVal = obj.GetProperty(newVal.PropertyDef);

                var oldPropTypedVal = oldPropVal?.Value;
                var newPropTypedVal = newVal?.Value;
                if (oldPropTypedVal == null && newPropTypedVal == null)
                {
                    Log.Verbose("Property {Prop} value hasn't changed on object {Obj}.", newVal?.PropertyDef, rule?.Name, obj?.UniqueObjectID());
                    continue;
                }

                if (oldPropTypedVal != null && newPropTypedVal != null && newPropTypedVal.CompareTo(oldPropTypedVal) == 0)
                {
                    Log.Verbose("Property {Prop} value hasn't changed on object {Obj}.", newVal?.PropertyDef, rule?.Name, obj?.UniqueObjectID());
                    continue;
                }
                atLeastOneChanged = true;
                // Changed values are set on the in-memory object as they are found; the save below
                // receives the whole list, unchanged values included.
                obj.SetProperty(newVal);
            }

            if (!atLeastOneChanged) return false;

            UpdatePropertiesOnObject(obj, newPropVals, currUser);
            Log.Information("Rule {Rule} updated object {Obj}.", rule?.Name, obj?.UniqueObjectID());
            return true;

        }

        /// <summary>
        /// Updates property on object.
        /// </summary>
        private void UpdatePropertyOnObject(ObjVerEx obj, PropertyValue propVal, int currUser)
        {
            var checkoutDone = false;
            try
            {
                // The flag records whether this call did the checkout; it tells
                // EndRequireCheckedOut what to end and tells the catch block whether to undo.
                checkoutDone = obj.StartRequireCheckedOut();

                obj.SaveProperty(propVal);

                // Only positive user IDs are applied, so the default of -1 leaves the modified-by
                // value as the save set it.
                if (currUser > 0)
                {
                    obj.TrySetModifiedBy(currUser);
                }

                obj.EndRequireCheckedOut(checkoutDone);

                Log.Verbose("Updated property {Prop} on {Obj}.", propVal?.PropertyDef, obj?.UniqueObjectID());

            }
            catch (Exception ex)
            {
                // A checkout is undone only if this method started it. A failed undo is logged,
                // and the original error is still rethrown, wrapped with the property and object
                // ID.
                if (checkoutDone)
                {
                    try
                    {
                        obj.ForceUndoCheckout();
                    }
                    catch (Exception exc)
                    {
                        Log.Warning(exc, "Error undoing checkout of object {Obj}.", obj?.UniqueObjectID());
                    }
                }

                throw new Exception($"Error updating property {propVal?.PropertyDef} on object {obj?.UniqueObjectID()}.", ex);

            }
        }

        /// <summary>
        /// Updates properties on object.
        /// </summary>
        private void UpdatePropertiesOnObject(ObjVerEx obj, IEnumerable<PropertyValue> newPropVals, int currUser)
        {
            var checkoutDone = false;
            try
            {
                checkoutDone = obj.StartRequireCheckedOut();

                // Values are set again only when this call did the checkout; otherwise
                // SaveProperties relies on properties already set on the object, as
                // UpdatePropertiesOnObjectIfChanged does.
                if (checkoutDone)
                {
                    foreach (var newVal in newPropVals)
                    {
                        obj.SetProperty(newVal);
                    }
                }
                obj.SaveProperties();

                if (currUser > 0)
                {
                    obj.TrySetModifiedBy(currUser);
                }

                obj.EndRequireCheckedOut(checkoutDone);

                Log.Verbose("Updated properties on {Obj}.", obj?.UniqueObjectID());

            }
            catch (Exception ex)
            {
                if (checkoutDone)
                {
                    try
                    {
                        obj.ForceUndoCheckout();
                    }
                    catch (Exception exc)
                    {
                        Log.Warning(exc, "Error undoing checkout of object {Obj}.", obj?.UniqueObjectID());
                    }
                }

                throw new Exception($"Error updating properties on object {obj?.UniqueObjectID()}.", ex);

            }
        }

        #endregion


        #region custom admin commands
        private CustomDomainCommand CreateRunOnceRuleCommand(C config)
        {
            // Only enabled rules with the RunOnce trigger are listed; a null config or rule list
            // gives an empty list.
            var runOnceRules = config?.Rules?.Where(r => r.Trigger == Trigger.RunOnce && r.Enabled)?.ToList() ?? new List<R>();

            return new CustomDomainCommand
            {
                ID = "runOnce" + Key + "Cmd",
                DisplayName = "Execute RunOnce rules",
                Blocking = false,
                ConfirmMessage = ConfrmMessage(runOnceRules),
                Execute = (IConfigurationRequestContext c, ClientOperations o) =>
                {
                    // The command does not run the rules itself. It calls the vault extension
                    // method RunOnceCommandInBackground with this module's Name, and because
                    // Blocking is false the admin is not held waiting.
                    c.Vault.ExtensionMethodOperations.ExecuteVaultExtensionMethod("RunOnceCommandInBackground", Name);
                }
            };
        }

        private string ConfrmMessage(IEnumerable<R> rules)
        {
            // With no RunOnce rules, the confirmation text says so, but the command remains
            // available.
            if (!rules.Any())
            {
                return "No rules with RunOnce trigger configured.";
            }

            // Rule names appear one per line beneath the prompt.
            return "Are you sure?\nThe following rules will be executed:\n" + string.Join("\n", rules?.Select(r => r.Name));
        }
        #endregion


    }
}
