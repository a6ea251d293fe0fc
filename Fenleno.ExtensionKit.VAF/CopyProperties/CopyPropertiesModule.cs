/*
 * Applies copy-properties rules to a triggering object: it decides whether the object matches a
 * rule as source or as target, resolves the other side, and writes mapped property values onto the
 * target objects. The protected ExecuteRule finds the match type through a trigger from
 * TriggersFactory. It then resolves the source and targets and either runs the public ExecuteRule
 * at once or hands the work to the "CopyPropertiesRule" extension method. The public ExecuteRule
 * picks the objects to update from the rule's mode. UpdateTargetObject builds one value per
 * mapping, keeps only those the mapping approves, and writes them in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration;
using MFilesAPI;
using MFiles.VAF.Common;
using ObjectExtensions = Fenleno.VAF.Helpers.Extensions.ObjectExtensions;
using Serilog.Context;
using Serilog;
using Fenleno.ExtensionKit.VAF.Config;
using MFiles.VAF;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.CopyProperties;
using Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.ExtMethods;
using Fenleno.ExtensionKit.VAF.CopyProperties.Triggers;
using PropertyExtensions = Fenleno.VAF.Helpers.Extensions.PropertyExtensions;

namespace Fenleno.ExtensionKit.VAF.CopyProperties
{
    /// <summary>
    /// Module for copying property values between objects.
    /// </summary>
    public class CopyPropertiesModule : TriggerBasedModule<Config.CopyProperties.Configuration, CopyPropertiesRule, AdvancedModuleSettings>
    {
        /// <inheritdoc/>
        public override ushort EventId => 8030;

        public override string Key => "CopyProperties";

        public override string Name => "Extended property operations";

        public override string Description => "Define rules for advanced properties operations.";

        public CopyPropertiesModule(IApplicationLicense license, Fenleno.ExtensionKit.VAF.Config.Configuration config)
            : base(license, config)
        {
        }

        public sealed override Config.CopyProperties.Configuration GetConfigFromAppConfig(Fenleno.ExtensionKit.VAF.Config.Configuration appConfig)
        {
            // A null application configuration yields null rather than throwing.
            return appConfig?.CopyProperties;
        }

        protected override void ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearch, CopyPropertiesRule rule, ExecutionContext executionContext, int currentUserID = -1)
        {
            // The using declarations keep the Rule and BusinessCritical log properties in place
            // until the method returns, so they are attached to every log event here, including
            // the early returns.
            using var ruleNameContext = LogContext.PushProperty("Rule", rule?.Name);
            using var businessCriticalContext = LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            if (triggerObj is null || rule is null || !rule.Enabled)
            {
                return;
            }

            // Trigger errors are caught inside GetMatchType and come back as None, so a faulty
            // trigger ends in a silent return here rather than an exception.
            var matchType = GetMatchType(rule, triggerObj);

            if (matchType == TriggerMatchType.None)
            {
                return;
            }

            // For a Target match the source can come back null when the rule cannot resolve it
            // from the host; that case stops here.
            GetSourceAndTargets(triggerObj, rule, matchType, out var source, out var targets);

            if (source is null)
            {
                return;
            }

            Serilog.Log.Debug("Source object {Obj} matches rule.", source.UniqueObjectID());
            
            // Only the Uninitialized and NonTransactional contexts do any work; any other context
            // returns without copying.
            if (executionContext == ExecutionContext.Uninitialized)
            {
                // Runs inline with workflow changes disallowed.
                ExecuteRule(rule, source, vaultSearch, targets, currentUserID, false);
            }
            else if (executionContext == ExecutionContext.NonTransactional)
            {
                // The input carries the rule name rather than the rule object, together with the
                // resolved source, vault-search object, user ID and targets; the call is made
                // against the source's ObjID and vault.
                this.ExecuteExtMethod(
                        "CopyPropertiesRule",
                        new CopyPropertiesModuleExtMethodInput(rule.Name, source, vaultSearch, currentUserID, targets),
                        source.ObjID,
                        source.Vault);
            }
        }

        protected override bool SourceMatches(TriggerBasedRule rule, ObjVerEx source)
        {
            // Pre-check.
            if (rule is null || !rule.Enabled || source is null || !(rule is CopyPropertiesRule copyPropertiesRule))
            {
                return false;
            }

            // Unlike GetMatchType, which logs trigger failures as warnings, this path logs any
            // failure only at Verbose and reports no match.
            try
            {
                return GetMatchType(copyPropertiesRule, source) != TriggerMatchType.None;
            }
            catch (Exception e)
            {
                // This can happen if references fail to resolve in event handlers.
                // This is OK, these will be retried.
                Serilog.Log.Verbose(e, "Error checking source for rule.");
            }

            return false;
        }

        /// <summary>
        /// Gets the type of the match of for a trigger.
        /// </summary>
        private TriggerMatchType GetMatchType(CopyPropertiesRule rule, ObjVerEx source)
        {
            try
            {
                // When no trigger is created for the rule, the null-conditional gives a null
                // nullable, and GetValueOrDefault turns it into the enum's default (zero) value.
                return (TriggersFactory.CreateTrigger(rule)?.MatchesSource(rule, source)).GetValueOrDefault();
            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e, "Error checking trigger for rule.");
                return TriggerMatchType.None;
            }
        }

        /// <summary>
        /// Both outputs start as null, so a match type other than Source or Target leaves the
        /// caller with a null source and no work.
        /// </summary>
        private void GetSourceAndTargets(ObjVerEx host, CopyPropertiesRule rule, TriggerMatchType matchType, out ObjVerEx source, out ObjVerEx[] targets)
        {
            source = null;
            targets = null;

            if (matchType == TriggerMatchType.Source)
            {
                source = host;

                // Get all target objects relative to the source object.
                targets = GetTargets(source, rule)?.ToArray();
            }

            if (matchType == TriggerMatchType.Target)
            {
                // On a Target match the host is the only target, and the source is derived from it
                // by the rule.
                source = rule?.GetSource(host);
                targets = new[] { host };

                if (!(source is null))
                    Serilog.Log.Verbose("Target object {Obj} matches rule.", host?.UniqueObjectID());
            }
        }

        private IEnumerable<ObjVerEx> GetTargets(ObjVerEx host, CopyPropertiesRule rule)
        {
            if (rule is null || !rule.Enabled || host is null || rule.TargetObj is null)
            {
                return null;
            }

            // If rule.GetTargets throws, this empty list is returned, so the caller sees no
            // targets rather than null.
            var targets = new List<ObjVerEx>();
            try
            {
                targets = rule.GetTargets(host);
            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e, "Error fetching target objects using for rule on source object {Obj}.", host.UniqueObjectID());
            }
            // A null result from rule.GetTargets is logged as zero targets.
            Serilog.Log.Verbose("Source object {Obj} matches {MatchedCount} targets for rule.", host.UniqueObjectID(), targets?.Count ?? 0);
            return targets;
        }

        /// <summary>
        /// Executes the copy properties rule.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="source">The object.</param>
        public void ExecuteRule(CopyPropertiesRule rule, ObjVerEx source, ObjVerEx vaultSearch, IEnumerable<ObjVerEx> targets, int userID, bool workflowChangesAllowed)
        {
            using var ruleNameContext = LogContext.PushProperty("Rule", rule?.Name);
            using var businessCriticalContext = LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            if (rule is null)
            {
                return;
            }

            // OnSourceObject writes back onto the source itself using rule.Mappings and ignores
            // targets. Every other mode, including unknown values, updates each target with the
            // target mappings.
            switch (rule.Mode)
            {
                // Mode 1.  via on source object
                case CopyMode.OnSourceObject:
                    UpdateTargetObject(source, source, vaultSearch, rule.Mappings, rule, userID, workflowChangesAllowed);
                    break;
                // Mode 2.  via seperate obj
                case CopyMode.SeperateObj:
                // Mode 3.  via child obj
                case CopyMode.ViaChildObj:
                default:
                    {
                        // A null target sequence is treated as empty.
                        foreach (var obj in targets ?? new ObjVerEx[0])
                        {
                            UpdateTargetObject(source, obj, vaultSearch, rule?.TargetObj?.Mappings, rule, userID, workflowChangesAllowed);
                        }
                        break;
                    }
            }

        }

        private void UpdateTargetObject(ObjVerEx host, ObjVerEx target, ObjVerEx vaultSearch, IEnumerable<PropertySetterWithUpdateBehavior> mappings, CopyPropertiesRule rule, int userID, bool workflowChangesAllowed)
        {
            if (target is null || host is null)
            {
                return;
            }

            var propsToUpdate = new List<PropertyValue>();

            // A null mapping produces a null value through the null-conditional call, and
            // ShouldUpdateProperty returns false for it, so it is skipped.
            foreach (var mapping in mappings ?? new List<PropertySetterWithUpdateBehavior>())
            {
                var valueSource = host;
                // Mappings marked VaultSearch read from the vault-search object instead of the
                // source; every other mapping reads from the host.
                if (mapping != null && mapping.ValueFrom == ValueFrom.VaultSearch)
                {
                    valueSource = vaultSearch;
                }

                // Get the new property value based on the mapping.
                var newPropVal = mapping?.CreatePropertyValue(valueSource, target);

                // Check if we should update this property value on the target object based on configured property behavior.
                if (ShouldUpdateProperty(mapping, target, newPropVal))
                {
                    propsToUpdate.Add(newPropVal);
                }
            }

            // Every accepted value for this target goes into a single call, and the list may be
            // empty when no mapping applied.
            UpdatePropertiesOnObjectIfChanged(rule, target, propsToUpdate, null, userID, workflowChangesAllowed);
        }

        private bool ShouldUpdateProperty(PropertySetterWithUpdateBehavior mapping, ObjVerEx obj, PropertyValue newPropVal)
        {
            try
            {
                return mapping?.ShouldPropertyBeUpdated(obj, newPropVal) ?? false;
            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e, "Error checking if property {Prop} on target object {Obj} should be updated.", mapping?.Property, obj.UniqueObjectID());
                // A failing check leads to the property being included in the update rather than
                // dropped.
                return true;
            }
        }
    }
}
