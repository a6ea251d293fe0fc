/*
 * Decides whether a trigger-based rule applies to an object, finds the objects a rule should act
 * on, and applies the rule's property changes to an object. For most event types, the matching
 * methods build a trigger from the rule through TriggersFactory and let it test the source object
 * or run the rule's vault search. For the after-check-in-changes-finalize event they do not
 * evaluate the trigger again. Instead they read a JSON record from named value storage keyed by
 * the transaction ID and compare its RuleName with the rule's name. Errors in the matching methods
 * are logged at trace level and become "no match" or null.
 */
using MFiles.VAF.Configuration;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using System.Linq.Expressions;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.VAF.Helpers.Extensions;
using Newtonsoft.Json;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Triggers;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Common.Config.Common;
using NLog.Config;
using MFExtensions = MFilesAPI.Extensions;


namespace Fenleno.ExtensionKit.Module.Modules.TriggerBased
{
    public abstract partial class TriggerBasedModule<C, G, R, A> : BaseModule<C, A>, ITriggerBasedModule
        where C : TriggerBasedModuleConfig<G, R, A>
        where G : RuleGroup<R>
        where R : TriggerBasedRule
        where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Returns None before any logging scope is opened when the rule is null or disabled, or
        /// when there is no source. Otherwise the three pushed scope properties tag every log entry
        /// in this call with the rule name, the business-critical flag and the module name, and
        /// they are removed when the method exits.
        /// </summary>
        protected virtual Common.Config.Common.TriggerMatchType SourceMatches(TriggerBasedRule rule, ObjVerEx source, string transactionID, MFEventHandlerType eventType)
        {
            if (rule == null || !rule.Enabled || source == null)
            {
                return Common.Config.Common.TriggerMatchType.None;
            }

            using var ruleScopeProperty = NLog.ScopeContext.PushProperty("Rules", new[] { rule?.Name });

            using var businessCriticalScope = NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
            using var moduleNameScope = NLog.ScopeContext.PushProperty("ModuleName", Name);

            Log.Trace("Checking if object {Obj}, version {ObjVer}, matches rule source conditions", source.TryGetObjIDString(), source.TryGetObjVerString());
            try
            {
                // In the finalize event the trigger conditions are not checked again. The outcome
                // depends only on the record already held in transaction storage.
                if (eventType == MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize)
                {
                    return GetTriggerMatchType(rule, source, transactionID);
                }
                else
                {
                    // A null trigger, for example when the factory has no trigger for this rule,
                    // counts as no match rather than an error.
                    var trigger = TriggersFactory.CreateTrigger(rule);
                    if (trigger != null && trigger.MatchesSource(rule, source))
                    {
                        return Common.Config.Common.TriggerMatchType.Source;
                    }
                    else
                    {
                        return Common.Config.Common.TriggerMatchType.None;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Trace(exc, "Error checking source for rule.");
                return Common.Config.Common.TriggerMatchType.None;
            }

        }
        /// <summary>
        /// Reads the transaction-scoped value for transactionID under the
        /// event-handler-transactions namespace. A missing value gives None. Otherwise the value
        /// must deserialize to a flat string dictionary, and only its RuleName decides the result:
        /// a stored {"RuleName":"A"} gives Source for rule "A" and None for rule "B". Malformed
        /// JSON, or the literal "null" (a null dictionary), throws and is caught, giving None.
        /// </summary>
        private static Common.Config.Common.TriggerMatchType GetTriggerMatchType(TriggerBasedRule rule, ObjVerEx source, string transactionID)
        {
            try
            {
                var matchInfo = NamedValueStorageOperations.GetValueFromNVS(source.Vault, transactionID, "Fenleno.ExtensionKit.VAF.VaultApplication.EventHandlerTransactions", MFNamedValueType.MFTransactionScopeValue);
                if (matchInfo == null)
                {
                    Log.Trace("Object {Obj}, version {ObjVer} does not match rule source conditions", source.TryGetObjIDString(), source.TryGetObjVerString());
                    return Common.Config.Common.TriggerMatchType.None;
                }
                else
                {
                    var matchInfoDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(matchInfo);
                    matchInfoDict.TryGetValue("RuleName", out var ruleName);
                    matchInfoDict.TryGetValue("MatchType", out var matchType);
                    Log.Trace("Object {Obj}, version {ObjVer} matches rule source conditions", source.TryGetObjIDString(), source.TryGetObjVerString());
                    return ruleName == rule.Name ? Common.Config.Common.TriggerMatchType.Source : Common.Config.Common.TriggerMatchType.None;
                }
            }
            catch (Exception exc)
            {
                Log.Trace(exc, "Error checking source for rule.");
                return Common.Config.Common.TriggerMatchType.None;
            }

        }
        /// <summary>
        /// The out value is set to null before any check, so a caller always receives a defined
        /// value. The result is false when the rule is null or disabled, the source is null, the
        /// factory returns no trigger, or the trigger throws.
        /// </summary>
        protected virtual bool VaultSearchMatches(TriggerBasedRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult)
        {
            using var ruleScopeProperty = NLog.ScopeContext.PushProperty("Rules", new[] { rule?.Name });

            using var businessCriticalScope = NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
            using var moduleNameScope = NLog.ScopeContext.PushProperty("ModuleName", Name);

            Log.Trace("Checking rule vault search conditions are matched for object {Obj}, version {ObjVer}", source.TryGetObjIDString(), source.TryGetObjVerString());
            vaultSearchResult = null;
            bool result = false;
            if (rule != null && rule.Enabled && source != null)
            {
                try
                {
                    var trigger = TriggersFactory.CreateTrigger(rule);
                    result = trigger == null ? false : trigger.MatchesVaultSearch(rule, source, out vaultSearchResult);
                }
                catch (Exception exc)
                {
                    Log.Trace(exc, "Error checking vault search for rule.");
                }
            }
            // The doubled braces in these interpolated strings produce the literal placeholders
            // {Obj} and {ObjVer}. NLog then fills them from the two arguments as structured
            // properties.
            Log.Trace(result ? $"Rule vault search conditions are matched for object {{Obj}}, version {{ObjVer}}" : $"Rule vault search conditions are not matched for object {{Obj}}, version {{ObjVer}}", source.TryGetObjIDString(), source.TryGetObjVerString());
            return result;
        }

        /// <summary>
        /// Returns null, not an empty sequence, for a null rule or vault and on any error. ToList
        /// matters here because GetMatchingObjects is an iterator. Without ToList, its body and any
        /// exception it throws would run later, at the caller's enumeration and outside this try
        /// block.
        /// </summary>
        protected IEnumerable<(ObjVerEx SourceObject, ObjVerEx VaultSearchResult)> TryGetMatchingObjects<T>(T rule, Vault vault, string transactionID, MFEventHandlerType eventType) where T : TriggerBasedRule
        {
            using var ruleScopeProperty = NLog.ScopeContext.PushProperty("Rules", new[] { rule?.Name });

            using var businessCriticalScope = NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            if (rule == null || vault == null)
            {
                return null;
            }
            try
            {
                var objs = GetMatchingObjects(rule, vault, transactionID, eventType)?.ToList();
                // A null result is logged as a count of 0.
                Log.Trace("Got {Cnt} matching objects.", objs != null ? objs.Count : 0);
                return objs;
            }
            catch (Exception exc)
            {
                Log.Trace(exc, "Error getting all objects matching trigger object conditions for rule.");
                return null;
            }
        }
        /// <summary>
        /// This is an iterator, so nothing runs until it is enumerated. On the finalize path it
        /// yields exactly one tuple. That tuple is the stored object with its search result, the
        /// stored object with null, or (null, null) when there is no storage, the rule name
        /// differs, or there is no trigger. Callers therefore have to handle null tuple members.
        /// </summary>
        IEnumerable<(ObjVerEx SourceObject, ObjVerEx VaultSearchResult)> GetMatchingObjects(TriggerBasedRule rule, Vault vault, string transactionID, MFEventHandlerType eventType)
        {
            if (eventType == MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize)
            {
                var transactionStorage = NamedValueStorageOperations.GetValueFromNVS(vault, transactionID, "Fenleno.ExtensionKit.VAF.VaultApplication.EventHandlerTransactions");
                if (transactionStorage != null)
                {
                    var transactionStorageDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(transactionStorage);
                    transactionStorageDict.TryGetValue("RuleName", out var ruleName);
                    transactionStorageDict.TryGetValue("MatchType", out var matchType);
                    if (ruleName == rule.Name)
                    {
                        Log.Trace("Object ID {Id} has been set on the NVS from the SourceMatches step", transactionStorageDict["TriggerObjectID"]);
                        // TriggerObjectID is expected in the form "first:second". For "0:123",
                        // split[0] is "0" and 123 is parsed from split[1], and both go to
                        // GetObjVerFromIDOnVault. A missing key, a missing colon or a non-numeric
                        // second part throws. The exception reaches TryGetMatchingObjects, which
                        // returns null.
                        var split = transactionStorageDict["TriggerObjectID"].Split(':');

                        var trigger = TriggersFactory.CreateTrigger(rule);
                        if (trigger != null)
                        {
                            var obj = trigger.GetObjVerFromIDOnVault(rule, vault, split[0], Convert.ToInt32(split[1]));

                            // Unlike the non-finalize branch, a failed vault search here still
                            // yields the object, paired with a null search result.
                            if (trigger.MatchesVaultSearch(rule, obj.obj, out var vaultSearchResult))
                            {
                                yield return (obj.obj, vaultSearchResult);
                            }
                            else
                            {
                                yield return (obj.obj, null);
                            }
                        }
                        else
                        {
                            Log.Trace("Trigger was null");
                            yield return (null, null);
                        }
                    }
                    else
                    {
                        Log.Trace("RuleName did not match the NVS storage value");
                        yield return (null, null);
                    }
                }
                else
                {
                    Log.Trace("Transaction storage was null");
                    yield return (null, null);
                }
            }
            else
            {
                var trigger = TriggersFactory.CreateTrigger(rule);
                if (trigger != null)
                {
                    // The trigger supplies candidate source objects. Items whose obj is not an
                    // ObjVerEx (including null) are skipped, and each remaining one is checked
                    // again with MatchesVaultSearch. Only matches are yielded, so this branch can
                    // yield nothing at all.
                    foreach (var item in trigger.GetSourceObjectsMatchingVaultSearch(rule, vault))
                    {
                        if (item.obj is ObjVerEx ov)
                        {
                            if (trigger.MatchesVaultSearch(rule, item.obj, out var vaultSearchResult))
                            {
                                yield return (item.obj, vaultSearchResult);
                            }
                        }
                    }
                }
                else
                {
                    // A missing trigger yields a single (null, null) rather than an empty
                    // sequence.
                    yield return (null, null);
                }
            }
        }
        /// <summary>
        /// Removes properties first and then sets the modified ones, so a property that is both
        /// deleted and set ends up set. The result is true when anything was removed, any property
        /// value changed, or an ACL is supplied. The object is only changed in memory here, and
        /// nothing in this method saves it.
        /// </summary>
        bool UpdatePropertiesOnObjectIfChanged(TriggerBasedRule rule, ObjVerEx obj, IEnumerable<PropertyValue> newProps, IEnumerable<PropertyValue> deletedProps, AclForUpdate aclForUpdate, MFEventHandlerType eventType)
        {
            using var ruleScopeProperty = NLog.ScopeContext.PushProperty("Rules", new[] { rule?.Name });
            using var businessCriticalScope = NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
            if (obj == null)
            {
                return false;
            }
            var propertiesRemoved = RemoveDeletedPropertiesFromObject(obj, deletedProps);

            var propertiesUpdated = UpdateModifiedPropertiesOnObject(obj, newProps, eventType);
            var propertyOrAclChanges = (propertiesRemoved || propertiesUpdated || aclForUpdate.Acl != null);
            return propertyOrAclChanges;
        }


        /// <summary>
        /// Walks the new properties, skipping null entries, and sets each one whose value should
        /// change. The result becomes true as soon as one property qualifies. A property missing
        /// from the object has a null current value, so a non-null new value is added.
        /// </summary>
        protected virtual bool UpdateModifiedPropertiesOnObject(ObjVerEx obj, IEnumerable<PropertyValue> newProps, MFEventHandlerType eventType)
        {
            var updatedPropsOnObject = false;
            if (newProps != null)
            {
                var newPropsList = newProps.ToList() ?? new List<PropertyValue>();
                foreach (var newProp in newPropsList)
                {
                    if (newProp == null)
                    {
                        continue;
                    }
                    var currValue = obj?.GetProperty(newProp.PropertyDef)?.Value;
                    var newValue = newProp.Value;
                    // When both values are null, for example when clearing a property that is
                    // absent, nothing changes and nothing is set.
                    if (currValue == null && newValue == null)
                    {
                        Log.Trace("Property {Prop} value hasn't changed on object {Obj}, version {ObjVer}.", newProp.PropertyDef, obj.TryGetObjIDString(), obj.TryGetObjVerString());
                        continue;
                    }
                    var shouldChange = ShouldPropertyBeChanged(newProp, currValue, newValue, eventType);
                    if (!shouldChange)
                    {
                        Log.Trace("Property {Prop} value hasn't changed on object {Obj}, version {ObjVer}.", newProp.PropertyDef, obj.TryGetObjIDString(), obj.TryGetObjVerString());
                        continue;
                    }

                    updatedPropsOnObject = true;

                    if (obj == null)
                    {
                        continue;
                    }
                    obj.SetProperty(newProp);
                }
            }
            return updatedPropsOnObject;
        }

        //If we want to support more properties add them here
        protected virtual bool ShouldPropertyBeChanged(PropertyValue newProp, TypedValue currValue, TypedValue newValue, MFEventHandlerType eventType)
        {
            // Both-null is rejected here as well, so the method gives the same answer when it is
            // called directly.
            if (currValue == null && newValue == null)
            {
                return false;
            }
            // Version comment and property definition 29 are always rewritten, even when the new
            // value equals the current one.
            if (newProp.PropertyDef == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionComment || newProp.PropertyDef == 29)
            {
                return true;
            }
            // Exactly one null means a value is being added or cleared, which counts as a change.
            if (currValue == null || newValue == null)
            {
                return true;
            }
            // Any nonzero comparison result means the values differ, so the property is set.
            return MFilesHelpers.Compare(newValue, currValue) != 0;
        }

        /// <summary>
        /// Only the PropertyDef of each entry is used; the value is ignored. A null sequence is
        /// treated as empty. The method returns true only when at least one listed property
        /// actually existed on the object and was removed.
        /// </summary>
        protected static bool RemoveDeletedPropertiesFromObject(ObjVerEx obj, IEnumerable<PropertyValue> deletedProps)
        {
            var deleted = false;
            var deletedPropsList = deletedProps?.ToList() ?? new List<PropertyValue>();
            foreach (var prop in deletedPropsList)
            {
                if (obj == null)
                {
                    continue;
                }
                if (prop == null)
                {
                    continue;
                }
                if (!obj.HasProperty(prop.PropertyDef))
                {
                    continue;
                }
                deleted = true;
                obj.RemoveProperty(prop.PropertyDef);
            }
            return deleted;
        }
        /// <summary>
        /// Wraps each single property in a one-element array, or passes null when it is absent, and
        /// delegates the comparison to ObjectHelpers.WasAnyPropertyModifiedOrDeleted.
        /// </summary>
        protected bool HasPropertyChanged(ObjVer obj, PropertyValues objProperties, PropertyValue modifiedProp, PropertyValue deletedProp = null)
        {
            return ObjectHelpers.WasAnyPropertyModifiedOrDeleted(obj, objProperties, modifiedProp == null ? null : new[] { modifiedProp }, deletedProp == null ? null : new[] { deletedProp });
        }

    }
}
