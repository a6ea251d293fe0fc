/*
 * Runs a versioning rule against one object in memory and collects the property changes it would
 * make. ExecuteRuleInMemory picks the host object and runs each configured action through
 * ExecuteVersioningAction. That method builds the action from its config and drops writes equal to
 * the current value. UpdateHostObject then applies the results to the host so that later actions
 * see them. The shared state is the host ObjVerEx, which is edited only in memory, and the
 * gathered changes are returned as one pending update for that host.
 */
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Extensions;
using Fenleno.ExtensionKit.Common.Helpers;
using MFilesAPI;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using MFiles.VAF;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.Versioning.Actions;
using Fenleno.VAF.Helpers.Extensions;
using MFiles.VAF.Common;
using NLog;

namespace Fenleno.ExtensionKit.Modules.Versioning
{
    /// <summary>
    /// Module that determine Versioning for objects according to configured Versioning criteria.
    /// </summary>
    public class VersioningModule : TriggerBasedModuleHybrid<
        Config.Configuration,
        Config.VersioningRuleGroup,
        Config.VersioningRule,
        Common.Config.Common.AdvancedModuleSettings>
    {
        /// <inheritdoc />
        public override ushort EventId { get { return 8110; } }

        /// <inheritdoc />
        public override string Key { get { return "Versioning"; } }

        /// <inheritdoc />
        public override string Name { get { return "Versioning"; } }

        /// <inheritdoc />
        public override string Description { get { return "Define rules with extended versioning actions."; } }

        /// <inheritdoc />
        public VersioningModule(
            IApplicationLicense license,
            Config.Configuration config,
            Common.Config.Environments.EnvironmentsConfiguration env,
            string vaultApplicationClassName,
            Vault permanentVault,
            MFiles.VAF.AppTasks.TaskManager taskManager)
            : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        { }

        /// <inheritdoc />
        protected override UncommittedRuleModifications ExecuteRuleInMemory(ObjVerEx triggerObj, ObjVerEx vaultSearch, Config.VersioningRule rule, TriggerMatchType matchType, Common.ExecutionContext executionContext, int currentUserID = -1)
        {
            // Both values stay on the NLog scope context for the whole run, so every log entry
            // written inside, including entries from actions, carries the rule name and
            // criticality; a null rule logs a null name instead of throwing.
            using (ScopeContext.PushProperty("Rules", new[] { rule?.Name }))
            using (ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                // The result is created before the guards, so skipped runs still return a
                // non-null, empty set tied to the rule and the object IDs.
                var ruleModifications = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID);

                if (triggerObj is null || rule is null || !rule.Enabled)
                {
                    return ruleModifications;
                }

                var hostObject = triggerObj;

                // Only VaultSearch redirects the actions; every other ExecuteOn value acts
                // on the trigger object.
                if (rule.ExecuteOn == Common.Config.Common.ExecuteOn.VaultSearch)
                    hostObject = vaultSearch;

                // When ExecuteOn is VaultSearch and there is no search object, nothing runs; the
                // trigger object is not used as a fallback.
                if (hostObject is null)
                {
                    return ruleModifications;
                }

                // These collect changes across all actions. A property that two actions change to
                // different values is listed twice, with the earlier action's value first.
                var modifyProperties = new List<PropertyValue>();
                var deletedProperties = new List<PropertyValue>();
                // Actions run in configured order against the same host, and each later action
                // sees the in-memory edits of the earlier ones through UpdateHostObject, which
                // runs after each action.
                foreach (var action in rule.Actions ?? new List<Config.VersioningActionConfig>())
                {
                    ExecuteVersioningAction(action, hostObject, out var modified, out var deleted);
                    // The null-coalescing keeps the loop going when deleted is null, which
                    // ExecuteVersioningAction returns when the action result carries no deleted
                    // list.
                    modifyProperties.AddRange(modified ?? new List<PropertyValue>());
                    deletedProperties.AddRange(deleted ?? new List<PropertyValue>());
                    UpdateHostObject(hostObject, modified, deleted);
                }
                // An update is emitted only if some action changed or removed something, so a rule
                // whose actions all match the current values returns an empty set.
                if (modifyProperties.Any() || deletedProperties.Any())
                {
                    var uncommittedMods = new UncommittedModification();

                    // All the actions' changes are bundled into a single update for the host,
                    // identified by its object ID string; if either collection is null, the ?.
                    // means nothing is added.
                    var modifiedObject = new ObjectForUpdate(hostObject.TryGetObjIDString(), modifyProperties, deletedProperties);
                    uncommittedMods.ObjectsForUpdate?.Add(modifiedObject);
                    ruleModifications.Modifications?.Add(uncommittedMods);
                }
                return ruleModifications;
            }
        }

        /// <summary>
        /// Mirrors one action's output onto the in-memory host by setting the modified values and
        /// removing the deleted properties, so the next action works from the updated state.
        /// </summary>
        private static void UpdateHostObject(ObjVerEx host, List<PropertyValue> modifiedProperties, List<PropertyValue> deletedProperties)
        {
            if (host is null)
                return;

            if (modifiedProperties?.Any() == true)
            {
                foreach (var property in modifiedProperties)
                {
                    host.SetProperty(property);
                }
            }

            if (deletedProperties?.Any() == true)
            {
                foreach (var property in deletedProperties)
                {
                    if (property is not null)
                    {
                        // Properties the host no longer has, for example one an earlier action
                        // already removed, are skipped rather than passed to RemoveProperty.
                        if (host.HasProperty(property.PropertyDef))
                        {
                            host.RemoveProperty(property.PropertyDef);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one action from its config, runs it against the host and returns the real changes
        /// and the deletions. Both out lists start empty, so a null config or a null host yields
        /// two empty lists.
        /// </summary>
        private static void ExecuteVersioningAction(Config.VersioningActionConfig actionConfig, ObjVerEx host, out List<PropertyValue> modifiedProperties, out List<PropertyValue> deletedProperties)
        {
            modifiedProperties = new List<PropertyValue>();
            deletedProperties = new List<PropertyValue>();

            // ActionFactory throws for an unset or unknown type; only a null config is skipped
            // here.
            var action = actionConfig?.ActionFactory();
            if (action is null || host is null)
                return;

            var result = action.Execute(host);
            var mods = result?.ModifiedProperties ?? new PropertyValue[0];
            foreach (var modification in mods)
            {
                if (modification is not null)
                {
                    // A proposed value equal to the host's current one (Compare returns 0) is
                    // dropped, so setting a version to 2 on a host already at 2 adds nothing.
                    // Properties the host lacks are always kept.
                    if (host.TryGetProperty(modification.PropertyDef, out var hostProperty))
                        if (MFilesHelpers.Compare(hostProperty, modification) == 0)
                            continue;

                    modifiedProperties.Add(modification);
                }
            }

            // Deletions are passed through as returned; if the result or its list is null,
            // deletedProperties becomes null and replaces the empty list set above.
            deletedProperties = result?.DeletedProperties?.ToList();
        }
    }
}
