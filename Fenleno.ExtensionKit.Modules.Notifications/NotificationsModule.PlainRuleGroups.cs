/*
 * Runs notification rules in two ways and leaves the actual sending to subclasses through Send.
 * Event-triggered rules pass through SourceMatches, which accepts only the EventTriggered type,
 * and then through ExecuteRule, which sends with COM retry enabled and logs the outcome. Digest
 * rules run only when a caller invokes Digest with a recurrence interval. Each enabled digest rule
 * that is due on its schedule searches for objects changed since the schedule's current time,
 * using FindDigestObjects and FindModifiedObjects. It then sends one notification for each object
 * found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFilesAPI;
using Serilog;
using Serilog.Context;
using Serilog.Events;
using SerilogTimings;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Module;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Modules.Notifications.Config;
using Fenleno.VAF.Helpers.Extensions;
using MFUtilsExtensions = Fenleno.VAF.Helpers.Extensions.MFUtilsExtensions;
namespace Fenleno.ExtensionKit.Modules.Notifications
{
    public abstract class NotificationsModule<C, R, N, A> : TriggerBasedModule<C, R, A>
        where C : Configuration<R, A>
        where R : NotificationRule<N>
        where A : AdvancedModuleSettings, new()
    {
        protected NotificationsModule(IApplicationLicense license, C config, string vaultApplicationClassName, Vault permanentVault)
            : base(license, config, vaultApplicationClassName, permanentVault)
        {
        }

        /// <summary>
        /// Sends the notifications to the service.
        /// </summary>
        /// <param name="comRetry">Whether the operation should be repeated on upon COM retry exception.</param>
        protected abstract bool Send(R rule, ObjVerEx obj, ObjVerEx vaultSearchResult, bool comRetry = false);

        /// <summary>
        /// Tests connection to the server.
        /// </summary>
        protected abstract void TestConnection();

        /// <summary>
        /// Processes the digest-based rules.
        /// </summary>
        public void Digest(C config, Vault vault, TimeSpan recurrenceInterval)
        {
            // A disabled module processes no digest rules at all.
            if (!Enabled)
                return;

            // If the cast fails or the configuration has no rule list, the empty array makes the
            // loop do nothing.
            IEnumerable<R> rules = (config as TriggerBasedModuleConfig<R, A>)?.Rules ?? new R[0];
            foreach (R rule in rules)
            {
                if (rule != null)
                {
                    // These log properties belong to one rule and are removed when that rule's
                    // processing ends, so the next rule starts without them.
                    using (LogContext.PushProperty("Rules", new[] { rule.Name }))
                    using (LogContext.PushProperty("ModuleKey", Key))
                    using (LogContext.PushProperty("ModuleName", Name))
                    using (LogContext.PushProperty("EventId", EventId))
                    using (LogContext.PushProperty("BusinessCritical", (rule as TriggerBasedRule)?.BusinessCritical))
                        ProcessDigestBasedRule(vault, recurrenceInterval, rule);
                }
            }
        }

        /// <summary>
        /// Returns false without sending when the trigger object or rule is missing, or when the
        /// rule is disabled; otherwise it returns Send's own result.
        /// </summary>
        protected override bool ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, R rule, ExecutionContext executionContext, int currentUserID = -1)
        {
            using (LogContext.PushProperty("Rules", new[] { (rule as Rule)?.Name }))
            using (LogContext.PushProperty("BusinessCritical", (rule as TriggerBasedRule)?.BusinessCritical))
            {
                if (triggerObj == null || rule == null || !((Rule) rule).Enabled)
                    return false;

                // The event path passes true for comRetry, while the digest path relies on the
                // default of false.
                var sendNotification = Send(rule, triggerObj, vaultSearchResult, true);
                if (sendNotification)
                    Log.Information("Notifications for change on object {Obj}, version {ObjVer}, were sent successfully.", MFUtilsExtensions.TryGetObjIDString(triggerObj), MFUtilsExtensions.TryGetObjVerString(triggerObj));
                else
                    Log.Warning("Not all notifications for change on object {Obj}, version {ObjVer}, were sent successfully.", MFUtilsExtensions.TryGetObjIDString(triggerObj), MFUtilsExtensions.TryGetObjVerString(triggerObj));

                return sendNotification;
            }
        }

        /// <summary>
        /// Exits without sending when the rule or vault is null, the rule is disabled, or its
        /// notification type is not Digest.
        /// </summary>
        private void ProcessDigestBasedRule(Vault vault, TimeSpan interval, R rule)
        {
            if (rule == null || vault == null)
                return;

            if (!rule.Enabled) return;

            if (!rule.GetType().IsSubclassOf(typeof(NotificationRule<N>))) return;

            if (((NotificationRule<N>) rule).NotificationType != NotificationType.Digest)
                return;

            using (LogContext.PushProperty("Rules", new[] { (rule as Rule)?.Name }))
            using (LogContext.PushProperty("ModuleKey", Key))
            using (LogContext.PushProperty("ModuleName", Name))
            using (LogContext.PushProperty("EventId", EventId))
            {
                // The schedule check takes the rule's DigestSettings, its name and the recurrence
                // interval, and returns the current time that is later used as the cut-off for
                // changed objects.
                if (!ScheduleHelpers.IsScheduledToExecute(((NotificationRule<N>) rule).DigestSettings, rule.Name, interval, out var current, out DateTime? nextRuleExecution))
                    return;

                // Even when the rule is due, a missing cut-off time means there is nothing to
                // search from.
                if (!current.HasValue)
                    return;

                // A null result is replaced with an empty array, so a failed search sends nothing.
                IEnumerable<ObjVerEx> results = FindDigestObjects(rule, vault, current.Value);
                if (results == null)
                    results = new ObjVerEx[0];

                foreach (ObjVerEx obj in results)
                {
                    // Runs the rule's own search against each changed object and passes the match
                    // to Send as the vault search result.
                    ObjVerEx fetchedObj = SearchHelpers.Find(rule.Search, rule.SearchSort, rule.SearchTimeout, obj);

                    Log.Verbose("Executing digest rule on object {Obj}, version {ObjVer}.", MFUtilsExtensions.TryGetObjIDString(obj), MFUtilsExtensions.TryGetObjVerString(obj));
                    Send(rule, obj, fetchedObj);
                    Log.Information("Executed digest rule on object {Obj}, version {ObjVer}.", MFUtilsExtensions.TryGetObjIDString(obj), MFUtilsExtensions.TryGetObjVerString(obj));
                }
            }
        }

        /// <summary>
        /// Determines whether the source object matches the rule source conditions.
        /// </summary>
        protected override bool SourceMatches(TriggerBasedRule rule, ObjVerEx source)
        {
            // Times the check as a Debug-level operation that is completed when the source matches
            // and abandoned when it does not.
            using (LogContext.PushProperty("Rules", new[] { (rule as Rule)?.Name }))
            using (LogContext.PushProperty("BusinessCritical", (rule as TriggerBasedRule)?.BusinessCritical))
            using (Operation operation = Operation.At(LogEventLevel.Debug)?.Begin("Checking if object {Obj}, version {ObjVer}, matches rule source conditions", source.TryGetObjIDString(), source.TryGetObjVerString())?.EnrichWith("ModuleName", Name))
            {
                bool matches = false;
                if (rule != null && rule.Enabled && source != null)
                {
                    NotificationRule<N> notificationRule = rule as NotificationRule<N>;
                    // Digest rules never match here, so the event path skips them; the base check
                    // runs only for event-triggered rules.
                    if (notificationRule != null && notificationRule.NotificationType == NotificationType.EventTriggered)
                        matches = base.SourceMatches(rule, source);
                }

                if (matches)
                    operation?.Complete();
                else
                    operation?.Abandon();

                return matches;
            }
        }

        /// <summary>
        /// Returns an empty list when the rule, its trigger object or the vault is null. Otherwise
        /// it keeps each modified object that matches the trigger object and, when monitored
        /// properties are set, also shows a change in at least one of them.
        /// </summary>
        public static IEnumerable<ObjVerEx> FindDigestObjects(TriggerBasedRule rule, Vault vault, DateTime after)
        {
            if (rule == null || rule.TriggerObj == null || vault == null)
                return new List<ObjVerEx>();

            // Drops null entries, entries without a property, and properties whose ID is not
            // available. A null list becomes empty, which turns off the property filter.
            var monitoredPropertiesWithID = rule.MonitoredProperties?.Where(p => p?.Property != null && p.Property.IsIDAvailable).ToList() ?? new List<Fenleno.ExtensionKit.Common.Config.Common.Conditions.MonitoredPropertyCondition>();

            var results = FindModifiedObjects(rule, vault, after);
            if (results == null || !results.Any())
                return new List<ObjVerEx>();

            var filteredResults = new List<ObjVerEx>();
            foreach (var r in results)
            {
                // Objects found by type and class but failing the full trigger condition are
                // skipped.
                if (!rule.TriggerObj.IsMatch(r))
                    continue;

                ObjVerEx oldVersion;
                ObjVerEx newVersion;
                // Compares the versions on either side of the cut-off. Example: with two usable
                // monitored properties where only one changed, the object is kept; with neither
                // changed, it is dropped.
                SearchHelpers.GetVersionsAfterDate(r, after, out oldVersion, out newVersion);
                if (monitoredPropertiesWithID.Any() && !monitoredPropertiesWithID.Any(p => p != null && p.Matches(oldVersion, newVersion)))
                    continue;

                filteredResults.Add(r);
            }

            return filteredResults;
        }

        /// <summary>
        /// Adds type and class filters only when the trigger object defines them, and always
        /// excludes deleted objects.
        /// </summary>
        private static List<ObjVerEx> FindModifiedObjects(TriggerBasedRule rule, Vault vault, DateTime after)
        {
            if (rule == null)
                return new List<ObjVerEx>();

            MFSearchBuilder builder = new MFSearchBuilder(vault);
            if (rule.TriggerObj?.ObjType != null)
                builder.ObjType(rule.TriggerObj.ObjType);

            if (rule.TriggerObj?.Class != null)
                builder.Class(rule.TriggerObj.Class);

            builder.Deleted(false);

            // Only objects changed at or after the last digest run are returned. The value is
            // converted to local time before it is compared.
            builder.Conditions.AddPropertyCondition((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModified, MFConditionType.MFConditionTypeGreaterThanOrEqual, MFDataType.MFDatatypeTimestamp, after.ToLocalTime());
            // Disables relevancy ranking, applies the rule's search timeout, and turns a null
            // result into an empty list.
            return builder.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, searchTimeout: rule.SearchTimeout) ?? new List<ObjVerEx>();
        }
    }
}
