/*
 * Decides whether an M-Files object version satisfies a trigger-based rule. Each concrete trigger
 * first tests its own event (a schedule window, creation, or entering a state), then calls
 * ObjTrigger.MatchesSource, which rejects disabled rules and checks the rule's object conditions
 * against the source version. MatchesVaultSearch is a separate check that runs the rule's vault
 * searches and returns the first matched object. The static helpers keep no state; the
 * object-condition check may load the object's full version history, and it does so at most once
 * per call.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Config.Common.Search;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.ScheduledTrigger;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;


namespace Fenleno.ExtensionKit.VAF.Common.Triggers
{
    public class ScheduledTrigger : ObjTrigger
    {
        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            // A missing schedule means this trigger never fires. The rule name and a two-minute
            // span are passed to the schedule helper, and the start and end times it returns are
            // ignored here.
            if (rule?.Schedule == null ||
                 !ScheduleHelpers.IsScheduledToExecute(rule.Schedule, rule.Name, TimeSpan.FromMinutes(2), out DateTime? scheduledStart, out DateTime? scheduledEnd))
            {
                return false;
            }
            return base.MatchesSource(rule, source);
        }
    }

    public class ObjCreatedTrigger : ObjTrigger
    {
        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            // This passes only for rules of type ObjectCreated whose source is the object's first
            // version.
            if (IsCreated(rule, source) == false)
            {
                return false;
            }
            return base.MatchesSource(rule, source);
        }
    }

    public class ObjEnteredStateTrigger : ObjTrigger
    {
        /// <summary>
        /// The state is tested here against the rule's configured state, and the base call checks
        /// the rest of the object conditions.
        /// </summary>
        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            if (IsEnteredState(rule, source) == false)
            {
                return false;
            }
            return base.MatchesSource(rule, source);
        }
    }

    public abstract class ObjTrigger : ITrigger
    {
        public virtual bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            // A disabled rule fails before any object condition is evaluated.
            if (rule == null || rule.Enabled == false)
            {
                return false;
            }
            return MatchesObjConditions(rule.TriggerObj, source);
        }

        public virtual bool MatchesVaultSearch(TriggerBasedRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult)
        {
            // The result is set to null first, so every early false return leaves the caller with
            // null.
            vaultSearchResult = null;
            if (rule == null || rule.Enabled == false)
            {
                return false;
            }
            return GetVaultSearchResult(rule, source, out vaultSearchResult);
        }

        protected static bool GetVaultSearchResult(TriggerBasedRule rule, ObjVerEx source, out ObjVerEx result)
        {
            result = null;
            if (rule == null || source == null || rule.Enabled == false)
            {
                return false;
            }
            // A rule with no searches counts as matched, but the result stays null, so callers
            // must accept a null result on a true return.
            if (rule.Search == null || rule.Search.Any() == false)
            {
                return true;
            }
            // Searches run in list order and null entries are skipped. The first search that
            // matches wins and supplies the result.
            foreach (VaultSearch vaultSearch in rule.Search)
            {
                if (vaultSearch != null &&
                    vaultSearch.IsVaultSearchResultMatched(source, rule.SearchSort, rule.SearchTimeout, out result))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With no conditions, any non-null source matches. A null ObjType, Class, Workflow or
        /// State means that property is not checked.
        /// </summary>
        protected static bool MatchesObjConditions(TriggerSourceObj conditions, ObjVerEx source)
        {
            if (source == null)
            {
                return false;
            }
            if (conditions == null)
            {
                return true;
            }
            if (conditions.ObjType != null && conditions.ObjType.ID != source.Type)
            {
                return false;
            }
            // This is loaded lazily and shared by the class, workflow and state checks, so the
            // history is fetched at most once.
            List<ObjVerEx> allVersions = null;
            if (conditions.Class != null)
            {
                // With the default LookIn, only the current version is compared. With
                // AllObjVersions, any earlier version may match instead.
                if (conditions.LookIn == default(LookIn) && conditions.Class.ID != source.Class)
                {
                    return false;
                }
                if (conditions.LookIn == LookIn.AllObjVersions)
                {
                    // If the history cannot be loaded, the list is empty and the check fails. For
                    // example, if class 5 is required and the object is now class 7 but version 2
                    // was class 5, the check passes.
                    allVersions = MFilesHelpers.TryLoadFullHistory(source)?.ToList() ?? new List<ObjVerEx>();
                    if (allVersions.Any(v => v?.Class == conditions.Class.ID) == false)
                    {
                        return false;
                    }
                }
            }
            if (conditions.Workflow != null)
            {
                if (conditions.LookIn == default(LookIn) && conditions.Workflow.ID != source.Workflow)
                {
                    return false;
                }
                if (conditions.LookIn == LookIn.AllObjVersions)
                {
                    if (allVersions == null)
                    {
                        allVersions = MFilesHelpers.TryLoadFullHistory(source)?.ToList() ?? new List<ObjVerEx>();
                    }
                    if (allVersions.Any(v => v?.Workflow == conditions.Workflow.ID) == false)
                    {
                        return false;
                    }
                }
            }
            if (conditions.State != null)
            {
                if (conditions.LookIn == default(LookIn) && conditions.State.ID != source.State)
                {
                    return false;
                }
                if (conditions.LookIn == LookIn.AllObjVersions)
                {
                    if (allVersions == null)
                    {
                        allVersions = MFilesHelpers.TryLoadFullHistory(source)?.ToList() ?? new List<ObjVerEx>();
                    }
                    if (allVersions.Any(v => v?.State == conditions.State.ID) == false)
                    {
                        return false;
                    }
                }
            }
            // If any filters are configured, at least one must match the source. A null or empty
            // filter list applies no filter.
            if (conditions.FilterConditions != null &&
                conditions.FilterConditions.Any() &&
                !conditions.FilterConditions.Any(c => c?.SearchConditions?.IsMatch(source, true) == true))
            {
                return false;
            }
            return true;
        }

        protected static bool IsCreated(TriggerBasedRule rule, ObjVerEx source)
        {
            if (source == null || rule?.Trigger != Trigger.ObjectCreated)
            {
                return false;
            }
            // Later versions never count as creation, even for an ObjectCreated rule.
            if (source.IsFirstVersion != true)
            {
                return false;
            }
            return true;
        }

        protected static bool IsChangedState(TriggerBasedRule rule, ObjVerEx source)
        {
            if (source == null || rule?.Trigger != Trigger.ObjectChangedState) { return false; }
            if (rule.TriggerObj == null) { return false; }
            // This does not check which state is being entered, only that a state change is
            // happening.
            return source.IsEnteringState;
        }

        protected static bool IsEnteredState(TriggerBasedRule rule, ObjVerEx source)
        {
            if (source == null || rule?.Trigger == null) { return false; }
            // Only ObjectChangedState rules can pass; every other trigger type returns false.
            switch (rule.Trigger)
            {
                case Trigger.ObjectChangedState:
                    break;
                default:
                    return false;
            }
            if (rule.TriggerObj == null) { return false; }
            if (source.IsEnteringState == false)
            {
                return false;
            }
            // If the rule has no configured state, null never equals the source state, so the rule
            // never matches here.
            if (rule.TriggerObj.State?.ID != source.State)
            {
                return false;
            }
            return true;
        }

        protected static bool HasNewComment(TriggerBasedRule rule, ObjVerEx source)
        {
            // This checks only whether this version carries non-empty comment text. It does not
            // compare with the previous version.
            if (source == null || rule?.Trigger != Trigger.OnComment) { return false; }
            if (rule.TriggerObj == null) { return false; }
            string commentText = source.GetPropertyText(MFBuiltInPropertyDef.MFBuiltInPropertyDefComment);
            if (commentText == null)
            {
                return false;
            }
            return commentText.HasValue();
        }

        protected static bool MatchesMonitoredProperties(TriggerBasedRule rule, ObjVerEx source)
        {
            if (source == null || rule == null) { return false; }
            // Rules of other trigger types are not limited by monitored properties and always
            // pass.
            if (rule.Trigger != Trigger.ObjectChanged) { return true; }
            if (rule.MonitoredProperties?.Any() != true)
            {
                return true;
            }
            ObjVerEx previousObjVer = source.PreviousVersion;
            ObjVerEx currentObjVer = source;
            // Entries whose ID is unavailable are dropped before the comparison.
            IEnumerable<int> monitoredPropertyIDs = rule.MonitoredProperties?
                .Where(mp => mp != null && mp.IsIDAvailable)
                .Select(mp => mp.ID);
            // The previous version is compared with the source. The check passes when any
            // monitored property differs between them.
            return SearchHelpers.HasAnyPropertyChanged
              (
                  source1: previousObjVer,
                  source2: currentObjVer,
                  propIds: monitoredPropertyIDs
              );
        }
    }
}
