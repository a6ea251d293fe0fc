/*
 * Sends notifications for M-Files objects according to configured rules, either per change when
 * the base trigger pipeline calls ExecuteRule or in batches when Digest is called with a
 * recurrence interval. Digest walks every configured rule under a logging context.
 * ProcessDigestBasedRule keeps only enabled digest rules whose schedule is due, then uses
 * FindDigestObjects to collect objects changed since the schedule's start. For each such object it
 * runs the rule's own search and hands both results to the abstract Send. Trigger matching in
 * SourceMatches admits only rules whose NotificationType is the enum's default value. Subclasses
 * supply the actual delivery through Send and TestConnection.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using Serilog;
using Serilog.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.Common.ScheduledTrigger;
using Fenleno.ExtensionKit.VAF.Config.Notifications;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Notifications
{
    public abstract class NotificationsModule<C, R, N, A> : TriggerBasedModule<C, R, A>
        where C : Config.Notifications.Configuration<R, A>
        where R : NotificationRule<N>
        where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Returns whether all notifications for the object were sent. ExecuteRule logs success or
        /// a warning from this result, while the digest path ignores it. comRetry is true on the
        /// per-change path and false on the digest path.
        /// </summary>
        protected abstract bool Send(R rule, ObjVerEx obj, ObjVerEx vaultSearchResult, bool comRetry = false);

        protected abstract void TestConnection();

        protected NotificationsModule(IApplicationLicense license, Config.Configuration config) : base(license, config)
        {
        }

        /// <summary>
        /// Does nothing while the module is disabled. A null config or null Rules yields an empty
        /// loop. The log properties are pushed per rule and popped after that rule is processed.
        /// </summary>
        public void Digest(C config, Vault vault, TimeSpan recurrenceInterval)
        {
            if (!Enabled)
                return;

            foreach (R rule in config?.Rules ?? new R[] { })
            {
                using (LogContext.PushProperty("Rule", rule?.Name))
                using (LogContext.PushProperty("ModuleKey", Key))
                using (LogContext.PushProperty("ModuleName", Name))
                using (LogContext.PushProperty("EventId", EventId))
                using (LogContext.PushProperty("BusinessCritical", (rule as TriggerBasedRule)?.BusinessCritical))
                    ProcessDigestBasedRule(vault, recurrenceInterval, rule);
            }
        }

        protected override void ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, R rule, Fenleno.ExtensionKit.VAF.Common.ExecutionContext executionContext, int currentUserID = -1)
        {
            using (LogContext.PushProperty("Rule", rule?.Name))
            using (LogContext.PushProperty("BusinessCritical", (rule as TriggerBasedRule)?.BusinessCritical))
            {
                // Returning here means nothing is sent or logged for a missing object, a missing
                // rule or a disabled rule.
                if (triggerObj == null || rule == null || !rule.Enabled)
                    return;

                if (Send(rule, triggerObj, vaultSearchResult, true))
                    Log.Information("Notifications for change on object {Obj} were sent successfully.", triggerObj.UniqueObjectID());
                else
                    Log.Warning("Not all notifications for change on object {Obj} were sent successfully.", triggerObj.UniqueObjectID());
            }
        }

        void ProcessDigestBasedRule(Vault vault, TimeSpan interval, R rule)
        {
            // The rule's runtime type must derive from NotificationRule<N>, so an instance of
            // exactly that type fails IsSubclassOf and is skipped. Only digest-type rules continue
            // past this check.
            if (rule == null || vault == null || !rule.Enabled || !rule.GetType().IsSubclassOf(typeof(NotificationRule<N>)) ||
                    rule.NotificationType != NotificationType.Digest)
                return;

            using (LogContext.PushProperty("ModuleName", Name))
            {
                // The schedule decides whether this run is due and gives the search window.
                // Without a start time there is nothing to search from, so the rule is skipped.
                if (!ScheduleHelpers.IsScheduledToExecute(rule.DigestSettings, rule.Name, interval, out DateTime? searchFrom, out DateTime? searchTo))
                    return;
                if (!searchFrom.HasValue)
                    return;

                foreach (ObjVerEx obj in FindDigestObjects(rule, vault, searchFrom.Value) ?? new ObjVerEx[] { })
                {
                    // The rule's secondary search runs relative to each found object, and its
                    // result is passed to Send with that object.
                    ObjVerEx vaultSearchResult = SearchHelpers.Find(rule.Search, rule.SearchSort, rule.SearchTimeout, obj);

                    Log.Information("Executing digest rule on object {Obj}.", obj.UniqueObjectID());

                    // The return value is not checked here, so a failed send is still followed by
                    // the "Executed" log line.
                    Send(rule, obj, vaultSearchResult);

                    Log.Information("Executed digest rule on object {Obj}.", obj.UniqueObjectID());
                }
            }
        }

        protected override bool SourceMatches(TriggerBasedRule rule, ObjVerEx source)
        {
            if (rule == null || !rule.Enabled || source == null || !(rule is NotificationRule<N> sourceRule))
                return false;

            // Only rules whose NotificationType is the default enum value reach the base matching.
            return sourceRule.NotificationType == default(NotificationType) && base.SourceMatches(rule, source);
        }

        /// <summary>
        /// Returns null for a null rule or vault, and the digest caller replaces that with an empty
        /// sequence. If the rule has an object type but no class, only the object type condition is
        /// added.
        /// </summary>
        public static IEnumerable<ObjVerEx> FindDigestObjects(TriggerBasedRule rule, Vault vault, DateTime after)
        {
            if (rule == null || vault == null)
                return null;

            MFSearchBuilder search = new MFSearchBuilder(vault);

            if (rule.TriggerObj?.ObjType != null)
                search.ObjType(rule.TriggerObj.ObjType);
            if (rule.TriggerObj?.Class != null)
                search.Class(rule.TriggerObj.Class);

            search.Deleted(false);

            // Only non-deleted objects last modified at or after the start time, converted to
            // local time, are fetched. This is a coarse prefilter before the per-property check.
            search.Conditions.AddPropertyCondition((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModified, MFConditionType.MFConditionTypeGreaterThanOrEqual, MFDataType.MFDatatypeTimestamp, after.ToLocalTime());

            List<ObjVerEx> objs = search
                .FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, rule.SearchTimeout) ?? new List<ObjVerEx>();

            List<MFIdentifier> monitoredProperties = rule.MonitoredProperties;

            // Monitored properties that are null or have no resolved ID are dropped. A null list
            // becomes an empty ID list.
            var ids = monitoredProperties?.Where(p => p != null && p.IsIDAvailable).Select(p => p.ID).ToList();

            if (ids == null)
                ids = new List<int>();

            // With a null TriggerObj no object passes. Otherwise an object needs both a trigger
            // match and a change, after the start time, to one of the monitored property IDs.
            return objs.Where(obj => rule.TriggerObj != null && rule.TriggerObj.IsMatch(obj) && SearchHelpers.HasAnyPropChangedAfterDateTime(obj, ids, after)).ToList();
        }
    }
}
