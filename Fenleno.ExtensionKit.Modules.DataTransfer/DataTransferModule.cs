using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.OperationExecution;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Export;
using Fenleno.ExtensionKit.Modules.DataTransfer.Factories;
using Fenleno.ExtensionKit.Modules.DataTransfer.Import;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.VAF.Helpers.Extensions;
using Config = Fenleno.ExtensionKit.Modules.DataTransfer.Config.Configuration;

namespace Fenleno.ExtensionKit.Modules.DataTransfer
{
    public class DataTransferModule : TriggerBasedModuleUnsafe<Config.Configuration, DataTransferRuleGroup, DataTransferRule, AdvancedModuleSettings>
    {
        public DataTransferModule(IApplicationLicense license, Config.Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }

        public override ushort EventId => 8190;

        public override string Key => "DataTransfer";

        public override string Name => "Data Transfer";

        public override string Description => "Define rules for advanced data transfer.";

        protected override bool AllowExecutionWithoutSource => true;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected override bool ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearch, DataTransferRule rule, ExecutionContext executionContext, int currentUserID = -1)
        {
            // These scope properties tag every log entry written while the rule runs, including
            // entries from the exporters and importers it calls. They are removed when the method
            // returns.
            using var ruleContext = ScopeContext.PushProperty("Rules", new[] { rule?.Name });
            using var businessCriticalContext = ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            // Null and disabled rules return false before the context check. Such a rule therefore
            // never throws, even when called from an event handler.
            if (rule is null || !rule.Enabled)
            {
                return false;
            }

            // Only event and scheduled executions may run a rule. Any other context throws instead
            // of returning false, so the caller sees the misuse rather than a silent no-op.
            if (executionContext != ExecutionContext.Internal && executionContext !=
                ExecutionContext.MFiles)
            {
                throw new DataTransferException(
                    $"{Name} rules cannot be executed in event handler.");
            }

            // A missing trigger object is allowed because AllowExecutionWithoutSource is true. The
            // rule then runs against PermanentVault rather than the trigger object's vault.
            return triggerObj == null
                ? ExecuteRuleWithoutTriggerObj(rule, PermanentVault)
                : ExecuteRuleWithTriggerObj(rule, triggerObj);
        }

        /// <summary>
        /// Execute a data transfer rule.
        /// </summary>
        /// <remarks>
        /// If this Rule is configured for export, the <paramref name="source" />
        /// is used when searching for the objects to be exported.
        /// </remarks>
        /// <param name="rule">Data transfer rule to execute.</param>
        /// <param name="source">Object metadata for the data transfer.</param>
        /// <param name="cancelFunction">Function determining if the execution should be cancelled.</param>
        /// <returns><c>true</c> if any data is exported or imported; otherwise <c>false</c>.</returns>
        private bool ExecuteRuleWithTriggerObj(DataTransferRule rule, ObjVerEx source,
            Func<DataTransferRule, bool> cancelFunction = null)
        {
            using var ruleContext = ScopeContext.PushProperty("Rules", new[] { rule?.Name });
            using var businessCriticalContext = ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            // A source without a vault returns false rather than throwing, because the import path
            // needs source.Vault.
            if (rule == null || source?.Vault == null)
            {
                return false;
            }

            // Any exception during search, importer creation or the transfer loops is logged as a
            // warning and turned into false. Callers cannot tell an error apart from a run that
            // produced no output.
            try
            {
                switch (rule.DataTransferMode)
                {
                    case DataTransferMode.Export:
                        var objectsForExport = GetObjectsForExport(rule.Export, source, rule.ObjectsRetrievalTimeout);
                        return ExecuteExportRule(rule, objectsForExport, cancelFunction, source);
                    case DataTransferMode.Import:
                        // This check has to come before GetImporter, because the importer is built
                        // from rule.Import before GetDataForImport performs its own null check.
                        if (rule.Import == null)
                        {
                            throw new DataTransferException("Import not configured.");
                        }

                        var importer = ImporterFactory.GetImporter(rule.Import, source.Vault);
                        // The items are materialised once, so the retrieval runs a single time. A
                        // null result stays null, and ExecuteImportRule then returns false.
                        var itemsForImport = GetDataForImport(rule.Import, importer)?.ToList();
                        return ExecuteImportRule(rule, itemsForImport, source.Vault, importer, cancelFunction);
                    default:
                        throw new DataTransferException("Unsupported data transfer mode.");
                }
            }
            catch(Exception ex)
            {
                Logger.Warn(ex, "Error executing rule.");
                return false;
            }
        }

