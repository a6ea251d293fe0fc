/*
 * Runs a Word-reading rule against a triggering object as part of a trigger-based module. The base
 * class calls ExecuteRuleInMemory, which checks the rule. ExecuteWordActions then takes a file
 * matching the rule's filename wildcards and hands it to MFilesActions. The property updates and
 * new objects it returns are collected into an UncommittedRuleModifications, which is returned to
 * the caller; nothing in this class writes to the vault directly.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.WordIntegration.Actions;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config;
using Fenleno.ExtensionKit.Modules.WordIntegration.Exceptions;
using Fenleno.ExtensionKit.Modules.WordIntegration.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using NLog;

namespace Fenleno.ExtensionKit.Modules.WordIntegration
{
    public class WordIntegrationModule: TriggerBasedModuleHybrid<
        Config.Configuration,
        WordIntegrationRuleGroup,
        WordIntegrationsRule,
        AdvancedModuleSettings
        >
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        
        public override ushort EventId => 8240;
        public override string Key => "WordIntegration";
        public override string Name => "Word Reader";
        public override string Description => "Word Reader.";

        public WordIntegrationModule(IApplicationLicense license, Config.Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }
        
        /// <summary>
        /// Always returns a modifications object, empty when there is no trigger object or rule, or
        /// when the rule is disabled, so callers need no null check; vaultSearch contributes only
        /// its ObjID.
        /// </summary>
        protected override UncommittedRuleModifications ExecuteRuleInMemory(ObjVerEx triggerObj,
            ObjVerEx vaultSearch,
            WordIntegrationsRule rule,
            TriggerMatchType matchType,
            ExecutionContext executionContext,
            int currentUserID = -1)
        { 
            // Both scope properties are attached to every log entry written until the method
            // returns, including those from ExecuteWordActions. The null-conditional operators
            // keep a null rule from throwing here, before the guard below runs.
            using var rulesScope = ScopeContext.PushProperty("Rules", new[] { rule?.Name });
            using var criticalScope = ScopeContext.PushProperty(nameof(WordIntegrationsRule.BusinessCritical), rule?.BusinessCritical);
            
            // Built before the guard so that even the early return carries the rule and the object
            // IDs.
            var modifications = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID);
            if (triggerObj == null || rule == null || !rule.Enabled)
                return modifications;
            
            // Updates are applied to the modifications before creations; both collections are
            // empty, not null, when no file matched.
            ExecuteWordActions(rule, triggerObj, out var updates, out var objectsForCreation);
            ObjectUpdateHelpers.HandleObjectUpdates(modifications, updates);
            ObjectCreateHelpers.HandleObjectCreations(modifications, objectsForCreation);
            return modifications;
        }

        /// <summary>
        /// Fills the two out collections with the work the rule's actions produce for source,
        /// leaves them empty when there is nothing to do, and throws WordActionException for a
        /// target type it does not handle.
        /// </summary>
        private static void ExecuteWordActions(WordIntegrationsRule rule, ObjVerEx source,
            out Dictionary<ObjVerEx, List<PropertyValue>> updates,
            out List<ObjectForCreation> objectsForCreation)
        {
            // Assigned first because out parameters must be set on every path, which also makes
            // each early return hand back empty collections.
            updates = new Dictionary<ObjVerEx, List<PropertyValue>>();
            objectsForCreation = new List<ObjectForCreation>();
            if (source == null || rule == null)
            {
                Logger.Trace("No rule or source object matches the specified configuration");
                return;
            }

            // A null wildcard list is passed on as null rather than as an empty array.
            var filename = rule.FilenameWildcards == null ? null : rule.FilenameWildcards.ToArray();
            ObjectFile mainFile = source.GetFileFromObject(filename);
            // A missing matching file is not an error; the rule simply produces no changes.
            if (mainFile == null)
            {
                Logger.Trace("No files on object {ObjId}, version {ObjVer} match the specified filename wildcards {FilenameWildcards}",
                    source.TryGetObjIDString(),
                    source.TryGetObjVerString(),
                    rule.FilenameWildcards);
                return;
            }
            
            // Only the MFiles target is handled, and its call replaces both out collections with
            // the ones MFilesActions produces.
            switch (rule.TargetType)
            {
                case WordIntegrationTargetType.MFiles:
                    MFilesActions.ExecuteMFilesActions(rule, source, mainFile, out updates, out objectsForCreation);
                    return;
                
                // Any other target value stops the rule with an exception instead of silently
                // returning nothing.
                default:
                    throw new WordActionException("Invalid target type");
            }
        }
    }
}
