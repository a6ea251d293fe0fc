using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using MFiles.VAF.Common;
using Serilog.Events;
using SerilogTimings.Extensions;
using MFiles.VAF;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Config;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Email;
using Fenleno.ExtensionKit.VAF.Logging;
using Fenleno.ExtensionKit.VAF.Notifications.Config;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Common.Comparers;
using Fenleno.ExtensionKit.VAF.Common.Config.ScheduledTrigger;

namespace Fenleno.ExtensionKit.VAF.Notifications
{
	/// <summary>
	/// A base class for a vault application framework extension that can perform automatic processing of M-Files objects when the objects are created or updated.
	/// </summary>
	/// <typeparam name="Config">The type used for configuration data.</typeparam>
    public abstract class NotificationsModule<Config, Rule, Notification> : RuleBasedModule<Config, Rule>
        where Config : Notifications.Config.Configuration<Rule>
        where Rule : NotificationRule<Notification>

    {

        /// <summary>
        /// Base constructor for automation module.
        /// </summary>
        /// <param name="eventId">Unique numeric ID for each automation extension used for event logging. 
        /// <b>Note:</b> You must use new unique numeric ID when creating a new automation extension. 
        /// You must not change the Event ID value of an existing automation extension once it's defined.
        /// </param>
        /// <param name="name">Internal name of automation extension.</param>
        /// <param name="prettyName">Pretty name of automation extension.</param>
        /// <param name="description">Description of what automation extension does.</param>
        /// <param name="license">Automation extension license object.</param>
        /// <param name="config">Configuration object</param>
        protected NotificationsModule(ushort eventId, string name, string prettyName, string description, IApplicationLicense license, Config config) : base(eventId, name, prettyName, description, license, config)
        {
        }


        /// <summary>
        /// Runs every enabled digest rule once for this scheduled tick; a disabled module sends
        /// nothing, and a null config is treated as having no rules.
        /// </summary>
        public void Digest(Config config, Vault vault, TimeSpan recurrenceInterval)
        {
            if (!this.Enabled)
                return;
            var rules = config?.Rules ?? Enumerable.Empty<Rule>();
            foreach (var rule in rules)
            {
                ProcessDigestBasedRule(config, vault, recurrenceInterval, rule);
            }
        }

        /// <summary>
        /// Processes rules marked as Periodic. Every run we check if the rule scheduled to run again based on reccurrence and 
        /// last run date (if exists in config). If rule is scheduled to run again, and now time is past scheduled time we proceed
        /// </summary>
        /// <param name="config"></param>
        /// <param name="vault"></param>
        /// <param name="recurrenceInterval"></param>
        /// <param name="rule"></param>
        private void ProcessDigestBasedRule(Config config, Vault vault, TimeSpan recurrenceInterval, Rule rule)
        {
            // Only rules derived from NotificationRule<Notification> can carry digest settings, so
            // any other rule type is skipped before the cast.
            if (!rule.Enabled || !rule.GetType().IsSubclassOf(typeof(NotificationRule<Notification>)))
                return;
            var notificationRule = (NotificationRule<Notification>)rule;
            // Event-triggered rules are handled by ExecuteRule, so they are skipped here to keep a
            // change from being reported both immediately and in a digest.
            if (notificationRule == null || notificationRule.NotificationType != NotificationType.Digest)
                return;
            DateTime? pastScheduledTime, nextScheduledTime;
            // Check if scheduled. If not scheduled, just bail.
            if (!ScheduleHelpers.IsScheduledToExecute(notificationRule.DigestSettings, rule.Name, recurrenceInterval, out pastScheduledTime, out nextScheduledTime))
            {
                return;
            }
            // The last scheduled time is the cut-off, so a digest covers only changes made since
            // the previous run; the helper returned true, so the value is relied on as set.
            IEnumerable<ObjVerEx> objverexes = FindDigestObjects(notificationRule, vault, pastScheduledTime.Value);
            if (objverexes == null)
                objverexes = new ObjVerEx[] { };
            foreach (ObjVerEx obj in objverexes)
            {
                // The rule's own search is resolved per object so that Send receives the related
                // vault object alongside the changed one.
                ObjVerEx searchResult = Common.SearchHelpers.Find(rule.Search, rule.SearchSort, obj);
                Send(rule, obj, searchResult);
            }
        }

        public static IEnumerable<ObjVerEx> FindDigestObjects(ObjectRule rule, Vault vault, DateTime after)
        {
            var search = new MFSearchBuilder(vault);
            // Object type and class filters are added only when configured; leaving one unset
            // widens the search to all types or all classes.
            if (rule.TriggerObj.ObjType != null)
                _ = search.ObjType(rule.TriggerObj.ObjType);
            if (rule.TriggerObj.Class != null)
                search.Class(rule.TriggerObj.Class);
            _ = search.Deleted(false);
            // The search is a coarse pre-filter on last modified time; the watched-property check
            // below removes objects where only other fields changed. The time is converted to
            // local time before it is compared with the timestamp.
            _ = search.Conditions.AddPropertyCondition(
                (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModified,
                MFConditionType.MFConditionTypeGreaterThanOrEqual,
                MFDataType.MFDatatypeTimestamp,
                after.ToLocalTime());
            // The search returns at most what FindEx allows with these arguments, so objects
            // beyond that limit are left out of this digest.
            var objectVersions = search.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, 60);
            var matchingObjects = new List<ObjVerEx> { };
            // An object is included when any one of the monitored properties changed after the
            // cut-off; with an empty list, no object can qualify.
            var proplist = rule.MonitoredProperties.Select(p => p.ID);
            foreach (var objVerEx in objectVersions)
            {
                if (!rule.TriggerObj.IsMatch(objVerEx))
                    continue;
                if (Common.SearchHelpers.HasAnyPropChangedAfterDateTime(objVerEx, proplist, after))
                    matchingObjects.Add(objVerEx);
            }

            return matchingObjects;
        }

        public override void ExecuteRuleOnDemand(Rule rule, Vault vault)
        {
            // Disposing a timed operation that was neither completed nor cancelled logs it as
            // abandoned, so every path below ends in Complete or Cancel.
            using var operation = Log.BeginOperation("Executing {Module} scheduled action", Name);

            if (rule == null || rule.Enabled == false)
            {
                operation.Cancel();
                return;
            }

            // A null result is treated as no matches, so the operation is cancelled and not logged
            // as finished.
            var foundObjects = this.TryGetMatchingObjects(rule, vault) ?? new List<(ObjVerEx, ObjVerEx)>();

            if (foundObjects.Any())
            {
                foreach (var (obj, vaultSearchResult) in foundObjects)
                {
                    if(Send(rule, obj, vaultSearchResult))
                        Log.Information("Notifications for change on object {Obj} were sent successfully.", obj?.UniqueObjectID());
                    else
                        Log.Warning("Not all notifications for change on object {Obj} were sent successfully.", obj?.UniqueObjectID());

                }

                operation.Complete();
            }
            else
            {
                operation.Cancel();
            }
        }

        /// <summary>
        /// Only event-triggered rules can match a single change, so digest rules never fire from
        /// event handlers or background runs.
        /// </summary>
        protected override bool ObjectMatchesRule(ObjectRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult)
        {
            vaultSearchResult = null;
            if (!(rule is NotificationRule<Notification> notificationRule) || (notificationRule.NotificationType != NotificationType.EventTriggered))
                return false;

            return base.ObjectMatchesRule(rule, source, out vaultSearchResult);
        }

        /// <summary>
        /// Executes this module in the event handler for the given object if appropriate.
        /// </summary>
        /// <param name="obj">Object under processing.</param>
        public override void ExecuteInEventHandler(ObjVerEx obj, IEnumerable<Rule> rules, int currentUserID)
        {
            using var operation = Log.BeginOperation("Executing {Module} event handler action for object {Obj}", Name, obj?.UniqueObjectID());

            if (!Enabled)
            {
                operation.Cancel();
                return;
            }

            // A failing rule is logged and the loop goes on, so one bad rule cannot stop the
            // others from running on the same object.
            rules = rules ?? Enumerable.Empty<Rule>();

            foreach (var rule in rules)
            {
                try
                {
                    this.ExecuteRule(obj, rule, ExecutionContext.EventHandler);
                }
                catch (Exception e)
                {
                    Log.Warning(e, "There was an error processing rule {Rule} on object {Obj}.", (rule as Common.Config.Rule)?.Name, obj?.UniqueObjectID());
                }
            }

            operation.Complete();
        }

        public override void ExecuteInBackground(ObjID objID, Vault vault, IEnumerable<Rule> rules)
        {
            using var operation = Log.BeginOperation("Executing {Module} background action for object {Obj}", Name,
                objID?.UniqueObjectID());

            if (!Enabled)
            {
                operation.Cancel();
                return;
            }

            // The background run reads the latest version of the object, which may be newer than
            // the version that queued the work.
            var obj = new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(objID, true, false));

            rules = rules ?? Enumerable.Empty<Rule>();

            foreach (var rule in rules)
            {
                try
                {
                    this.ExecuteRule(obj, rule, Common.ExecutionContext.Background);
                }
                catch (Exception e)
                {
                    Log.Warning(e, "There was an error processing rule {Rule} on object {Obj}.", (rule as Common.Config.Rule)?.Name, obj?.UniqueObjectID());
                }
            }
            operation.Complete();
        }

        /// <summary>
        /// This is the shared path for event handler and background runs; a null or disabled rule
        /// is ignored without logging.
        /// </summary>
        public override void ExecuteRule(ObjVerEx triggerSource, Rule rule, ExecutionContext executionContext, int currentUserID = -1)
        {
            if (rule == null)
                return;

            if (rule.Enabled == false)
                return;

            if(ObjectMatchesRule(rule, triggerSource, out ObjVerEx result))
            {
                if (Send(rule, triggerSource, result))
                    Log.Information("Notifications for change on object {Obj} were sent successfully.", triggerSource?.UniqueObjectID());
                else
                    Log.Warning("Not all notifications for change on object {Obj} were sent successfully.", triggerSource?.UniqueObjectID());
            }
        }

        
        /// <summary>
        /// Returns false when not every notification could be sent; callers only log the outcome
        /// and do not retry.
        /// </summary>
        protected abstract bool Send(Rule rule, ObjVerEx obj, ObjVerEx vaultSearchResult);

    }
}
