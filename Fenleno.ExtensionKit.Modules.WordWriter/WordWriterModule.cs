/*
 * Runs one Word Writer rule action. The target object is resolved once from the rule's source
 * settings, then the action's settings type selects which Word file action is built and executed
 * against that target. Image, Excel, values and table actions are constructed here directly, and
 * every other settings type is built by the factory. An action counts as successful when
 * ExecuteAction returns a non-null result.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.IO;
using Fenleno.ExcelIntegration.Excel;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Environments.Vaults;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Common.EngineParameters.Params;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Extensions.Enums;
using Fenleno.ExtensionKit.Common.FileAssociations;
using Fenleno.ExtensionKit.Common.Integrations;
using Fenleno.ExtensionKit.Common.Provenance;
using Fenleno.ExtensionKit.Common.Validators;
using Fenleno.ExtensionKit.Module.Modules.FileBased;
using Fenleno.ExtensionKit.Module.PublicProcess.Context;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.WordWriter.FileActions;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.WordIntegration.MFiles;
using Fenleno.WordIntegration.MFiles.Configuration;
using Fenleno.WordIntegration.Word.Configuration;
using FileAccess = System.IO.FileAccess;

namespace Fenleno.ExtensionKit.Modules.WordWriter
{
    /// <summary>
    /// Module for inserting M-Files data and other office documents into word documents
    /// </summary>
    public class WordWriterModule : FileBasedModule<Configuration, WordWriterRule, AdvancedModuleSettings>
    {
        /// <inheritdoc />
        public override ushort EventId => 8260;

        /// <inheritdoc />
        public override string Key => nameof(WordWriter);

        /// <inheritdoc />
        public override string Name => "Word Writer";

        /// <inheritdoc />
        public override string Description => "Word Writer.";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="config">Module's configuration.</param>
        /// <param name="env">Environment's configuration</param>
        public WordWriterModule(IApplicationLicense license, Configuration config, EnvironmentsConfiguration env,
            string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager)
            : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }

        /// <inheritdoc/>
        /// <exception cref="InvalidOperationException">
        /// Unsupported <see cref="WordWriter"/> action type
        /// </exception>
        protected override bool RunAction(FileBasedRule rule, FileActionConfig action, ObjID objID, Vault vault)
        {
            // A null action gives null settings, which no typed case matches, so it falls through
            // to the default branch.
            var actionSettings = action?.GetActionSettings();

            // Resolved before the switch so every branch works on the same target; the search
            // timeout falls back to 60 when rule?.SearchTimeout is null, as with a null rule.
            var target = GetTargetObject(objID, rule?.SourceMode, rule?.SourceFileObject, vault, rule?.SearchTimeout ?? 60);
            switch (actionSettings)
            {
                // Each direct case returns true only when ExecuteAction produced a non-null
                // result; with a null rule the source mode falls back to the latest version.
                case InsertImageSettingsConfig insertImage:
                    return new InsertImageFileAction(
                        insertImage.InsertImages,
                        rule?.FilenameWildcards,
                        Config
                    ).ExecuteAction(rule, target, vault, rule?.SourceMode ?? CopyModeExt.LatestVersion) != null;

                case InsertExcelObjectSettingsConfig insertExcelObject:
                    return new InsertExcelSheetAction(
                        insertExcelObject.InsertImages,
                        rule?.FilenameWildcards,
                        Config
                    ).ExecuteAction(rule, target, vault, rule?.SourceMode ?? CopyModeExt.LatestVersion) != null;

                // This action overrides the out-parameter ExecuteModifications, so it never reads
                // ErrorHandlingBehaviour and the rule's setting is not copied to it.
                case InsertMFilesValuesSettingsConfig insertMFilesValues:
                    return new InsertMFilesValuesAction(
                        insertMFilesValues.InsertMFilesValues,
                        rule?.FilenameWildcards,
                        Config
                    ).ExecuteAction(rule, target, vault, rule?.SourceMode ?? CopyModeExt.LatestVersion) != null;

                // Like the values action, the table action works through its own
                // ExecuteModifications override and ignores ErrorHandlingBehaviour.
                case InsertTableSettingsConfig insertTables:
                    return new InsertTableFileAction(
                        insertTables.InsertTables,
                        rule?.FilenameWildcards,
                        Config
                    ).ExecuteAction(rule, target, vault, rule?.SourceMode ?? CopyModeExt.LatestVersion) != null;

                // The other settings types (ReplaceHeaderFooter, UpdateStyles, CopyContentFromBookmark,
                // ApplyFullTemplate) get their action from FileActionFactory, which throws for a null or
                // unsupported settings type.
                default:
                    var fileAction = Helpers.FileActionFactory.CreateAction(rule, action, actionSettings, Config);
                    // Copies the rule's error handling so the stream-based overload receives it;
                    // with a null rule the action keeps its current value.
                    fileAction.ErrorHandlingBehaviour = rule?.ErrorHandlingBehaviour ?? fileAction.ErrorHandlingBehaviour;
                    // The result is reported the same way as the direct cases: true only for a
                    // non-null ExecuteAction result.
                    return fileAction.ExecuteAction(rule, target, vault, rule?.SourceMode ?? CopyModeExt.LatestVersion) != null;
            }
        }
    }
}
