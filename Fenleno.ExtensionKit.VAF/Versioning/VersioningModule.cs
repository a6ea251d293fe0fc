/*
 * Runs versioning rules when the base module's triggers fire. For an enabled rule, the
 * transactional path applies it directly, while the non-transactional path passes the rule name,
 * objects and user ID to an extension method through ExecuteExtMethod. Applying a rule picks the
 * trigger object or the vault search result as host, runs each configured action in order on a
 * copy of its properties, and keeps only values that differ from what the copy holds. The base
 * module's update is called only when something changed or was deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFilesAPI;
using Serilog.Context;
using Fenleno.ExtensionKit.VAF.Common.ExtMethods;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Versioning;
using Fenleno.ExtensionKit.VAF.Versioning.Actions;

namespace Fenleno.ExtensionKit.VAF.Versioning
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class VersioningModule : TriggerBasedModule<Config.Versioning.Configuration, VersioningRule, AdvancedModuleSettings>
    {
        public override ushort EventId => 8110;
        public override string Key => "Versioning";
        public override string Name => "Extended versioning";
        public override string Description => "Define rules with extended versioning actions.";

        public VersioningModule(IApplicationLicense license, Config.Configuration config) : base(license, config)
        { }

        public sealed override Config.Versioning.Configuration GetConfigFromAppConfig(Config.Configuration appConfig)
        {
            // A missing application config yields no versioning config rather than throwing.
            if (appConfig == null)
            {
                return null;
            }

            return appConfig.Versioning;
        }

        protected override void ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, VersioningRule rule, Common.ExecutionContext executionContext, int currentUserID = -1)
        {
            using IDisposable ruleNameContext = LogContext.PushProperty("Rule", rule?.Name);
            using IDisposable businessCriticalContext = LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            // Disabled rules stop here; the public ExecuteRule below does not check Enabled, so
            // calling it directly applies a rule regardless.
            if (triggerObj == null || rule == null || !rule.Enabled)
            {
                return;
            }

            // The transactional path passes false for workflowChangesAllowed; a context other than
            // these two does nothing.
            if (executionContext == Common.ExecutionContext.Transactional)
            {
                ExecuteRule(rule, triggerObj, vaultSearchResult, currentUserID, false);
            }
            else if (executionContext == Common.ExecutionContext.NonTransactional)
            {
                ExecuteExtMethod(ExtMethodType.VersioningRule.ToString(), new VersioningModuleExtMethodInput(rule.Name, triggerObj, vaultSearchResult, currentUserID), triggerObj.ObjID, triggerObj.Vault);
            }
        }

        /// <summary>
        /// The log properties are pushed again because this overload is public and can be entered
        /// without the protected one.
        /// </summary>
        public void ExecuteRule(VersioningRule rule, ObjVerEx source, ObjVerEx searchResult, int currentUserID, bool workflowChangesAllowed)
        {
            using IDisposable ruleNameContext = LogContext.PushProperty("Rule", rule?.Name);
            using IDisposable businessCriticalContext = LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            if (source == null || rule == null)
            {
                return;
            }

            ObjVerEx host = source;
            // With ExecuteOn.VaultSearch a null search result ends the run below even though the
            // trigger object exists.
            if (rule.ExecuteOn == ExecuteOn.VaultSearch)
            {
                host = searchResult;
            }

            if (host == null)
            {
                return;
            }

            List<PropertyValue> modifiedProperties = [];

            List<PropertyValue> deletedProperties = [];

            // Actions run in order on a working copy of the host that takes each action's values, so
            // each one reads the earlier actions' results; the host keeps the stored values for the
            // update below.
            ObjVerEx working = new ObjVerEx(host.Vault, host.Info, host.Properties.Clone());
            foreach (VersioningActionConfig? actionConfig in rule.Actions ?? [])
            {
                ExecuteVersioningAction(actionConfig, working, out List<PropertyValue> modified, out List<PropertyValue> deleted);

                // A property changed by two actions is added twice, once per action, in action
                // order.
                modifiedProperties.AddRange(modified ?? []);
                deletedProperties.AddRange(deleted ?? []);
                foreach (PropertyValue propertyValue in modified ?? [])
                    working.SetProperty(propertyValue);
            }

            // Actions that only reproduce current values leave both lists empty, so no update is
            // made.
            if (modifiedProperties.Any() || deletedProperties.Any())
            {
                UpdatePropertiesOnObjectIfChanged(rule, host, modifiedProperties, deletedProperties, currentUserID, workflowChangesAllowed);
            }
        }

        /// <summary>
        /// Creates the action through the config's factory and splits its result into changed and
        /// deleted values; both outputs start empty, so a null config, action or host returns empty
        /// lists.
        /// </summary>
        private static void ExecuteVersioningAction(VersioningActionConfig actionConfig, ObjVerEx host, out List<PropertyValue> modifiedProperties, out List<PropertyValue> deletedProperties)
        {
            modifiedProperties = new List<PropertyValue>();
            deletedProperties = new List<PropertyValue>();
            IVersioningAction? action = actionConfig?.ActionFactory();

            if (action == null || host == null)
            {
                return;
            }

            VersioningActionResult? result = action.Execute(host);
            IEnumerable<PropertyValue>? propertyValues = result?.ModifiedProperties;

            foreach (PropertyValue? propertyValue in propertyValues ?? [])
            {
                // Null values, and values whose TypedValue compares equal under == to the host's
                // current value for the same property, are skipped.
                if (propertyValue is null || (host.TryGetProperty(propertyValue.PropertyDef, out PropertyValue? value) && value?.TypedValue == propertyValue.TypedValue))
                {
                    continue;
                }

                modifiedProperties.Add(propertyValue);
            }

            // Unlike the modified list, this can end up null when the result or its deleted list
            // is null; the caller covers that with ?? [].
            deletedProperties = result?.DeletedProperties?.ToList();
        }
    }
}