        /// <summary>
        /// Execute a data transfer rule.
        /// </summary>
        /// <remarks>
        /// This method is suitable for import.
        /// </remarks>
        /// <param name="rule">Data transfer rule to execute.</param>
        /// <param name="vault">Vault context.</param>
        /// <param name="cancelFunction">Function determining if the execution should be cancelled.</param>
        /// <returns><c>true</c> if any data is exported or imported; otherwise <c>false</c>.</returns>
        private bool ExecuteRuleWithoutTriggerObj(DataTransferRule rule, Vault vault,
            Func<DataTransferRule, bool> cancelFunction = null)
        {
            using var ruleContext = ScopeContext.PushProperty("Rules", new[] { rule?.Name });
            using var businessCriticalContext = ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);

            if (rule == null || vault == null)
            {
                return false;
            }

            // Errors are swallowed here the same way as in the trigger-object path, so the
            // scheduler only sees false.
            try
            {
                switch (rule.DataTransferMode)
                {
                    case DataTransferMode.Export:
                        // The results are materialised so the trace log and the export loop see
                        // the same objects and the search is not run twice.
                        var objectsForExport = GetObjectsForExport(rule.Export, vault, rule.ObjectsRetrievalTimeout)?.ToList();
                        Logger.Trace("The following objects will be exported: {ObjectsForExport}", objectsForExport?.Select(o => o?.TryGetObjVerString()));
                        return ExecuteExportRule(rule, objectsForExport, cancelFunction);
                    case DataTransferMode.Import:
                        var importer = ImporterFactory.GetImporter(rule.Import, vault);
                        // The list is built once and shared by the trace log and the import loop.
                        var itemsForImport = GetDataForImport(rule.Import, importer)?.ToList();
                        Logger.Trace("The following items will be imported: {ItemsForImport}", itemsForImport);
                        return ExecuteImportRule(rule, itemsForImport, vault, importer, cancelFunction);
                    default:
                        throw new DataTransferException("Unsupported data transfer mode.");
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error executing rule.");
                return false;
            }
        }

        /// <summary>
        /// Export file for the provided data.
        /// </summary>
        /// <param name="exportConfig">Configuration for the export.</param>
        /// <param name="data">Data to export.</param>
        /// <param name="source">Object providing data, if export is data-driven with source object.</param>
        /// <returns><c>true</c> if file was exported; otherwise, <c>false</c>.</returns>
        private static bool Export(Config.Export exportConfig, ObjVerEx data, ObjVerEx source = null)
        {
            // A missing export configuration throws. Inside the export loop this marks each object
            // as Failure.
            if (exportConfig is null)
            {
                throw new DataTransferException("Export not configured.");
            }

            // A null object counts as not exported rather than as an error, so it is recorded as
            // Skipped instead of Failure.
            if (data is null)
            {
                return false;
            }

            var exporter = ExporterFactory.GetExporter(exportConfig);

            // When no exporter exists for the configuration, the result is false, and the loop
            // records the object as Skipped.
            return exporter != null && exporter.Export(data, exportConfig, source);
        }
        
