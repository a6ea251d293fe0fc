using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.Triggers
{
    /// <summary>
    /// Abstract implementation modeling the configuration needed to activate an <see cref="ObjTrigger"/> object.
    /// </summary>
    public abstract class ObjTrigger : ITrigger
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Changes that touch only these property IDs are not counted by HasAnyPropertyChanged.
        /// </summary>
        private static readonly int[] StandardProperties = {
            100, 20, 21, 22, 40, 23, 24, 25, 30, 31, 32, 89, 101, 29
        };

        /// <inheritdoc />
        public virtual bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            // A null rule counts as disabled.
            if (rule?.Enabled != true)
            {
                
                return false;
            }

            return MatchesObjConditions(rule.TriggerObj, source);
        }

        /// <inheritdoc />
        /// <summary>The latest version of the object "type:id" recorded for the rule, and whether it matches the rule's source.</summary>
        public virtual (ObjVerEx obj, bool matches) GetObjVerFromIDOnVault(TriggerBasedRule rule, Vault vault, string objectType, int id)
        {
            var obj = new ObjVerEx(vault, Convert.ToInt32(objectType), id);
            return (obj, MatchesSource(rule, obj));
        }

        /// <summary>The objects the rule's trigger object search finds (none when it is not set).</summary>
        public virtual IEnumerable<(ObjVerEx obj, bool matches)> GetSourceObjectsMatchingVaultSearch(TriggerBasedRule rule, Vault vault)
            => (rule?.TriggerObj?.Find(vault, 0) ?? new HashSet<ObjVerEx>()).Select(o => (o, true));

        public virtual bool MatchesVaultSearch(TriggerBasedRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult)
        {
            // Preset the search result
            vaultSearchResult = null;

            if (rule?.Enabled != true)
            {
                return false;
            }

            return GetVaultSearchResult(rule, source, out vaultSearchResult);
        }

        /// <summary>
        /// Will perform the vault search operation and return the result if any.
        /// </summary>
        /// <param name="rule">The configured rule.</param>
        /// <param name="source">The source .</param>
        /// <param name="result"></param>
        /// <returns></returns>
        protected static bool GetVaultSearchResult(TriggerBasedRule rule, ObjVerEx source, out ObjVerEx result)
        {
            result = null;

            // A null rule, a null object or a rule not enabled yields false, and the result stays
            // null.
            if (rule == null || source == null || rule.Enabled != true)
            {
                return false;
            }

            // If no search is configured, return result
            if (rule.Search == null || !rule.Search.Any())
            {
                // A rule without searches counts as matched, and the result stays null, so callers
                // must allow a null related object on success.
                return true;
            }

            // Searches are tried in configured order, and the first one that finds a match
            // supplies the result; null entries are skipped.
            foreach (var vaultSearch in rule.Search)
            {
                if (vaultSearch == null) continue;
                
                // Sort order and timeout come from the rule and are shared by all of its searches.
                if (vaultSearch.IsVaultSearchResultMatched(source, rule.SearchSort, rule.SearchTimeout, out result))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Will wrap all conditions into a single method to keep things tidy.
        /// </summary>
        /// <param name="conditions">The conditions configured.</param>
        /// <param name="source">The source object to compare against.</param>
        /// <returns><see cref="Boolean.True"/> in case it mathes, otherwise <see cref="Boolean.False"/>.</returns>
        protected static bool MatchesObjConditions(TriggerSourceObj conditions, ObjVerEx source)
        {
            // A null object never matches, even when no conditions are configured.
            if (source == null)
            {
                return false;
            }
            
            if (conditions == null)
            {
                // A rule without source conditions matches any non-null object.
                return true;
            }

            // The checks run in a fixed order and stop at the first failure: type, class,
            // workflow, state, filters, dynamic filters. The type is always checked on the current
            // version, whatever LookIn is set to.
            if (conditions.ObjType != null && conditions.ObjType.ID != source.Type)
            {
                // No match
                Logger.Trace("Object {Obj}, version {Obj} is not of type {ObjTypeCondition}.",
                    source.TryGetObjIDString(), source.TryGetObjVerString(), conditions.ObjType.ID);
                return false;
            }
            
            if (!MatchesClassCondition(conditions, source))
            {
                return false;
            }

            if (!MatchesWorkflowCondition(conditions, source))
            {
                return false;
            }

            if (!MatchesStateCondition(conditions, source))
            {
                return false;
            }

            if (!MatchesFilterConditions(conditions, source))
            {
                return false;
            }

            if (!MatchesDynamicFilterConditions(conditions, source))
            {
                return false;
            }
            
            // This object matches the configured conditions.
            Logger.Trace("Object {Obj}, version {ObjVer} matches configured conditions.",
                source.TryGetObjIDString());
            return true;
        }

        private static bool MatchesDynamicFilterConditions(TriggerSourceObj conditions, ObjVerEx source)
        {
            if (conditions.DynamicFilterConditions != null && conditions.DynamicFilterConditions.Any())
            {
                // With AllObjVersions, each condition is checked on its own against the history.
                // The class, state and filter matches may therefore come from different versions,
                // and no single version has to meet them all.
                if (conditions.LookIn == LookIn.LatestObjVersion)
                {
                    // Only check the current object if configured.
                    if (!conditions.DynamicFilterConditions.Any(c =>
                    {
                        if (c == null)
                        {
                            return false;
                        }

                        return c.Matches(source);
                    }))
                    {
                        // No need to continue in this case - we would ignore the result anyway.
                        Logger.Trace("Object {Obj}, version {Obj} does not match any search filters.",
                            source.TryGetObjIDString(), source.TryGetObjVerString());
                        return false;
                    }
                }
                else if (conditions.LookIn == LookIn.AllObjVersions)
                {
                    // Check all object versions
                    var objectHistory = source.TryLoadFullHistory();

                    // Do we have history?
                    var objVerHistory = objectHistory != null ? objectHistory.ToList() : null;

                    // In any case we need an empty lists if not included
                    if (objVerHistory == null)
                    {
                        // If no history can be loaded, the list stays empty, no version can match,
                        // and the condition fails rather than being skipped.
                        objVerHistory = new List<ObjVerEx>();
                    }

                    // If we really have objver history, check for matches
                    if (!objVerHistory.Where(v => v != null).Any(v => conditions.DynamicFilterConditions.Any(c =>
                    {
                        if (c == null)
                        {
                            return false;
                        }

                        return c.Matches(v);
                    })))
                    {
                        // No need to continue in this case - we would ignore the result anyway.
                        Logger.Trace("Object {Obj} has never matched any search filter.",
                            source.TryGetObjIDString(), source.TryGetObjVerString());
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool MatchesFilterConditions(TriggerSourceObj conditions, ObjVerEx source)
        {
            if (conditions.FilterConditions != null && conditions.FilterConditions.Any())
            {
                // LookIn values other than CurrentObjVersion and AllObjVersions fall through both
                // branches, and the filters then count as matched.
                if (conditions.LookIn == LookIn.LatestObjVersion)
                {
                    // Only check the current object if configured.
                    if (!conditions.FilterConditions.Any(c =>
                    {
                        // A filter with no search conditions never matches, and any one matching
                        // filter is enough.
                        return c?.SearchConditions?.IsMatch(source) == true;
                    }))
                    {
                        // No need to continue in this case - we would ignore the result anyway.
                        Logger.Trace("Object {Obj}, version {Obj} does not match any search filters.",
                            source.TryGetObjIDString(), source.TryGetObjVerString());
                        return false;
                    }
                }
                else if (conditions.LookIn == LookIn.AllObjVersions)
                {
                    // Check all object versions
                    var objectHistory = source.TryLoadFullHistory();

                    // Do we have history?
                    var objVerHistory = objectHistory != null ? objectHistory.ToList() : null;

                    // In any case we need an empty lists if not included
                    if (objVerHistory == null)
                    {
                        objVerHistory = new List<ObjVerEx>();
                    }

                    // If we really have objver history, check for matches
                    if (!objVerHistory.Where(v => v != null).Any(v => conditions.FilterConditions.Any(c =>
                    {
                        return c?.SearchConditions?.IsMatch(v) == true;
                    })))
                    {
                        // No need to continue in this case - we would ignore the result anyway.
                        Logger.Trace("Object {Obj} has never matched any search filter.",
                            source.TryGetObjIDString(), source.TryGetObjVerString());
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool MatchesStateCondition(TriggerSourceObj conditions, ObjVerEx source)
        {
            if (conditions.State == null)
            {
                return true;
            }

            // This current-version check applies only under CurrentObjVersion; under
            // AllObjVersions the state may have been reached in any version, including the current
            // one.
            if (conditions.LookIn == LookIn.LatestObjVersion && conditions.State.ID != source.State)
            {
                // No match
                Logger.Trace("Object {Obj}, version {Obj} is not in workflow state {ObjWorkflowStateCondition}.",
                    source.TryGetObjIDString(), source.TryGetObjVerString(), conditions.State.ID);
                return false;
            }

            if (conditions.LookIn == LookIn.AllObjVersions)
            {
                // Check all object versions
                var objectHistory = source.TryLoadFullHistory();

                // Do we have history?
                var objVerHistory = objectHistory != null ? objectHistory.ToList() : null;

                // In any case we need an empty lists if not included
                if (objVerHistory == null)
                {
                    objVerHistory = new List<ObjVerEx>();
                }

                if (conditions.State != null)
                {
                    // Check the state
                    if (!objVerHistory.Any(v => v != null && v.State == conditions.State.ID))
                    {
                        // No match
                        Logger.Trace("Object {Obj} has never been in workflow state {ObjWorkflowStateCondition}.",
                            source.TryGetObjIDString(), conditions.State.ID);
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool MatchesWorkflowCondition(TriggerSourceObj conditions, ObjVerEx source)
        {
            if (conditions.Workflow == null)
            {
                return true;
            }

            if (conditions.LookIn == LookIn.LatestObjVersion && conditions.Workflow.ID != source.Workflow)
            {
                // No match
                Logger.Trace("Object {Obj}, version {Obj} is not in workflow {ObjWorkflowCondition}.",
                    source.TryGetObjIDString(), source.TryGetObjVerString(), conditions.Workflow.ID);
                return false;
            }

            if (conditions.LookIn == LookIn.AllObjVersions)
            {
                // Check all object versions
                var objectHistory = source.TryLoadFullHistory();

                // Do we have history?
                var objVerHistory = objectHistory != null ? objectHistory.ToList() : null;

                // In any case we need an empty lists if not included
                if (objVerHistory == null)
                {
                    objVerHistory = new List<ObjVerEx>();
                }

                if (conditions.Workflow != null)
                {
                    // Look for workflow match
                    if (!objVerHistory.Any(v => v?.Workflow == conditions.Workflow.ID))
                    {
                        // No match
                        Logger.Trace("Object {Obj} has never been in workflow {ObjWorkflowCondition}.",
                            source.TryGetObjIDString(), conditions.Workflow.ID);
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool MatchesClassCondition(TriggerSourceObj conditions, ObjVerEx source)
        {
            if (conditions.Class == null)
            {
                return true;
            }

            if (conditions.LookIn == LookIn.LatestObjVersion && conditions.Class.ID != source.Class)
            {
                // No match
                Logger.Trace("Object {Obj}, version {Obj} is not of class {ObjTypeCondition}.",
                    source.TryGetObjIDString(), source.TryGetObjVerString(), conditions.Class.ID);
                return false;
            }

            if (conditions.LookIn == LookIn.AllObjVersions)
            {
                // Check all object versions
                var objectHistory = source.TryLoadFullHistory();

                // Do we have history?
                var objVerHistory = objectHistory != null ? objectHistory.ToList() : null;

                // In any case we need an empty lists if not included
                if (objVerHistory == null)
                {
                    objVerHistory = new List<ObjVerEx>();
                }

                if (conditions.Class != null)
                {
                    // Look for class match
                    if (!objVerHistory.Any(v => v?.Class == conditions.Class.ID))
                    {
                        // No match
                        Logger.Trace("Object {Obj} has never been of class {ObjTypeCondition}.",
                            source.TryGetObjIDString(), conditions.Class.ID);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks to see if the object has just been created.
        /// </summary>
        /// <param name="rule">The configured rule</param>
        /// <param name="source">The object</param>
        /// <returns>True if the object is the first version of the object</returns>
        protected static bool IsCreated(TriggerBasedRule rule, ObjVerEx source)
        {
            if (source == null || rule == null)
            {
                return false;
            }

            if (rule.Trigger != Trigger.ObjectCreated)
            {
                return false;
            }

            // Due to the limitations in objects of the event handler, we cannot use standard methods like IsCheckIn etc.
            // As a workaround, we can check if the object is the first version of the object.
            if (source.IsFirstVersion)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks to see if the object has changed state
        /// </summary>
        /// <param name="rule">The configured rule</param>
        /// <param name="source">The object</param>
        /// <returns>True if the entering state is valid, otherwise false</returns>
        protected static bool HasChangedState(TriggerBasedRule rule, ObjVerEx source)
        {
            if (source == null || rule == null)
            {
                return false;
            }

            if (rule.Trigger != Trigger.ObjectChangedState)
            {
                return false;
            }

            if (rule.TriggerObj == null)
            {
                return false;
            }

            // Any state entry counts here, whatever the state. TriggerObj is required to be set
            // but is not compared.
            return source.IsEnteringState;
        }

        /// <summary>
        /// Checks to see if the object has entered a configured state.
        /// </summary>
        /// <param name="rule">The configured rule</param>
        /// <param name="source">The object</param>
        /// <returns>True if the object is entering the configured states, otherwise false</returns>
        protected static bool HasEnteredState(TriggerBasedRule rule, ObjVerEx source)
        {
            if (source == null || rule == null)
            {
                return false;
            }

            if (rule.Trigger != Trigger.ObjectEnteredState)
            {
                return false;
            }

            // Now, we do not necessarily have a trigger object.
            if (rule.TriggerObj == null)
            {
                // The entered state is taken from the trigger object, so a rule without one cannot
                // fire.
                return false;
            }

            // Only check states
            if (!source.IsEnteringState)
            {
                return false;
            }

            // Check state
            if (rule.TriggerObj.State?.ID != source.State)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks to see if the object has left a configured state.
        /// </summary>
        /// <remarks>
        /// An object has "left" a state if a state transition has occurred, and the previous state is
        /// equal to the monitored state. 
        /// </remarks>
        /// <param name="rule">The configured rule</param>
        /// <param name="source">The object</param>
        /// <returns>True if the object has left the configured state, otherwise false</returns>
        protected static bool HasLeftState(TriggerBasedRule rule, ObjVerEx source)
        {
            if (source == null || rule == null)
            {
                return false;
            }

            if (rule.Trigger != Trigger.ObjectLeftState)
            {
                return false;
            }

            // The object has just left a state if there is a transition
            if (!source.IsEnteringState)
            {
                return false;
            }

            // A monitored workflow state is required and must be met
            if (rule.MonitoredWorkflowState == null)
            {
                // Without a monitored workflow state there is nothing to have left, so this
                // trigger cannot fire.
                return false;
            }

            if (MatchesLeftStateObjConditions(rule.MonitoredWorkflowState, source) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks to see if the objects match the monitored workflow state condition when it left a state.
        /// </summary>
        /// <param name="conditions">The configured conditions</param>
        /// <param name="source">The object</param>
        /// <returns>True if there is a match, otherwise false</returns>
        protected static bool MatchesLeftStateObjConditions(WorkflowStateCondition conditions, ObjVerEx source)
        {
            // Type and class are compared with the current version only.
            if (conditions.ObjType != null && conditions.ObjType.ID != source.Type)
            {
                // No match
                Logger.Trace("Object {Obj}, version {Obj} is not of type {ObjTypeCondition}.",
                    source.TryGetObjIDString(), source.TryGetObjVerString(), conditions.ObjType.ID);
                return false;
            }

            if (conditions.Class != null && conditions.Class.ID != source.Class)
            {
                // No match
                Logger.Trace("Object {Obj}, version {Obj} is not in class {ClassCondition}.",
                    source.TryGetObjIDString(), source.TryGetObjVerString(), conditions.Class.ID);
                return false;
            }

            // The "left state" condition is checked against the previous object version,
            // i.e. where the object was before the trigger occurred.
            var matchesStateCondition = false;
            var matchesWorkflowCondition = false;

            // We check the workflow and the state of the previous version
            var workflowState = conditions.State;
            
            // The workflow is compared with the current version but the state with the previous
            // version, so this matches an object that stayed in the monitored workflow and was in
            // the monitored state just before this transition.
            if (conditions.Workflow?.ID == source.Workflow)
            {
                matchesWorkflowCondition = true;

                // A first version has no previous version, so it can never count as having left a
                // state, and a condition without a state never matches.
                if (workflowState != null && source.PreviousVersion != null && workflowState.ID == source.PreviousVersion.State)
                {
                    matchesStateCondition = true;
                }
            }

            if (!matchesWorkflowCondition || !matchesStateCondition)
            {
                return false;
            }

            // The filters and dynamic filters below are evaluated against the current version, not
            // the previous one the state was read from.
            if (!MatchesSearchFilterConditions(conditions.FilterConditions, source))
            {
                return false;
            }

            if (!MatchesDynamicSearchFilterConditions(conditions.DynamicFilterConditions, source))
            {
                return false;
            }

            Logger.Trace("Object {Obj}, version {ObjVer} matches configured conditions.",
                source.TryGetObjIDString());
            return true;
        }

        private static bool MatchesDynamicSearchFilterConditions(IEnumerable<PropertyConditionExt> dynamicFilterConditions, ObjVerEx source)
        {
            if (dynamicFilterConditions != null && dynamicFilterConditions.Any())
            {
                // Check the current object version
                if (!dynamicFilterConditions.Any(c =>
                    {
                        if (c == null)
                        {
                            return false;
                        }

                        return c.Matches(source);
                    }))
                {
                    // No need to continue in this case - we would ignore the result anyway.
                    Logger.Trace("Object {Obj}, version {Obj} does not match any search filters.",
                        source.TryGetObjIDString(), source.TryGetObjVerString());
                    return false;
                }
            }

            return true;
        }
        
        private static bool MatchesSearchFilterConditions(IEnumerable<Filter> filterConditions, ObjVerEx source)
        {
            if (filterConditions != null && filterConditions.Any())
            {
                // Check the current object version
                if (!filterConditions.Any(c =>
                    {
                        return c?.SearchConditions?.IsMatch(source) == true;
                    }))
                {
                    // No need to continue in this case - we would ignore the result anyway.
                    Logger.Trace("Object {Obj}, version {Obj} does not match any search filters.",
                        source.TryGetObjIDString(), source.TryGetObjVerString());
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks to see if a comment was added on check-in.
        /// </summary>
        /// <param name="rule">The configured rule</param>
        /// <param name="source">The object</param>
        /// <returns>True if there is a new comment, otherwise false</returns>
        protected static bool HasNewComment(TriggerBasedRule rule, ObjVerEx source)
        {
            if (source == null || rule == null)
            {
                return false;
            }

            // Comments are specific for this rule
            if (rule.Trigger != Trigger.OnComment)
            {
                return false;
            }
            
            // Comment triggers require a trigger object even though it is not compared here.
            if (rule.TriggerObj == null)
            {
                return false;
            }
            
            var comment = source.GetPropertyText(MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionComment);
            // A missing version comment never fires the trigger.
            if (comment == null)
            {
                return false;
            }

            // Only a comment with a value counts, judged by HasValue, so a comment without one
            // does not fire.
            if (!string.IsNullOrEmpty(comment))
            {
                // We have a comment
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks to see if any changed property was a monitored property
        /// </summary>
        /// <param name="rule">The configured rule</param>
        /// <param name="source">The object</param>
        /// <returns>True if there is a match, otherwise false</returns>
        protected static bool MatchesMonitoredProperties(TriggerBasedRule rule, ObjVerEx source)
        {
            if (source == null || rule == null)
            {
                return false;
            }

            // Monitored properties only restrict these triggers
            if (rule.Trigger != Trigger.ObjectChanged && rule.Trigger != Trigger.ObjectMetadataChanged)
            {
                // Other triggers are not restricted by monitored properties, so true is returned
                // and this check can be AND-ed with the others.
                return true;
            }

            // It means we have to check availability of metadata properties, if any monitored are defined.
            if (rule.MonitoredProperties == null || rule.MonitoredProperties.Any() == false)
            {
                // With no monitored properties configured, any change of the two triggers above
                // qualifies.
                return true;
            }

            // It means we have to check availability of metadata properties, if any monitored are defined.
            return rule.MonitoredProperties.Any(mp => mp != null && mp.Matches(source));
        }

        /// <summary>
        /// Checks to see if any property has changed.
        /// </summary>
        /// <param name="rule">The configured rule</param>
        /// <param name="source">The object</param>
        /// <returns>True if there is a match, otherwise false</returns>
        protected static bool HasAnyPropertyChanged(TriggerBasedRule rule, ObjVerEx source)
        {
            if (source == null || rule == null || rule.Trigger != Trigger.ObjectChanged)
            {
                return false;
            }

            // Without a previous version, everything counts as changed.
            if (source.PreviousVersion == null)
            {
                // With no previous version to compare against, such as on a first version, every
                // property counts as changed.
                return true;
            }

            var changedProperties = source.GetChangedProperties(source.PreviousVersion);
            // If nothing differs from the previous version, the trigger does not fire.
            if (!changedProperties.Any())
            {
                return false;
            }

            // Special case - these standard properties should not be regarded as changed on purpose.
            foreach (var changedProperty in changedProperties)
            {
                // The method returns true as soon as one changed property is outside the list. For
                // example, changes to {21, 1050} give true because of 1050, while changes to {21,
                // 25} give false.
                if (StandardProperties == null || !StandardProperties.Contains(changedProperty))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
