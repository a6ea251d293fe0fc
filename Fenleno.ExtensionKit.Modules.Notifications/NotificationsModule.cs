/*
 * Sends notifications about vault objects in two modes: immediate rules react to object events,
 * and digest rules run on demand over objects modified since a given time. For immediate rules,
 * SourceMatches turns away digest rules, and ExecuteRuleInMemory calls Send and queues the
 * SetProperties result instead of writing it. Digest rules enter through ProcessDigestBasedRule by
 * name. GetChangedObjects filters the FindModifiedObjects search by trigger conditions and
 * monitored properties, then sends either one mail or one per object. After a successful send,
 * GetProperties values are written straight to each object and saved.
 */
using MFilesAPI;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Email.Config;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.Notifications.Config;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.VAF.Helpers.Extensions;
using AdvancedModuleSettings = Fenleno.ExtensionKit.Common.Config.Common.AdvancedModuleSettings;

namespace Fenleno.ExtensionKit.Modules.Notifications
{
    /// <summary>
    /// Generic base whose rule type R must derive from NotificationRule&lt;N&gt;; subclasses supply
    /// the transport, the connection test and the property values written after a send.
    /// </summary>
    public abstract class NotificationsModule<C,G,R,N,A> : 
        TriggerBasedModuleHybrid<C, G, R, A>,
        INotificationsModule
        where C : Config.Configuration<G, R, A>
        where G : RuleGroup<R>
        where R : NotificationRule<N>
        where A : AdvancedModuleSettings, new()
    {
        #region logger

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion


        #region abstracts
        /// <summary>
        /// Returns true when the notification went out. The immediate path passes comRetry as true,
        /// while the per-object digest path leaves it false.
        /// </summary>
        protected abstract bool Send(R rule, ObjVerEx obj, ObjVerEx vaultSearchResult, bool comRetry = false);

        /// <summary>
        /// A false result leaves every object in the digest untouched, because SendInSingleMail
        /// stops before any property is written.
        /// </summary>
        protected abstract bool SendDigestInSingleMail(R rule, List<ObjVerEx> objs);

        protected abstract void TestConnection();

        /// <summary>
        /// Used only on the immediate path, where the change is returned for later commit; the
        /// digest path uses GetProperties and saves directly.
        /// </summary>
        protected abstract UncommittedModification SetProperties(R rule, ObjVerEx source, ObjVerEx vaultSearch);

        protected abstract List<PropertyValue> GetProperties(R rule, ObjVerEx source, ObjVerEx vaultSearch);
        #endregion

        protected NotificationsModule
        (
            MFiles.VAF.IApplicationLicense license, 
            C config, 
            EnvironmentsConfiguration env, 
            string vaultApplicationClassName, 
            Vault permanentVault, 
            MFiles.VAF.AppTasks.TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        { 
        }
                
        /// <summary>
        /// Returns null if the config, its rules or the run-once filter result is null. The
        /// explicit cast throws rather than yielding null if Config is of another type.
        /// </summary>
        public override IEnumerable<TriggerBasedRule> GetRunOnceRules()
        {
            var config = (TriggerBasedModuleConfig<G, R, A>)Config;

            if (config == null)
                return null;

            var rules = config.Rules;

            if (rules == null)
                return null;

            var runOnceRules = rules.FilterRunOnceRules();

            if (runOnceRules == null)
                return null;

            return runOnceRules.Where(r =>
            {
                var rule = r as NotificationRule<N>;

                // Digest rules are dropped here because they run only through
                // ProcessDigestBasedRule. Rules that are not NotificationRule<N> are kept.
                return rule == null || rule.NotificationType != NotificationType.Digest;
            });
        }

        protected override UncommittedRuleModifications ExecuteRuleInMemory(ObjVerEx triggerObj, ObjVerEx vaultSearch, R rule, TriggerMatchType matchType, ExecutionContext executionContext, int currentUserID = -1)
        {            
            using (NLog.ScopeContext.PushProperty("Rules", new string[] { ((Rule)rule)?.Name }))
            using (NLog.ScopeContext.PushProperty("BusinessCritical", ((TriggerBasedRule)rule)?.BusinessCritical))
            {
                // Built before the guard so callers get a result carrying the rule and object IDs
                // even when nothing is sent.
                var ret = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID, null);

                // A missing trigger object or a disabled rule yields the empty result with no
                // modifications and no log entry.
                if (triggerObj == null || rule == null || !rule.Enabled)
                    return ret;

                if (Send(rule, triggerObj, vaultSearch, true))
                {
                    // The property change is queued only after a successful send; on failure the
                    // result stays empty.
                    ret.Modifications?.Add(SetProperties(rule, triggerObj, vaultSearch));

                    logger.Info(
                        "Notifications for change on object {Obj}, version {ObjVer}, were sent successfully.",
                        triggerObj.TryGetObjIDString(),
                        triggerObj.TryGetObjVerString()
                        );
                }
                else
                {
                    logger.Warn(
                        "No notifications for change on object {Obj}, version {ObjVer}, were sent successfully.",
                        triggerObj.TryGetObjIDString(),
                        triggerObj.TryGetObjVerString()
                        );
                }

                return ret;
            }
        }

        /// <summary>
        /// Collapses the base result to Source or None, whatever non-None match type the base
        /// returns. Digest rules are never matched here, so object events never fire them.
        /// </summary>
        protected override TriggerMatchType SourceMatches(TriggerBasedRule rule, ObjVerEx source, string transactionID, MFEventHandlerType eventType)
        {
            using (NLog.ScopeContext.PushProperty("Rules", new string[] { rule?.Name }))
            using (NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            using (NLog.ScopeContext.PushProperty("ModuleName", Name))
            {
                logger.Trace(
                    "Checking if object {Obj}, version {ObjVer}, matches rule source conditions",
                    source.TryGetObjIDString(),
                    source.TryGetObjVerString()
                    );

                var ret = false;

                if (rule != null && rule.Enabled && source != null && rule is NotificationRule<N> notificationsRule && notificationsRule.NotificationType != NotificationType.Digest)
                {
                    ret = base.SourceMatches(rule, source, transactionID, eventType) != TriggerMatchType.None;
                }

                logger.Trace(
                    ret
                    ? "Object {Obj}, version {ObjVer} matches rule source conditions"
                    : "Object {Obj}, version {ObjVer} does not match rule source conditions",
                    source.TryGetObjIDString(),
                    source.TryGetObjVerString()
                    );

                return ret ? TriggerMatchType.Source : TriggerMatchType.None;
            }
        }     

        /// <summary>
        /// An unknown name, or a rule not of type R, makes the as-cast yield null and the call
        /// return silently. BusinessCritical is pushed only in this overload.
        /// </summary>
        public void ProcessDigestBasedRule(Vault vault, string ruleName, DateTime? after)
        {
            R rule = GetRule(ruleName) as R;

            if (rule is null)
                return;

            using (NLog.ScopeContext.PushProperty("Rules", new string[] { rule.Name }))
            using (NLog.ScopeContext.PushProperty("ModuleKey", Key))
            using (NLog.ScopeContext.PushProperty("ModuleName", Name))
            using (NLog.ScopeContext.PushProperty("EventId", EventId))
            using (NLog.ScopeContext.PushProperty("BusinessCritical", rule.BusinessCritical))
                ProcessDigestBasedRule(vault, rule, after);
        }

        private void ProcessDigestBasedRule(Vault vault, R rule, DateTime? after)
        {
            // IsSubclassOf is strict, so a rule whose runtime type is exactly NotificationRule<N>
            // returns here as well.
            if (rule is null || vault is null || !rule.Enabled || !rule.GetType().IsSubclassOf(typeof(NotificationRule<N>)))
                return;

            if (rule.NotificationType != NotificationType.Digest)
                return;

            using (NLog.ScopeContext.PushProperty("Rules", new string[] { rule.Name }))
            using (NLog.ScopeContext.PushProperty("ModuleKey", Key))
            using (NLog.ScopeContext.PushProperty("ModuleName", Name))
            using (NLog.ScopeContext.PushProperty("EventId", EventId))
            {
                // A null result from GetChangedObjects becomes an empty list, so the Any check
                // below is enough.
                var changed = GetChangedObjects(rule, vault, after)?.ToList() ?? new List<ObjVerEx>();

                if (!changed.Any())
                {
                    logger.Trace("Digest rule will not be executed because no modified objects have been found for digest.");
                    return;
                }

                // Only SeparateEmails sends per object; any other EmailType value sends one
                // combined mail.
                if (rule.EmailType == EmailType.SeparateEmails)
                    SendSeparated(rule, changed);
                else
                    SendInSingleMail(rule, changed);
            }
        }

        /// <summary>
        /// One mail covers all objects. Only if it succeeds does each object get its own search,
        /// property values, label and save, in that order.
        /// </summary>
        private void SendInSingleMail(R rule, List<ObjVerEx> changed)
        {
            if (!SendDigestInSingleMail(rule, changed))
                return;

            foreach (var objVer in changed)
            {
                // The search runs after the mail is sent, so its result feeds only GetProperties
                // and not the combined mail.
                var vaultSearchResult = SearchHelpers.Find(rule.Search, rule.SearchSort, rule.SearchTimeout, objVer);

                var properties = GetProperties(rule, objVer, vaultSearchResult);
                foreach (var property in properties)
                    objVer.SetProperty(property);

                // Applied before SaveProperties so the label change is saved with the property
                // values.
                ObjectHelpers.TrySetLabel(objVer);

                objVer.SaveProperties();
            }
        }

        /// <summary>
        /// Handles each object on its own, so a failed send for one object does not stop the rest.
        /// </summary>
        private void SendSeparated(R rule, List<ObjVerEx> changed)
        {
            foreach (var objVer in changed)
            {
                logger.Trace("Executing digest rule on object {Obj}, version {ObjVer}.", objVer.TryGetObjIDString(), objVer.TryGetObjVerString());

                var searchByName = SearchHelpers.Find(rule.Search, rule.SearchSort, rule.SearchTimeout, objVer);

                // As in the single-mail path, an object whose notification did not go out keeps
                // its properties unchanged.
                if (!Send(rule, objVer, searchByName))
                    continue;

                logger.Info("Executed digest rule on object {Obj}, version {ObjVer}.", objVer.TryGetObjIDString(), objVer.TryGetObjVerString());
                
                var properties = GetProperties(rule, objVer, searchByName);

                foreach (var property in properties)
                    objVer.SetProperty(property);

                ObjectHelpers.TrySetLabel(objVer);

                objVer.SaveProperties();
            }
        }

        /// <summary>
        /// Example: the search returns three objects. One fails TriggerObj.IsMatch, and another
        /// satisfies none of the monitored property conditions between its versions. Only the third
        /// is returned. With no usable monitored properties, every object passing IsMatch is kept.
        /// </summary>
        private static IEnumerable<ObjVerEx> GetChangedObjects(TriggerBasedRule rule, Vault vault, DateTime? after)
        {
            if (rule?.TriggerObj is null || vault is null)
                return new List<ObjVerEx>();

            // Conditions whose property ID is unavailable are dropped. If all are dropped, the
            // monitored-property filter is switched off, not made to reject everything.
            var monitoredProperties = rule.MonitoredProperties?.Where(p => p != null && p.Property?.IsIDAvailable == true).ToList() ?? new List<MonitoredPropertyCondition>();


            var changedObjects = FindModifiedObjects(rule, vault, after);

            if (changedObjects is null || !changedObjects.Any())
                return new List<ObjVerEx>();

            var changed = new List<ObjVerEx>();

            foreach (var objVer in changedObjects)
            {
                // The search narrows only by object type and class, so each result is checked here
                // against the full trigger object conditions.
                if (!rule.TriggerObj.IsMatch(objVer))
                    continue;

                // Produces the current version and the earlier version relative to after; the
                // monitored property conditions compare these two.
                SearchHelpers.GetVersionsAfterDate(objVer, after, out var current, out var previous);

                if (monitoredProperties.Any() && !monitoredProperties.Any(p => p != null && p.Matches(current, previous)))
                    continue;

                changed.Add(objVer);
            }

            return changed;
        }

        /// <summary>
        /// Finds non-deleted objects of the trigger's type and class, where those are set. With a
        /// null after there is no date condition, so every such object is returned.
        /// </summary>
        private static List<ObjVerEx> FindModifiedObjects(TriggerBasedRule rule, Vault vault, DateTime? after)
        {
            if (rule is null)
                return new List<ObjVerEx>();

            var builder = new MFSearchBuilder(vault);

            if (rule.TriggerObj?.ObjType != null)
                builder.ObjType(rule.TriggerObj.ObjType);

            if (rule.TriggerObj?.Class != null)
                builder.Class(rule.TriggerObj.Class);

            builder.Deleted(false);

            if (after != null)
            {
                // Objects last modified at or after the given time are included. after is
                // converted with ToLocalTime before it becomes the timestamp condition.
                builder.Conditions.AddPropertyCondition((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModified, MFConditionType.MFConditionTypeGreaterThanOrEqual, MFDataType.MFDatatypeTimestamp, after.Value.ToLocalTime());
            }

            // Uses the rule's SearchTimeout, and a null search result becomes an empty list.
            return builder.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, rule.SearchTimeout) ?? new List<ObjVerEx>();
        }
    }
}