        /// <summary>
        /// Import data to the provided object.
        /// </summary>
        /// <param name="importer">An implementation of <see cref="IImporter"/> for the data transfer type.</param>
        /// <param name="vault">Vault context.</param>
        /// <param name="data">Data to be imported.</param>
        /// <returns><c>true</c> if data was imported; otherwise, <c>false</c>.</returns>
        private static bool Import(IImporter importer, Vault vault, string data)
        {
            // Short-circuit order matters here. Blank items and a null importer return false
            // without the importer ever being called.
            return !string.IsNullOrWhiteSpace(data) && importer is not null && importer.Import(vault, data);
        }

        /// <summary>
        /// Execute export rule for the<paramref name="data"/>.
        /// </summary>
        /// <param name="rule">Configuration for the rule.</param>
        /// <param name="data">List of files to be exported.</param>
        /// <param name="cancelFunction">Function to decide whether the execution should be cancelled.</param>
        /// <param name="source">Source object, if the export is source-driven.</param>
        /// <returns><c>true</c> if the rule produced output; otherwise, <c>false</c>.</returns>
        private bool ExecuteExportRule(DataTransferRule rule, IEnumerable<ObjVerEx> data, Func<DataTransferRule, bool> cancelFunction = null,
            ObjVerEx source = null)
        {
            if (data is null)
            {
                return false;
            }

            // The enumeration is copied once, so the search is not re-evaluated between building
            // the execution context and iterating.
            var objectsForExport = data.ToList();

            if (objectsForExport is null || rule is null)
            {
                return false;
            }

            var context = new ObjectBasedExecution(objectsForExport, "Export", "object");

            var anySuccess = false;
            foreach (var objectForExport in objectsForExport)
            {
                try
                {
                    // Cancellation is checked before each item, so an item already in progress
                    // always finishes. The results recorded so far are logged before returning.
                    // For example, if cancellation comes after 3 of 10 objects, only those 3
                    // results are logged, and the method returns true if any of the 3 succeeded.
                    if (IsCanceled(rule, cancelFunction))
                    {
                        context.LogObjectOperationResults();
                        return anySuccess;
                    }

                    var result = Export(rule.Export, objectForExport, source);
                    // Once one object succeeds, the rule reports true, even if every later object
                    // fails or is skipped.
                    anySuccess = result || anySuccess;
                    // A false result from the exporter is recorded as Skipped. Only an exception
                    // is recorded as Failure.
                    context.SetObjectOperationResult(objectForExport, result ? OperationResult.Succeeded : OperationResult.Skipped);
                }
                catch(Exception ex)
                {
                    // A failure on one object is recorded and logged, and the loop continues with
                    // the next object.
                    context.SetObjectOperationResult(objectForExport, OperationResult.Failed);
                    Logger.Warn(ex, "Error exporting object {Obj}, version {ObjVer}.",
                        objectForExport?.TryGetObjIDString(),
                        objectForExport?.TryGetObjVerString());
                }
            }

            // Results are logged once, after every object has been attempted.
            context.LogObjectOperationResults();

            return anySuccess;
        }

