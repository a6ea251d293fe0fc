using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFilesAPI;
using Serilog.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.CalculatedProperties.Triggers;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Common.ExtMethods;
using Fenleno.ExtensionKit.VAF.Common.Functions;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.VAF.Config.CalculatedProperties;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.VAF.CalculatedProperties
{
    public class CalculatedPropertiesModule
        : TriggerBasedModule<Config.CalculatedProperties.Configuration, CalculatedPropertyRule, Config.Common.AdvancedModuleSettings>
    {
        public override ushort EventId => 8040;
        public override string Key => "CalculatedProperties";
        public override string Name => "Extended property calculations";
        public override string Description => "Define rules for advanced properties calculations.";

        public CalculatedPropertiesModule(MFiles.VAF.IApplicationLicense license, Config.Configuration config)
          : base(license, config)
        {
        }

        public sealed override Config.CalculatedProperties.Configuration GetConfigFromAppConfig(Config.Configuration appConfig)
        {
            if (appConfig == null)
                return null;
            return appConfig.CalculatedProperties;
            
        }

        /// <summary>
        /// This event handler will combine the delete update with a planned update for related objects.
        /// </summary>
        public void OnDeleteEventHandler(BackgroundOperationManager backgroundOperations, Vault vault, Config.CalculatedProperties.Configuration config, ObjVerEx source, int currentUserID)
        {
            if (!Enabled)
                return;

            // Related targets are collected before the background work is queued, while the
            // deleted object can still be searched and its parents resolved.
            var relatedObjects = this.GetRelatedRulesTargets(source);

            // With no background manager, nothing is scheduled and related objects are not
            // recalculated after the deletion.
            if (backgroundOperations != null)
            {
                backgroundOperations.RunOnce($"CalculatedProperties on {source.UniqueObjectID()} delete", () =>
                {
                    // Wait to ensure all dependency properties are up-to-date in Data tab.
                    System.Threading.Thread.Sleep(config?.AdvancedSettings?.TimeToWait ?? 5000);

                    foreach (var item in relatedObjects ?? new ObjVer[0])
                    {
                        // RunOnce and Scheduled rules are left out because a deletion is not one
                        // of their triggers. Rules are matched against the deleted source, not
                        // against each related object.
                        var matchingRules = config?.Rules?.Where(r => r != null && r.Trigger != Trigger.RunOnce && r.Trigger != Trigger.Scheduled && SourceMatches(r, source)).ToList()
                            ?? new List<CalculatedPropertyRule>();
                        // An empty rule list ends the whole background pass at once; the rule set
                        // does not depend on the item, so every later related object would get the
                        // same empty list.
                        if (!matchingRules.Any()) return;

                        //Execute the rules in the background.
                        ExecuteInBackground(item, vault, matchingRules);
                    }
                });
            }
        }

        protected override void ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, CalculatedPropertyRule rule, ExecutionContext executionContext, int currentUserID = -1)
        {
            using (LogContext.PushProperty("Rule", rule?.Name))
            using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (triggerObj == null || rule == null)
                    return;

                if (!Enabled)
                    return;

                // The match type is worked out once here and passed on, so the trigger is not
                // evaluated again when the rule runs.
                var matchType = GetMatchType(rule, triggerObj);
                if (matchType == TriggerMatchType.None)
                    return;

                // AsSystem runs the calculation right away with workflow changes not allowed.
                // NonTransactional hands it off to the extension method, passing the rule by name
                // and the match type already found. Any other context does nothing.
                if (executionContext == ExecutionContext.AsSystem)
                    ExecuteRule(triggerObj, vaultSearchResult, rule, matchType, currentUserID, false);
                else if (executionContext == ExecutionContext.NonTransactional)
                    ExecuteExtMethod("CalculatedPropertiesRule", new CalculatedPropertiesModuleExtMethodInput(rule.Name, triggerObj, vaultSearchResult, currentUserID, matchType), triggerObj.ObjID, triggerObj.Vault);
            }
         }

        protected override bool SourceMatches(TriggerBasedRule rule, ObjVerEx source)
        {
            if (rule == null || !rule.Enabled || source == null)
                return false;

            if (!(rule is CalculatedPropertyRule calculatedPropRule))
                return false;

            // Errors while matching are logged at verbose level and count as no match, so one
            // faulty rule cannot stop other rules from being checked.
            try
            {
                    return GetMatchType(calculatedPropRule, source) != TriggerMatchType.None;
            }
            catch (Exception e)
            {
                Serilog.Log.Verbose(e, "Error checking source for rule.");
            }

            return false;
        }

        private TriggerMatchType GetMatchType(CalculatedPropertyRule rule, ObjVerEx source)
        {
            try
            {
                //Look at trigger
                var trigger = TriggersFactory.CreateTrigger(rule);
                return trigger?.MatchesSource(rule, source) ?? TriggerMatchType.None;
            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e, $"Error checking trigger for rule. {e.Message}");
                return TriggerMatchType.None;
            }
        }

        /// <summary>
        /// Executes the rule on the specified trigger source object.
        /// </summary>
        /// <param name="triggerSource"></param>
        /// <param name="vaultSearchResult"></param>
        /// <param name="rule"></param>
        /// <param name="currentUserID"></param>
        /// <param name="workflowChangesAllowed"></param>
        public void ExecuteRule(ObjVerEx triggerSource, ObjVerEx vaultSearchResult, CalculatedPropertyRule rule, TriggerMatchType matchType, int currentUserID, bool workflowChangesAllowed)
        {
            //There are two cases for running a trigger based ruke:
            // 1) CalculateWhenTargetMatches = true this means that the rule fired becuase the target of the trigger switched to match
            //    the rule, in this case run the rule on the provided target.
            // 2) CalculateWhenTargetMatches = false this mean that the rule fired becuase it's related object switched to match the rule
            //    in this case we need to calculate the rule on the retaled object.
            if (matchType == TriggerMatchType.Parent)
            {
                CalculateWhenTargetMatched(rule, triggerSource, vaultSearchResult, currentUserID, workflowChangesAllowed);
            }
            else if (matchType == TriggerMatchType.Single)
            {
                CalculateWhenTargetMatched(rule, triggerSource, vaultSearchResult, currentUserID, workflowChangesAllowed);
            }
            else if (matchType == TriggerMatchType.Child)
            {
                CalculateWhenChildMatched(rule, triggerSource, vaultSearchResult);
            }
        }

        /// <summary>
        /// Gets the unique list of objects related to the provided source object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public IEnumerable<ObjVer> GetRelatedRulesTargets(ObjVerEx obj)
        {
            // Keyed by unique object ID, so a parent reached through several rules is recalculated
            // only once; a later rule's ObjVer replaces an earlier one.
            var targets = new Dictionary<string, ObjVer>();

            foreach (var rule in Config?.Rules ?? new CalculatedPropertyRule[0])
            {
                if (rule == null)
                    continue;

                IEnumerable<ObjVerEx> parents = null;

                // Get all parents
                try
                {
                    // Rules without a search give no parents here, so they never add targets after
                    // a deletion.
                    if (rule.Search != null && rule.Search.Any())
                    {
                        var vaultSearchResult = SearchHelpers.Find(rule.Search, rule.SearchSort, rule.SearchTimeout, obj);
                        parents = rule.GetParents(obj, vaultSearchResult);
                    }
                }
                catch (Exception e)
                {
                    Serilog.Log.Warning(e, "Error getting parents for rule and object {Obj}.", obj?.UniqueObjectID());
                }

                foreach (var parent in parents ?? new ObjVerEx[0])
                {
                    var parentUID = parent?.UniqueObjectID();
                    if (parentUID != null)
                        targets[parentUID] = parent.ObjVer;
                }
            }

            return targets.Values;
        }

        /// <summary>
        /// This function is called whent the properties on a child object change.
        /// It will determine the parent and then search for the parent object to 
        /// execute the rule on.
        /// </summary>
        /// <param name="rule">The rule that is firing.</param>
        /// <param name="child">The child object that is being changed.</param>
        /// <param name="vaultSearchResult">Vault search result on which child changed</param>
        /// <returns></returns>
        private bool CalculateWhenChildMatched(CalculatedPropertyRule rule, ObjVerEx child, ObjVerEx vaultSearchResult)
        {
            if (rule == null || !rule.Enabled)
                return false;

            IEnumerable<ObjVerEx> parents;

            try
            {
                parents = rule.GetParents(child, vaultSearchResult);
            }
            catch (Exception e)
            {
                // Unlike the delete path, a failure to resolve parents is rethrown here with the
                // rule name and child ID, rather than being logged and skipped.
                throw new Exception("Error getting targets for rule " + rule.Name + " and child " + (child?.UniqueObjectID()) + ".", e);
            }

            if (parents == null)
                return false;

            var success = false;
            foreach (var parent in parents)
                success = Calculate(rule, parent, vaultSearchResult, -1, true) || success;
            return success;
        }

        /// <summary> 
        /// This function is called when the properties on the trigger source object change.
        /// This allows it to calculate the properties directly.
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="target"></param>
        /// <param name="vaultSearchResult"></param>
        /// <param name="currUser"></param>
        /// <param name="workflowChangesAllowed"></param>
        /// <returns></returns>
        private bool CalculateWhenTargetMatched(CalculatedPropertyRule rule, ObjVerEx target, ObjVerEx vaultSearchResult, int currUser, bool workflowChangesAllowed)
        {
            if (rule == null || !rule.Enabled)
                return false;

            return Calculate(rule, target, vaultSearchResult, currUser, workflowChangesAllowed);
        }

        private bool Calculate(CalculatedPropertyRule rule, ObjVerEx target, ObjVerEx vaultSearchResult, int currUser, bool workflowChangesAllowed)
        {
            using (LogContext.PushProperty("Rule", rule?.Name))
            using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (rule == null)
                    return false;

                // Get the mapped property
                var objWithSpecifiedProperty = target;
                // With VaultSearch, the search result rather than the target is both read from and
                // written to. It can be null, and then nothing is calculated.
                if (rule.ParentType == ExecuteOn.VaultSearch)
                    objWithSpecifiedProperty = vaultSearchResult;

                if (objWithSpecifiedProperty == null)
                    return false;

                IEnumerable<ObjVerEx> children = null;
                // When children cannot be fetched, the calculation still goes ahead with null
                // children instead of being skipped.
                try
                {
                    // Get the children
                    children = rule.GetChildren(objWithSpecifiedProperty);
                }
                catch (Exception e)
                {
                    Serilog.Log.Warning(e, "Error getting children for rule and target {Obj}.", objWithSpecifiedProperty.UniqueObjectID());
                }

                // Get source properties/calculation values
                var sourceProps = rule.GetCalculationProperties(objWithSpecifiedProperty, children)?.ToList() ?? new List<PropertyValue>();

                // Check if the rule should run with empty calculated values
                if (rule.Update == UpdateOptions.OnlyWhenSourceNotEmpty)
                {
                    // All() is true for an empty list, so a rule with no source properties at all
                    // is also skipped under this option.
                    if (sourceProps.All(p => p.IsEmpty()))
                    {
                        Serilog.Log.Verbose("Rule hasn't changed object {Obj}. Calculated value is empty.", objWithSpecifiedProperty.UniqueObjectID());
                        return false;
                    }
                }

                var calcProp = rule.GetCalculatedPropDef(objWithSpecifiedProperty.Vault);
                // Only the first calculation property definition is passed to the function, even
                // when several are configured.
                var calculationPropertyDefinition = rule.GetCalculationPropDefs(objWithSpecifiedProperty.Vault)?.FirstOrDefault();
                PropertyValue existingValue;

                // A missing calculated property or missing value becomes an empty PropertyValue,
                // so the OnlyWhenTargetEmpty check treats it as empty and lets the rule run.
                if (calcProp == null)
                    existingValue = new PropertyValue();
                else
                {
                    existingValue = objWithSpecifiedProperty.GetProperty(calcProp.ID);

                    if (existingValue == null)
                        existingValue = new PropertyValue();
                }

                //Get existing value
                if (rule.Update == UpdateOptions.OnlyWhenTargetEmpty)
                {
                    if (!existingValue.IsEmpty())
                    {
                        Serilog.Log.Verbose("Rule hasn't changed object {Obj}. Existing value is not empty.", objWithSpecifiedProperty.UniqueObjectID());
                        return false;
                    }
                }

                // Get the function
                var function = rule.GetFunction(objWithSpecifiedProperty.Vault);
                //Get result
                var calc = function?.Calculate(sourceProps?.Select(p => p?.TypedValue), calculationPropertyDefinition, calcProp, objWithSpecifiedProperty.Vault);

                

                //Change data
                return UpdatePropertyOnObjectIfChanged(rule, objWithSpecifiedProperty, calc, currUser, workflowChangesAllowed);
            }
        }
    }
}
