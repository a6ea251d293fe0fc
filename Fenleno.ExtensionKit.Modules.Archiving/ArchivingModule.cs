/*
 * Runs archiving rules against a vault object. Each enabled rule either packs files gathered from
 * the trigger object into one archive or extracts archives gathered the same way, then delivers
 * the output. ExecuteRuleInMemory checks the rule, ExecuteAction picks the compress or decompress
 * path by rule type, and each path downloads its sources into scratch directories, works on them
 * there, and passes the output to a destination step. Vault destinations come back as uncommitted
 * updates or creations on the rule result. SFTP destinations are written at once and leave the
 * result without modifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Aspose.Zip.Saving;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.CleanupSettings;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.Events.EventDataArguments;
using Fenleno.ExtensionKit.Common.Events.EventDataArguments.Common;
using Fenleno.ExtensionKit.Common.EventsFeedManagement;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Common.FileTransfer.Config;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.Timers.EkTimer;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.Archiving.Actions.Base;
using Fenleno.ExtensionKit.Modules.Archiving.Config;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Common;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Compress;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Decompress;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Decompress.SftpDecompressActionDestinationSettings;
using Fenleno.ExtensionKit.Modules.Archiving.Enums;
using Fenleno.ExtensionKit.Modules.Archiving.Helpers;
using Fenleno.VAF.Helpers.Helpers;
using Fenleno.VAF.Logging;

namespace Fenleno.ExtensionKit.Modules.Archiving
{
    /// <summary>
    /// Archiving module built on the trigger-based hybrid module base, bound to the archiving
    /// configuration, rule group, rule and advanced settings types; its behaviour lives in the
    /// ExecuteRuleInMemory override.
    /// </summary>
    public class ArchivingModule : TriggerBasedModuleHybrid<Config.Configuration, ArchivingRuleGroup,
        ArchivingRule, AdvancedModuleSettings>
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public override ushort EventId => 8290;
        public override string Key => "Archiving";
        public override string Name => "Archiving";

        public override string Description => "Archiving module";

        public ArchivingModule(IApplicationLicense license,
            Configuration config,
            EnvironmentsConfiguration env,
            string vaultApplicationClassName,
            Vault permanentVault,
            TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault,
            taskManager)
        {
        }

        protected override UncommittedRuleModifications ExecuteRuleInMemory(ObjVerEx triggerObj,
            ObjVerEx vaultSearch,
            ArchivingRule rule,
            TriggerMatchType matchType,
            ExecutionContext executionContext,
            int currentUserID = -1)
        {
            // nameof is resolved at compile time, so rule.BusinessCritical in the next property
            // name does not dereference a possibly null rule; the values use null-propagation for
            // the same reason, and both scopes tag every log entry written until the method
            // returns.
            using var ruleScope = NLog.ScopeContext.PushProperty($"Rules",
                new[] { rule?.Name });
            using var pushScope = NLog.ScopeContext.PushProperty($"{nameof(rule.BusinessCritical)}",
                rule?.BusinessCritical);
            // The operation is disposed by the using declaration on every return path, whether the
            // rule runs or is skipped below.
            using var operation = new Operation(Log,
                $"Executing rule {rule?.Name}",
                LogLevel.Info,
                TraceActivity.ActivitySource,
                TraceActivity.InternalOperations);
            // The result is built before any checks so that skipped rules, missing configs and
            // unsupported types all still return an object carrying the rule and both object IDs,
            // just with no modifications.
            var result = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID);
            // A missing trigger object, a missing rule or a disabled rule ends execution here with
            // the empty result.
            if (triggerObj == null || rule == null || !rule.Enabled)
            {
                operation.Cancel();
                return result;
            }

            return ExecuteAction(triggerObj, vaultSearch, rule, result);
        }

        private UncommittedRuleModifications ExecuteAction(ObjVerEx triggerObj, ObjVerEx vaultSearch,
            ArchivingRule rule, UncommittedRuleModifications result)
        {
            // The archiver is resolved once, before the type switch, and handed to either path,
            // where it supplies the archive extension and does the actual compressing or
            // extracting.
            var archiver = ArchivingActionFactory.GetArchivingAction(rule);
            // A Compress or Decompress rule whose matching config block is null, and any other
            // type, falls through to return the result unchanged.
            switch (rule.Type)
            {
                case ArchivingActionType.Compress:
                    var compressActionConfig = rule.CompressActionConfig;
                    if (compressActionConfig != null)
                    {
                        return ExecuteCompressAction(triggerObj, vaultSearch, compressActionConfig, archiver, result);
                    }

                    break;
                case ArchivingActionType.Decompress:
                    var decompressActionConfig = rule.DecompressActionConfig;
                    if (decompressActionConfig != null)
                    {
                        return ExecuteDecompressAction(triggerObj, vaultSearch, decompressActionConfig, archiver, result);
                    }

                    break;
                default:
                    return result;
            }

            return result;
        }

        private static UncommittedRuleModifications ExecuteCompressAction(ObjVerEx triggerObj, ObjVerEx vaultSearch,
            CompressActionConfig action, IArchivingAction archiver, UncommittedRuleModifications result)
        {
            // Two separate scratch directories: targetLocation receives the downloaded source
            // files and downloadLocation receives the archive, so the archive being written never
            // sits among the files being compressed.
            using var downloadLocation = new UniqueTmpFileDownloadLocation();
            using var targetLocation = new UniqueTmpFileDownloadLocation();

            // Both directories are cleaned when the using declarations end at method exit, which
            // is why the archive bytes are read into memory before returning.
            targetLocation.CleanDirectoryOnDisposal = true;
            var targetDirectory = targetLocation.Directory ??
                                  throw new InvalidOperationException("Invalid Download directory");

            downloadLocation.CleanDirectoryOnDisposal = true;
            var targetFilePath = downloadLocation.Directory?.FullName;
            if (targetFilePath == null)
            {
                throw new InvalidOperationException("Invalid Target directory");
            }

            // The configured name gets the archiver's extension, e.g. "Invoices.txt" or "Invoices"
            // with Extension "zip" both become "Invoices.zip"; a null ArchiveFilename yields null
            // and is rejected just below.
            var targetFileName =
                Path.ChangeExtension(action.ArchiveFilename, archiver.Extension);

            if (string.IsNullOrWhiteSpace(targetFileName))
            {
                throw new InvalidOperationException("Invalid Archive name");
            }

            var targetLocationFilepath =
                Path.Combine(targetFilePath, targetFileName);

            Log.Debug(
                $"Downloading source files from object {triggerObj} to {targetDirectory.FullName}.");
            // Source files are fetched according to action.Source into the source directory, using
            // the trigger object and the search object.
            FileDownloadHelpers.DownloadSourceFiles(triggerObj, vaultSearch, action.Source, targetDirectory);

            Log.Debug(
                $"Compressing {targetDirectory.EnumerateFiles().Count()} files in {targetDirectory.FullName} to {targetLocationFilepath}.");
            var archivedFile = archiver.CompressFiles(targetDirectory, new FileInfo(targetLocationFilepath));
            Log.Debug(
                $"Getting vault modification for files in {targetLocationFilepath}.");
            // The whole archive is read into a byte array here, while the scratch directory still
            // exists.
            return GetCompressDestinationModification(triggerObj, vaultSearch, action.Destination, result,
                File.ReadAllBytes(archivedFile.FullName), targetFileName);
        }

        private static UncommittedRuleModifications GetCompressDestinationModification(ObjVerEx triggerObj, ObjVerEx vaultSearch,
            CompressActionDestination actionDestination, UncommittedRuleModifications result, byte[] archiveContents,
            string archiveFileName)
        {
            // Vault delivery is deferred: the single modification replaces result.Modifications
            // and is returned for the caller to apply.
            if (actionDestination.Mode == FileLocationType.Vault)
            {
                Log.Debug(
                    $"Sending archive {archiveFileName} to vault.");
                var modification = GetCompressVaultModification(triggerObj, vaultSearch, actionDestination.VaultDestination,
                    actionDestination.ReplaceBehaviour, new MemoryStream(archiveContents),
                    archiveFileName);
                result.Modifications = new List<UncommittedModification>
                {
                    modification
                };
            }
            else
            {
                Log.Debug($"Sending archive {archiveFileName} to {actionDestination.Mode}.");
                FileSystemConnection destinationServer;
                string targetPath;
                // Besides the vault, only SFTP is handled; any other mode throws.
                if (actionDestination.Mode == FileLocationType.Sftp)
                {
                    destinationServer = new FileSystemConnection(actionDestination.SftpDestination);
                    targetPath = actionDestination.SftpDestination.Path.ToRawText();
                }
                else
                {
                    throw new InvalidOperationException("Invalid destination mode.");
                }

                Log.Debug(
                    $"Creating archive {archiveFileName} in {targetPath}.");
                // The upload happens immediately rather than through the result, and
                // ReplaceBehaviour is passed to the connection to govern an existing file with the
                // same name at the target path.
                destinationServer.CreateFile(destinationServer.CombinePaths(targetPath, archiveFileName),
                    archiveContents,
                    actionDestination.ReplaceBehaviour);
            }

            return result;
        }

        /// <summary>
        /// Builds the vault change for one archive. Two settings share the DuplicateBehavior type:
        /// DuplicateObjectBehavior decides what happens when new-object mode finds an object of the
        /// same class and title, while replaceBehaviour is passed to GetObjectForUpdate whenever
        /// the file goes into an existing object.
        /// </summary>
        private static UncommittedModification GetCompressVaultModification(ObjVerEx triggerObject, ObjVerEx searchObject,
            ArchiveActionVaultDestination destinationConfig,
            DuplicateBehavior replaceBehaviour, Stream fileContents,
            string fileName)
        {
            var destinationObject = destinationConfig.Type.GetDestinationObject(triggerObject, searchObject,
                destinationConfig);
            // This empty modification is what every "nothing to do" path returns.
            var uncommittedModification = new UncommittedModification(null);
            // Destination types other than NewObject need an existing object; when none resolves,
            // the archive is dropped with a warning.
            if (destinationObject == null && destinationConfig.Type != VaultDestinationType.NewObject)
            {
                Log.Warn(
                    $"Destination object for archive {fileName} not found.");
                return uncommittedModification;
            }

            if (destinationObject == null && destinationConfig.Type == VaultDestinationType.NewObject)
            {
                // The title searched is the archive name without extension, e.g. "Invoices.zip"
                // looks for an object titled "Invoices" in the configured type and class.
                if (SearchHelpers.TryGetObjectByClassAndTitle(triggerObject.Vault,
                        (int)destinationConfig.NewObjectSettings.ObjectType,
                        (int)destinationConfig.NewObjectSettings.ObjectClass,
                        Path.GetFileNameWithoutExtension(fileName),
                        out var existingObject) && existingObject != null)
                {
                    // Overwrite adds the archive to the found object, CreateNew creates another
                    // object anyway, and Skip or any other value returns the empty modification.
                    switch (destinationConfig.DuplicateObjectBehavior)
                    {
                        case DuplicateBehavior.Overwrite:
                            Log.Debug($"Archive {fileName} will be added to object {existingObject} " +
                                      $"because duplicate behavior is set to overwrite.");
                            var objectForUpdate =
                                replaceBehaviour.GetObjectForUpdate(fileContents, fileName, existingObject);
                            return new UncommittedModification(
                                new List<ObjectForUpdate>() { objectForUpdate }, null, null);
                        case DuplicateBehavior.CreateNew:
                            Log.Debug(
                                $"New object will be created in vault for {fileName} because duplicate behavior is set to create new.");
                            var newObject = GetObjectForCreation(triggerObject, searchObject,
                                destinationConfig.NewObjectSettings, fileContents, fileName);
                            return new UncommittedModification(null,
                                new List<ObjectForCreation>() { newObject }, null);
                        case DuplicateBehavior.Skip:
                            Log.Debug(
                                $"Archive {fileName} will not be added to existing object {existingObject} because duplicate behavior is set to skip.");
                            return uncommittedModification;
                        default:
                            return uncommittedModification;
                    }
                }

                // Reached when the search fails or finds nothing, so a new object is always
                // created in that case.
                Log.Debug(
                    $"New object will be created in vault for {fileName} because target was not found.");
                var newObjectCreation = GetObjectForCreation(triggerObject, searchObject,
                    destinationConfig.NewObjectSettings,
                    fileContents, fileName);
                return new UncommittedModification(null, new List<ObjectForCreation>() { newObjectCreation },
                    null);
            }

            // A resolved destination object receives the archive, with replaceBehaviour deciding
            // how it combines with that object's existing files.
            var objectForUpdateCompress =
                replaceBehaviour.GetObjectForUpdate(fileContents, fileName, destinationObject);
            return new UncommittedModification(
                new List<ObjectForUpdate>() { objectForUpdateCompress }, null, null);
        }

        /// <summary>
        /// Mirrors the compress path: sources are downloaded into targetLocation and extracted into
        /// downloadLocation, both cleaned when the method returns.
        /// </summary>
        private UncommittedRuleModifications ExecuteDecompressAction(ObjVerEx triggerObj, ObjVerEx vaultSearch,
            DecompressActionConfig action, IArchivingAction archiver, UncommittedRuleModifications result)
        {
            using var downloadLocation = new UniqueTmpFileDownloadLocation();
            using var targetLocation = new UniqueTmpFileDownloadLocation();

            targetLocation.CleanDirectoryOnDisposal = true;

            var targetDirectory = targetLocation.Directory ?? throw new InvalidOperationException("Invalid Download directory");

            downloadLocation.CleanDirectoryOnDisposal = true;

            var targetFilePath = downloadLocation.Directory ?? throw new InvalidOperationException("Invalid Target directory");

            Log.Debug(
                $"Downloading source files to {targetDirectory.FullName}.");
            FileDownloadHelpers.DownloadSourceFiles(triggerObj, vaultSearch, action.Source, targetDirectory);

            var files = targetDirectory.EnumerateFiles().ToList();
            Log.Debug(
                $"Decompressing {files.Count} files in {targetDirectory.FullName}.");
            // Only files whose extension equals the archiver's are extracted: Extension "zip" and
            // ".zip" both give ".zip", since Path.GetExtension("..zip") is ".zip". The comparison
            // is ordinal and case-sensitive, so "DATA.ZIP" is not matched, and unmatched files are
            // neither extracted nor delivered.
            foreach (var file in files.Where(f =>
                         Path.GetExtension(f.FullName) == Path.GetExtension($".{archiver.Extension}")))
            {
                // Every matching archive extracts into the same output directory.
                archiver.UnCompressFile(file, targetFilePath);
            }

            Log.Debug(
                $"Decompression resulted in {targetFilePath.EnumerateFiles().Count()} files in {targetFilePath.FullName}.");
            Log.Debug(
                $"Creating modifications for decompressed files in {targetFilePath.FullName}.");
            return GetDecompressDestinationModification(triggerObj, vaultSearch, action.Destination, result, targetFilePath);
        }

        private UncommittedRuleModifications GetDecompressDestinationModification(ObjVerEx triggerObj,
            ObjVerEx vaultSearch, DecompressActionDestination actionDestination,
            UncommittedRuleModifications result, DirectoryInfo resultLocation)
        {
            // Vault mode with a null VaultDestination breaks out and returns the result unchanged.
            switch (actionDestination.Mode)
            {
                case FileLocationType.Vault:
                    var decompressDestinationConfig = actionDestination.VaultDestination;
                    if (decompressDestinationConfig != null)
                    {
                        var uncommittedModification = GetDecompressVaultModification(
                            triggerObj,
                            vaultSearch,
                            decompressDestinationConfig,
                            actionDestination.ReplaceBehaviour, resultLocation);
                        result.Modifications = new List<UncommittedModification>() { uncommittedModification };
                        return result;
                    }

                    break;

                case FileLocationType.Sftp:
                    var filesForUpload = new Dictionary<string, byte[]>();
                    var connection = new FileSystemConnection(actionDestination.SftpDestination);
                    // EnumerateFiles without options lists only the top level of the extraction
                    // directory, so files extracted into subfolders are not uploaded.
                    foreach (var fileInfo in resultLocation.EnumerateFiles()
                                 .Select(fileInfo => fileInfo.FullName))
                    {
                        var fileDestination = connection.CombinePaths(
                            actionDestination.SftpDestination.Path.ToRawText(),
                            Path.GetFileName(fileInfo));
                        // Files are keyed by their remote path; indexer assignment keeps the last
                        // entry if two ever mapped to the same path.
                        filesForUpload[fileDestination] = File.ReadAllBytes(fileInfo);
                    }

                    // The upload runs immediately, so the result returned for SFTP carries no
                    // modifications.
                    connection.CreateFiles(filesForUpload,
                        actionDestination.ReplaceBehaviour);
                    break;

                default:
                    return result;
            }

            return result;
        }

        private UncommittedModification GetDecompressVaultModification(ObjVerEx triggerObj,
            ObjVerEx vaultSearch, DecompressActionVaultDestination decompressDestinationConfig,
            DuplicateBehavior replaceBehaviour, DirectoryInfo resultLocation)
        {
            // Keys are full local paths; the later steps derive titles and extensions from them
            // through Path methods.
            var files = new Dictionary<string, Stream>();
            foreach (var file in
                     resultLocation.EnumerateFiles())
            {
                using var fileStream = file.OpenRead();
                // Each file is copied into memory because the extraction directory is deleted when
                // ExecuteDecompressAction returns, while the modification is used afterwards; the
                // position is reset so readers start at the first byte.
                var memoryStream = new MemoryStream();
                fileStream.CopyTo(memoryStream);
                memoryStream.Position = 0;
                files.Add(file.FullName, memoryStream);
                Log.Debug(
                    $"File {file.FullName} added to files for decompression.");
            }

            var destinationObject = decompressDestinationConfig.Type.GetDestinationObject(triggerObj,
                vaultSearch,
                decompressDestinationConfig);
            // The three lists start empty so the new-object helpers can Add to them directly.
            var uncommittedModification = new UncommittedModification(null)
                { ObjectsForUpdate = new List<ObjectForUpdate>(), ObjectsForCreation = new List<ObjectForCreation>(), ObjectsForDeletion = new List<ObjectForDeletion>()};

            // Only a null destination is handled in the switch; a resolved object falls through to
            // the update below.
            switch (destinationObject)
            {
                case null when decompressDestinationConfig.Type != VaultDestinationType.NewObject:
                    return uncommittedModification;

                case null when decompressDestinationConfig.Type == VaultDestinationType.NewObject:
                {
                    // CreateEachFileAsSeparateObject chooses between one new object per extracted
                    // file and a single object holding all of them.
                    return decompressDestinationConfig.CreateEachFileAsSeparateObject
                        ? GetDecompressNewObjectSeparateModification(
                            triggerObj,
                            vaultSearch,
                            decompressDestinationConfig,
                            replaceBehaviour,
                            files, uncommittedModification)
                        : GetDecompressNewObjectModification(
                            triggerObj,
                            vaultSearch,
                            decompressDestinationConfig,
                            replaceBehaviour,
                            files, uncommittedModification);
                }
            }

            // All extracted files go into the resolved destination object in one update, combined
            // according to replaceBehaviour.
            var objectForUpdate =
                replaceBehaviour.GetObjectForUpdate(files, destinationObject);
            return new UncommittedModification(new List<ObjectForUpdate>() { objectForUpdate }, null,
                null);
        }

        /// <summary>
        /// Puts every extracted file into one object titled ObjectTitle, first looking for an
        /// object of that type, class and title.
        /// </summary>
        private static UncommittedModification GetDecompressNewObjectModification(
            ObjVerEx triggerObj, ObjVerEx vaultSearch,
            DecompressActionVaultDestination decompressDestinationConfig, DuplicateBehavior replaceBehaviour,
            Dictionary<string, Stream> files, UncommittedModification uncommittedModification)
        {
            if (SearchHelpers.TryGetObjectByClassAndTitle(triggerObj.Vault,
                    (int)decompressDestinationConfig.NewObjectSettings.ObjectType,
                    (int)decompressDestinationConfig.NewObjectSettings.ObjectClass,
                    decompressDestinationConfig.ObjectTitle, out var existingObject) && existingObject != null)
            {
                // Overwrite adds all files to the existing object, CreateNew leaves the switch to
                // create a new object anyway, and Skip or any other value returns without change.
                switch (decompressDestinationConfig.DuplicateObjectBehavior)
                {
                    case DuplicateBehavior.Overwrite:
                        uncommittedModification.ObjectsForUpdate
                            .Add(replaceBehaviour.GetObjectForUpdate(files, existingObject));
                        return uncommittedModification;
                    case DuplicateBehavior.CreateNew:
                        break;
                    default:
                        return uncommittedModification;
                }
            }

            // Reached when no match was found or when duplicates are set to CreateNew.
            var newObjectCreation = GetObjectForCreation(triggerObj, vaultSearch,
                decompressDestinationConfig.NewObjectSettings, files,
                decompressDestinationConfig.ObjectTitle!);
            uncommittedModification.ObjectsForCreation.Add(newObjectCreation);
            return uncommittedModification;
        }

        /// <summary>
        /// Treats each extracted file independently, applying DuplicateObjectBehavior per file and
        /// collecting all updates and creations into the shared modification.
        /// </summary>
        private static UncommittedModification GetDecompressNewObjectSeparateModification(ObjVerEx triggerObj,
            ObjVerEx vaultSearch, DecompressActionVaultDestination destinationConfig,
            DuplicateBehavior fileReplaceBehaviour,
            Dictionary<string, Stream> files, UncommittedModification uncommittedModification)
        {
            // Entries with a blank key are skipped.
            foreach (var entry in files.Where(kvp => kvp.Key != null && !string.IsNullOrWhiteSpace(kvp.Key)))
            {
                var fileName = entry.Key;
                var fileContents = entry.Value;
                // The title compared is the file name without folder or extension, e.g. the path
                // of extracted "report.pdf" searches for "report".
                if (SearchHelpers.TryGetObjectByClassAndTitle(triggerObj.Vault,
                        (int)destinationConfig.NewObjectSettings.ObjectType,
                        (int)destinationConfig.NewObjectSettings.ObjectClass,
                        Path.GetFileNameWithoutExtension(fileName),
                        out var existingObject) && existingObject != null)
                {
                    switch (destinationConfig.DuplicateObjectBehavior)
                    {
                        case DuplicateBehavior.Skip:
                            continue;
                        case DuplicateBehavior.Overwrite:
                            uncommittedModification.ObjectsForUpdate
                                .Add(fileReplaceBehaviour.GetObjectForUpdate(fileContents, fileName, existingObject));
                            continue;
                        case DuplicateBehavior.CreateNew:
                            // With CreateNew a second object of the same title is queued alongside
                            // the existing one.
                            var duplicateObjectCreation = GetObjectForCreation(triggerObj, vaultSearch,
                                destinationConfig.NewObjectSettings, fileContents, fileName);
                            uncommittedModification.ObjectsForCreation.Add(duplicateObjectCreation);
                            continue;
                        default:
                            continue;
                    }
                }

                var newObjectCreation = GetObjectForCreation(triggerObj, vaultSearch,
                    destinationConfig.NewObjectSettings,
                    fileContents, fileName);
                uncommittedModification.ObjectsForCreation.Add(newObjectCreation);
            }

            return uncommittedModification;
        }

        /// <summary>
        /// Dictionary overload: one object holding all given streams under a caller-supplied title.
        /// </summary>
        private static ObjectForCreation GetObjectForCreation(
            ObjVerEx triggerObject, ObjVerEx searchObject,
            ArchiveActionNewObjectSettings newObjectSettings, Dictionary<string, Stream> files,
            string title)
        {
            // Null streams are dropped, and each key is split into name and extension, e.g. a path
            // ending in "scan.pdf" gives "scan" and ".pdf".
            var fileList = files
                .Where(kvp => kvp.Value != null)
                .Select(kvp =>
                    new ObjectFileToAdd(kvp.Value, Path.GetFileNameWithoutExtension(kvp.Key),
                        Path.GetExtension(kvp.Key)))
                .ToList();
            var propertyValues = GetPropertyValues(newObjectSettings, triggerObject, searchObject, title);

            return new ObjectForCreation((int)newObjectSettings.ObjectType,
                propertyValues,
                fileList.ToSourceObjectFiles(), null,
                newObjectSettings.SingleFile && fileList.Count == 1);
        }
        private static ObjectForCreation GetObjectForCreation(
            ObjVerEx triggerObject, ObjVerEx searchObject,
            ArchiveActionNewObjectSettings newObjectSettings, Stream file,
            string fileName)
        {
            // Single-stream overload: the object title and the file title are both the file name
            // without extension.
            var title = Path.GetFileNameWithoutExtension(fileName);
            var fileList = new List<ObjectFileToAdd>() { new(file, title, Path.GetExtension(fileName)) };
            var propertyValues = GetPropertyValues(newObjectSettings, triggerObject, searchObject, title);
            // Exactly one file is added here, so the settings flag is passed on as is.
            var singleFile = newObjectSettings.SingleFile;

            return new ObjectForCreation((int)newObjectSettings.ObjectType,
                propertyValues,
                fileList.ToSourceObjectFiles(), null,
                sfd: singleFile);
        }

        private static PropertyValues GetPropertyValues(
            ArchiveActionNewObjectSettings newObjectSettings, ObjVerEx triggerObject,
            ObjVerEx searchObject, string title)
        {
            // Configured property setters are evaluated against the trigger and search objects
            // with ErrorHandlingBehaviour.Continue, then class and title are appended.
            var propertyValues =
                Fenleno.ExtensionKit.Common.Helpers.MFilesHelpers.ToPropertyValues(
                    new List<PropertyValue>(
                        PropertySetterWithValueFrom.CreatePropertyValues(newObjectSettings.Properties,
                            triggerObject, searchObject, null, Fenleno.ExtensionKit.Common.Config.Common.Rules.ErrorHandlingBehaviour.Continue)));
            var classProperty = new PropertyValue() { PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass };
            // The class is written as a lookup to the configured class ID.
            classProperty.TypedValue?.SetValue(MFDataType.MFDatatypeLookup, newObjectSettings.ObjectClass.ID);
            // An index of -1 appends the value to the end of the collection.
            propertyValues.Add(-1, classProperty);
            var nameProperty = new PropertyValue() { PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefNameOrTitle };
            // The title is written as text from the value computed by the calling overload.
            nameProperty.TypedValue?.SetValue(MFDataType.MFDatatypeText, title);
            propertyValues.Add(-1, nameProperty);
            return propertyValues;
        }
    }
}