        /// <summary>
        /// Execute import rule for the<paramref name="data"/>.
        /// </summary>
        /// <param name="rule">Configuration for the rule.</param>
        /// <param name="data">List of items to be imported.</param>
        /// <param name="vault">Vault context.</param>
        /// <param name="importer">An implementation of <see cref="IImporter"/> for the data transfer type.</param>
        /// <param name="cancelFunction">Function to decide whether the execution should be cancelled.</param>
        /// <returns><c>true</c> if the rule produced output; otherwise, <c>false</c>.</returns>
        private bool ExecuteImportRule(DataTransferRule rule, IEnumerable<string> data, Vault vault,
            IImporter importer, Func<DataTransferRule, bool> cancelFunction = null)
        {
            if (data is null)
            {
                return false;
            }

            // The list is copied once so the execution context and the loop work on the same
            // items.
            var itemsForImport = data.ToList();

            if (itemsForImport is null || rule is null)
            {
                return false;
            }

            var context = new StringBasedExecution(itemsForImport, "Import", "item");
            // All items are logged at debug level before any import starts, so a run cancelled
            // part-way still shows the full intended set.
            context.LogObjectOperationDebug();

            var anySuccess = false;
            foreach (var itemForImport in itemsForImport)
            {
                try
                {
                    // Cancellation is checked before each item, as in the export loop. Partial
                    // results are logged, and the success flag so far is returned.
                    if (IsCanceled(rule, cancelFunction))
                    {
                        context.LogObjectOperationResults();
                        return anySuccess;
                    }

                    Logger.Trace("Importing item {ItemForImport}...", itemForImport);
                    var result = Import(importer, vault, itemForImport);
                    Logger.Trace(result ? "Importing item {ItemForImport} succeeded" : "Importing item {ItemForImport} did not succeed", itemForImport);
                    // One successful import makes the whole rule report true, regardless of the
                    // other items.
                    anySuccess = result || anySuccess;
                    // An importer returning false, or a blank item, counts as Skipped. Only
                    // exceptions count as Failure.
                    context.SetObjectOperationResult(itemForImport, result ? OperationResult.Succeeded : OperationResult.Skipped);
                }
                catch (Exception ex)
                {
                    // A failing item does not stop the run. The remaining items are still
                    // imported.
                    context.SetObjectOperationResult(itemForImport, OperationResult.Failed);
                    Logger.Warn(ex, "Error importing object {Item}.", itemForImport);
                }
            }

            context.LogObjectOperationResults();

            return anySuccess;
        }

        /// <summary>
        /// Retrieve data for export.
        /// </summary>
        /// <param name="config">Configuration for the retrieval.</param>
        /// <param name="source">Object used as the source for the search.</param>
        /// <param name="timeout">Query timeout in seconds.</param>
        /// <returns>Metadata for export.</returns>
        private static IEnumerable<ObjVerEx> GetObjectsForExport(Config.Export config, ObjVerEx source, int timeout)
        {
            // Throwing here, rather than returning null, sends a missing export configuration to
            // the caller's catch, where it is logged.
            if (config is null)
            {
                throw new DataTransferException("Export not configured.");
            }

            // The search is driven by the source object, so the configured search conditions can
            // refer to it.
            return SearchHelpers.Find(config.ObjectsForExport, source, timeout, false);
        }

        /// <summary>
        /// Retrieve data for export.
        /// </summary>
        /// <param name="config">Configuration for the retrieval.</param>
        /// <param name="vault">Vault context.</param>
        /// <param name="timeout">Query timeout in seconds.</param>
        /// <returns>Metadata for export.</returns>
        private static IEnumerable<ObjVerEx> GetObjectsForExport(Config.Export config, Vault vault, int timeout)
        {
            if (config is null)
            {
                throw new DataTransferException("Export not configured.");
            }

            // The timeout is given in seconds. Without a trigger object the search runs against
            // the whole vault.
            return SearchHelpers.Find(config.ObjectsForExport, vault, timeout);
        }

        /// <summary>
        /// Retrieve data for import.
        /// </summary>
        /// <param name="config">Configuration for the retrieval.</param>
        /// <param name="importer">An implementation of <see cref="IImporter"/> for the data transfer type.</param>
        /// <returns>Metadata for import.</returns>
        private static IEnumerable<string> GetDataForImport(Config.Import config, IImporter importer)
        {
            if (config is null)
            {
                throw new DataTransferException("Import not configured.");
            }

            // Metadata and FilesAndMetadata share object-based retrieval using the metadata
            // format. Files uses only the folder structure. Any other type throws.
            switch (config.ImportType)
            {
                case TransferType.Files:
                    // A null importer yields null here, which makes ExecuteImportRule return
                    // false.
                    return importer?.GetFilesForImport(config.FolderStructure);
                case TransferType.Metadata:
                case TransferType.FilesAndMetadata:
                    return importer?.GetObjectsForImport(config.FolderStructure, config.MetadataFormat);
                default:
                    throw new DataTransferException("Unrecognized import type.");
            }
        }
    }
}
