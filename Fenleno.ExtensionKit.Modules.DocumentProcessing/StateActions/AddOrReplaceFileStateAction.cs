using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Extensions;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;
using FileHelpers = Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers.FileHelpers;
using UniqueTmpFileDownloadLocation = Fenleno.ExtensionKit.Common.UniqueTmpFileDownloadLocation;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class AddOrReplaceFileStateAction : StateAction
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Shared by every instance and call: each mode handler replaces it with a fresh
        /// dictionary, and ExecuteAction reads it after the handler returns. Keys are object ID
        /// strings from TryGetObjIDString, and values are the file IDs to remove from that object.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, List<int>> FilesToDelete = new Dictionary<string, List<int>>();
        
        /// <summary>
        /// Objects queued for deletion. Like FilesToDelete, each mode handler resets this list, and
        /// ExecuteAction consumes it only after check-in.
        /// </summary>
        [ThreadStatic]
        private static List<ObjVerEx> SourceObjectsToDelete = new List<ObjVerEx>();

        /// <summary>
        /// When not empty, this becomes the title of every file added to the source object in
        /// AddFilesToSourceObject. Only AddFileOnSource (reset to empty) and ReplaceFileOnSource
        /// (set to the source file title) write it.
        /// </summary>
        [ThreadStatic]
        private static string ReplacedFileTitle = string.Empty;

        private readonly AddOrReplaceFileSettingsConfig _addOrReplaceFileConfig;
        public AddOrReplaceFileSettingsConfig AddOrReplaceFileConfig => _addOrReplaceFileConfig;

        public AddOrReplaceFileStateAction(Fenleno.ExtensionKit.Common.Config.Common.Impersonation impersonation, AddOrReplaceFileSettingsConfig addOrReplaceFileConfig, IEnumerable<string> filenameWildcards, Config.Configuration config) : base(impersonation, filenameWildcards, config)
        {
            _addOrReplaceFileConfig = addOrReplaceFileConfig;
        }

        /// <summary>
        /// Dispatches on the configured mode. Only the two "on source" modes fill createdFiles,
        /// which ExecuteAction later adds to the source object. The other two modes modify the
        /// related object directly.
        /// </summary>
        protected override string ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles, out string newTitle, out List<PropertyValue> propertyValues)
        {
            createdFiles = new ObjectFile[0];
            newTitle = null;
            propertyValues = null;

            // A null object yields a null result and leaves createdFiles empty.
            if (obj == null)
                return null;
            
            Log.Info("Executing {ActionMode} action for source object {Source}.", AddOrReplaceFileConfig.AddOrReplaceFile.FileActionMode.ToString(), obj.TryGetObjIDString());

            var fileActionMode = AddOrReplaceFileConfig.AddOrReplaceFile.FileActionMode;
            switch (fileActionMode)
            
            {
                case FileActionMode.AddFromCustomObject:
                    AddFileOnSource(vault, obj, AddOrReplaceFileConfig.AddOrReplaceFile, out createdFiles);
                    break;
                
                case FileActionMode.ReplaceFromCustomObject:
                    ReplaceFileOnSource(vault, obj, AddOrReplaceFileConfig.AddOrReplaceFile, out createdFiles);
                    break;
                
                case FileActionMode.AddToCustomObject:
                    AddFileFromSource(vault, obj, AddOrReplaceFileConfig.AddOrReplaceFile);
                    break;
                
                case FileActionMode.ReplaceOnCustomObject:
                    ReplaceFileFromSource(vault, obj, AddOrReplaceFileConfig.AddOrReplaceFile);
                    break;
                
                default:
                    // This exception does not reach the rule engine. ExecuteActionOnFile catches
                    // it and logs a warning.
                    throw new AddOrReplaceFileException($"Unsupported file action mode, unable to add or replace file.");
            }

            // The file argument is passed through unchanged. No new title or property values are
            // produced.
            return file;
        }

        /// <summary>
        /// The steps run in this order: run the mode handler, check out the source, set the version
        /// label and modification info, add files, delete queued files, restore single-file, check
        /// in, then delete queued objects. The handler runs before the checkout, so it sees the
        /// latest committed version.
        /// </summary>
        public override ObjVer ExecuteAction(StateBasedRule rule, ObjID objId, Vault vault)
        {
            using (NLog.ScopeContext.PushProperty("Rules", new[] {rule?.Name}))
            using (NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (rule == null || objId == null || vault == null)
                    return null;

                Log.Trace("Rule executing {Action} on object {Obj}.", GetType().Name, objId.TryGetObjIDString());

                // Get the object version
                var objVer = vault.ObjectOperations?.GetLatestObjVerEx(objId, false, false, false);
                // The handler uses the committed version fetched here. The later checkout creates
                // a separate version object.
                var committedObj = new ObjVerEx(vault, objVer);
                Log.Trace("Modifying object {Obj}, version {ObjVer}.", committedObj.TryGetObjIDString(), committedObj.TryGetObjVerString());

                // Run the action
                ExecuteActionOnFile(vault, committedObj?.ObjVer, null, null, out ObjectFile[] createdFiles, out List<PropertyValue> propertyValues);

                // Check out the object
                var objInfo = vault.ObjectOperations?.CheckOut(committedObj.ObjVer?.ObjID);
                var checkedOutObjInfo = new ObjVerEx(vault, objInfo);

                // Set the version label property
                var versionLabelPropertyValue = GetVersionLabel(vault);
                // The version label is written to the checked-out version, so it is saved by the
                // check-in below.
                vault.ObjectPropertyOperations?.SetProperty(objInfo?.ObjVer, versionLabelPropertyValue);

                // If impersonation is enabled, set the last modification info from the impersonated user
                var modifiedByUserPropertyValue = Impersonation?.GetUser(committedObj);
                // The modification info is overridden only when impersonation is configured and it
                // resolves a user for the object.
                if (Impersonation != null && modifiedByUserPropertyValue != null)
                    vault.ObjectPropertyOperations.SetLastModificationInfoAdmin(objInfo?.ObjVer, true,
                        modifiedByUserPropertyValue.Value, false, modifiedByUserPropertyValue.Value);

                // The flag is read before AddFilesToSourceObject can turn the object into a
                // multi-file object. ConvertBackToSingleFile needs the original setting.
                var isSingleFile = checkedOutObjInfo.Info.SingleFile;
                
                AddFilesToSourceObject(vault, checkedOutObjInfo, createdFiles);

                // Files must be deleted before the object is checked in
                if (FilesToDelete != null && FilesToDelete.Any())
                    FileHelpers.DeleteFiles(vault, FilesToDelete);

                // Set the source object, back to a single file object
                ConvertBackToSingleFile(checkedOutObjInfo, isSingleFile);

                // Files queued above are already removed at this point, so the checked-in version
                // holds only the added files.
                var objVerInfo = vault.ObjectOperations?.CheckIn(objInfo?.ObjVer)?.ObjVer;

                // Objects must be deleted after the object is checked in
                if (SourceObjectsToDelete != null && SourceObjectsToDelete.Any())
                    DeleteObjects(SourceObjectsToDelete);

                Log.Info("Rule executed {Action} on object {Obj}, version {ObjVer}.", GetType().Name, objId.TryGetObjIDString(), objVerInfo?.TryGetObjVerString());
                // Returns null when the check-in produced no version.
                return objVerInfo;
            }
        }

        /// <summary>
        /// Adds files taken from the related object onto the already checked-out source. A null or
        /// empty array leaves the object untouched and does not convert it to multi-file.
        /// </summary>
        private static void AddFilesToSourceObject(Vault vault, ObjVerEx checkedOutObj, ObjectFile[] createdFiles)
        {
            if (createdFiles == null)
                return;

            if (!(createdFiles.Any()))
                return;

            // A single-file object cannot hold a second file, so it is switched to multi-file
            // before adding.
            ConvertToMultiFile(checkedOutObj);

            // Now download the source object files to the temp location
            // and upload them to the final location (the ObjID of the checked out object)
            foreach (var orphanFile in createdFiles)
            {
                using (var sourceTempDir = new UniqueTmpFileDownloadLocation())
                {
                    sourceTempDir.CleanDirectoryOnDisposal = true;
                    // A file that fails to download is skipped, and the remaining files are still
                    // added.
                    if (!DownloadCommittedFile(vault, orphanFile, sourceTempDir, out string newSourceFilename))
                        continue;

                    // For each file, specify the name and extension, then upload back to the Vault
                    FileInfo newSourceFileInfo = new FileInfo(newSourceFilename);
                    // The extension is stored without the dot and in lower case, e.g. "Report.PDF"
                    // gives "pdf".
                    string extensionWithNoDot = newSourceFileInfo.Extension.TrimStart(new char[] { '.' }).ToLower();

                    // This adds the file to the already checked out object
                    string newFileName = string.IsNullOrEmpty(ReplacedFileTitle) ? orphanFile.Title : ReplacedFileTitle;

                    // In replace mode, the added file takes the replaced source file's title.
                    // Otherwise it keeps the title it had on the related object.
                    checkedOutObj.Vault.ObjectFileOperations.AddFile(checkedOutObj.ObjVer, newFileName, extensionWithNoDot, newSourceFilename);
                }
            }
        }

        /// <summary>
        /// All exceptions are logged and swallowed here. On failure, createdFiles holds whatever
        /// the handler had assigned before throwing, possibly the empty array.
        /// </summary>
        public override void ExecuteActionOnFile(Vault vault, ObjVer obj, ObjectFile committedFile, ObjectFile fileForModification, out ObjectFile[] createdFiles, out List<PropertyValue> propertyValues)
        {
            createdFiles = new ObjectFile[0];
            string newTitle = null;
            propertyValues = new List<PropertyValue>();
            
            try
            {
                if (vault == null || obj == null)
                    return;

                ExecuteModifications(vault, obj, committedFile, "", out createdFiles, out newTitle, out propertyValues);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error executing modifications on object {Obj}, version {ObjVer}.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
            }
        }

        /// <summary>
        /// Copies the source files that match SourceFilenameWildcards onto the related object, then
        /// queues the source files or the source object for deletion.
        /// </summary>
        public static void AddFileFromSource(Vault vault, ObjVer obj, AddOrReplaceFileConfig config)
        {
            // Initialize containers
            FilesToDelete = new Dictionary<string, List<int>>();
            SourceObjectsToDelete = new List<ObjVerEx>();

            // Get the object
            ObjVer objVer = vault.ObjectOperations?.GetLatestObjVerEx(obj.ObjID, false, false, false);
            ObjVerEx sourceObj = new ObjVerEx(vault, objVer);

            // Refresh file information
            sourceObj.Refresh();

            // Get the files using the filename wildcards
            List<ObjectFile> sourceFiles = sourceObj.Vault?.ObjectFileOperations?.GetFiles(sourceObj.ObjVer)?.Cast<ObjectFile>().Where(f => ObjectHelpers.FilenameMatchesWildcard(sourceObj, f, config.SourceFilenameWildcards)).ToList();

            // If no files were found, use an empty list
            if (sourceFiles == null)
                sourceFiles = new List<ObjectFile>();

            // Find the target object
            if (!(GetVaultSearchResult(sourceObj, config, out ObjVerEx dependant)))
                return;

            // If no files match - don't proceed
            if (!(sourceFiles.Any()))
                return;

            // Check out the target object that we need to modify, then modify
            bool checkedOut = false;
            // Files are added to the related object only when it is found and at least one source
            // file matches.
            try
            {
                checkedOut = dependant.StartRequireCheckedOut();
                ConvertToMultiFile(dependant);

                foreach (var orphanFile in sourceFiles)
                {
                    using (var sourceTempDir = new UniqueTmpFileDownloadLocation())
                    {
                        sourceTempDir.CleanDirectoryOnDisposal = true;
                        // Unlike AddFilesToSourceObject, a download failure here ends the whole
                        // method. No later files are added, and nothing is queued for deletion.
                        if (!DownloadCommittedFile(vault, orphanFile, sourceTempDir, out string newSourceFilename))
                            throw new AddOrReplaceFileException($"Unable to download file, unable to add file.");

                        // For each file, specify the name and extension, then upload back to the Vault
                        FileInfo newSourceFileInfo = new FileInfo(newSourceFilename);
                        string extensionWithNoDot = newSourceFileInfo.Extension.TrimStart(new char[] { '.' }).ToLower();

                        dependant.Vault.ObjectFileOperations.AddFile(dependant.ObjVer, orphanFile.Title, extensionWithNoDot, newSourceFilename);
                    }
                }
                // Files queued here are deleted from the source object by ExecuteAction, not from
                // the related object.
                dependant.EndRequireCheckedOut(checkedOut);

                // If original files should be deleted, add them to the list
                if (config.DeleteOriginalFile)
                {
                    var sourceObjectKey = sourceObj.TryGetObjIDString();

                    // Intialize list if not initialized already
                    if (!FilesToDelete.TryGetValue(sourceObjectKey, out var _))
                        FilesToDelete[sourceObjectKey] = new List<int>();

                    // Add files to the list
                    FilesToDelete[sourceObjectKey].AddRange(sourceFiles.Select(item => item.ID).ToList());
                }

                // If the source object should be deleted, add it to the list
                if (config.DeleteSourceObject)
                    SourceObjectsToDelete.Add(sourceObj);

            }
            catch (Exception ex)
            {
                // Only the flag returned by StartRequireCheckedOut decides whether the checkout is
                // undone.
                Log.Warn(ex, "Error adding files to the target of object {Obj}.", sourceObj.TryGetObjIDString());
                if (checkedOut)
                {
                    try
                    {
                        dependant.ForceUndoCheckout();
                    }
                    catch (Exception fex)
                    {
                        Log.Warn(fex, "Error undoing checkout of object {Obj}, version {ObjVer}.", dependant.TryGetObjIDString(), dependant.TryGetObjVerString());
                    }
                }
            }
        }

        /// <summary>
        /// Collects the related object's files that match TargetFilenameWildcards. ExecuteAction
        /// then adds these files to the source object.
        /// </summary>
        public static void AddFileOnSource(Vault vault, ObjVer obj, AddOrReplaceFileConfig config, out ObjectFile[] createdFiles)
        {
            createdFiles = new ObjectFile[0];

            // Initialize containers
            FilesToDelete = new Dictionary<string, List<int>>();
            SourceObjectsToDelete = new List<ObjVerEx>();
            // Cleared so that AddFilesToSourceObject keeps the original file titles.
            ReplacedFileTitle = string.Empty;

            // Get the object
            ObjVer objVer = vault.ObjectOperations?.GetLatestObjVerEx(obj.ObjID, false, false, false);

            // Check if the object is found
            if (!(GetVaultSearchResult(new ObjVerEx(vault, objVer), config, out ObjVerEx targetObj)))
                return;

            // Get the files using the filename wildcards
            List<ObjectFile> sourceFiles = targetObj.Vault?.ObjectFileOperations?.GetFiles(targetObj.ObjVer)?.Cast<ObjectFile>().Where(f => ObjectHelpers.FilenameMatchesWildcard(targetObj, f, config.TargetFilenameWildcards)).ToList();

            // If no files were found, use an empty list
            if (sourceFiles == null)
                sourceFiles = new List<ObjectFile>();

            // Set before the emptiness check, so an empty match list still produces an empty
            // array.
            createdFiles = sourceFiles.ToArray();

            // If no files match - don't proceed
            if (!(sourceFiles.Any()))
                return;

            // If original files should be deleted, add them to the list
            if (config.DeleteOriginalFile)
            {
                // The files are queued against the related object, because that is where they came
                // from.
                var targetObjectKey = targetObj.TryGetObjIDString();

                // Intialize list if not initialized already
                if (!FilesToDelete.TryGetValue(targetObjectKey, out var _))
                    FilesToDelete[targetObjectKey] = new List<int>();

                // Add file to the list
                FilesToDelete[targetObjectKey].AddRange(sourceFiles?.Select(item => item.ID).ToList());

                // If the source object should be deleted, add it to the list
                if (config.DeleteSourceObject)
                    SourceObjectsToDelete.Add(targetObj);
            }
        }

        /// <summary>
        /// Replaces the first matching source file with the first matching file of the related
        /// object. The source file is always queued for deletion, whatever DeleteOriginalFile says.
        /// </summary>
        public static void ReplaceFileOnSource(Vault vault, ObjVer obj, AddOrReplaceFileConfig config, out ObjectFile[] createdFiles)
        {
            createdFiles = new ObjectFile[0];
            // Initialize containers
            FilesToDelete = new Dictionary<string, List<int>>();
            SourceObjectsToDelete = new List<ObjVerEx>();

            // Get the object
            ObjVer objVer = vault.ObjectOperations?.GetLatestObjVerEx(obj.ObjID, false, false, false);
            ObjVerEx sourceObj = new ObjVerEx(vault, objVer);

            // Refresh file information
            sourceObj.Refresh();

            // Check if the object is found
            if (!(GetVaultSearchResult(sourceObj, config, out ObjVerEx targetObj)))
                return;

            // Get the file using the filename wildcards
            ObjectFile sourceFile = sourceObj.Vault?.ObjectFileOperations?.GetFiles(sourceObj.ObjVer)?.Cast<ObjectFile>().Where(f => ObjectHelpers.FilenameMatchesWildcard(sourceObj, f, config.SourceFilenameWildcards)).FirstOrDefault();

            // Get the file using the filename wildcards
            ObjectFile targetFile = targetObj.Vault?.ObjectFileOperations?.GetFiles(targetObj.ObjVer)?.Cast<ObjectFile>().Where(f => ObjectHelpers.FilenameMatchesWildcard(targetObj, f, config.TargetFilenameWildcards)).FirstOrDefault();

            // If no matching files were found - don't proceed
            if (sourceFile == null || targetFile == null)
                return;

            // ExecuteAction adds this file to the source object under the title stored in
            // ReplacedFileTitle.
            createdFiles = new List<ObjectFile>() { targetFile }.ToArray();

            // The source file is replaced, add it to the list
            ReplacedFileTitle = sourceFile.Title;
            var sourceObjectKey = sourceObj.TryGetObjIDString();

            // Intialize list if not initialized already
            if (!FilesToDelete.TryGetValue(sourceObjectKey, out var _))
                FilesToDelete[sourceObjectKey] = new List<int>();

            // Add file to the list
            FilesToDelete[sourceObjectKey].Add(sourceFile.ID);

            // If original files should be deleted, add them to the list
            if (config.DeleteOriginalFile)
            {
                // With DeleteOriginalFile set, the file is also removed from the related object.
                // DeleteSourceObject is checked only inside this branch.
                var targetObjectKey = targetObj.TryGetObjIDString();

                // Intialize list if not initialized already
                if (!FilesToDelete.TryGetValue(targetObjectKey, out var _))
                    FilesToDelete[targetObjectKey] = new List<int>();

                // Add file to the list
                FilesToDelete[targetObjectKey].Add(targetFile.ID);

                // If the source object should be deleted, add it to the list
                if (config.DeleteSourceObject)
                    SourceObjectsToDelete.Add(targetObj);
            }
        }

        /// <summary>
        /// Replaces a file on the related object with the first source file that matches
        /// SourceFilenameWildcards.
        /// </summary>
        public static void ReplaceFileFromSource(Vault vault, ObjVer obj, AddOrReplaceFileConfig config)
        {
            // Initialize containers
            FilesToDelete = new Dictionary<string, List<int>>();
            SourceObjectsToDelete = new List<ObjVerEx>();

            // Get the object
            ObjVer objVer = vault.ObjectOperations?.GetLatestObjVerEx(obj.ObjID, false, false, false);
            ObjVerEx sourceObj = new ObjVerEx(vault, objVer);

            // Refresh file information
            sourceObj.Refresh();

            // Get the file using the filename wildcards
            ObjectFile sourceFile = sourceObj.Vault?.ObjectFileOperations?.GetFiles(sourceObj.ObjVer)?.Cast<ObjectFile>().Where(f => ObjectHelpers.FilenameMatchesWildcard(sourceObj, f, config.SourceFilenameWildcards)).FirstOrDefault();

            // Find the target object
            if (!(GetVaultSearchResult(sourceObj, config, out ObjVerEx targetObj)))
                return;

            // If no matching file was found - don't proceed
            if (sourceFile == null)
                return;

            // Both a found related object and a matching source file are required to get here.
            ReplaceFileOnCustomObject(vault, config, sourceObj, sourceFile, targetObj);
        }

        /// <summary>
        /// Deletes the first file on the target that matches TargetFilenameWildcards, then adds
        /// fileToAdd in its place under the deleted file's title. The wildcard check is evaluated
        /// with the source object as context.
        /// </summary>
        private static void ReplaceFileOnCustomObject(Vault vault, AddOrReplaceFileConfig config, ObjVerEx source, ObjectFile fileToAdd, ObjVerEx target)
        {
            bool checkedOut = false;

            try
            {
                checkedOut = target.StartRequireCheckedOut();

                // Refresh object properties and file information
                target.Refresh();

                // The target is checked out at this point, so the files are read from the version
                // being modified.
                var targetFile = target.Vault?.ObjectFileOperations?.GetFilesForModificationInEventHandler(target.ObjVer)?.Cast<ObjectFile>().Where(f => ObjectHelpers.FilenameMatchesWildcard(source, f, config.TargetFilenameWildcards)).FirstOrDefault();

                // If no target file is specified, don't proceed
                if (targetFile == null)
                {
                    target.EndRequireCheckedOut(checkedOut);

                    return;
                }

                // Determine whether the dependent object is a single-file or multi-file object, so we can convert it back
                bool isSingleFile = target.Info.SingleFile;

                // The old file is deleted before the new one is added. The target therefore never
                // holds both files, and a single-file object stays at one file.
                FileHelpers.DeleteFiles(target, new List<ObjectFile>() { targetFile });

                // First download the source object file to the temp location
                // and upload it to the final location (the ObjID of the checked out object)
                using (var sourceTempDir = new UniqueTmpFileDownloadLocation())
                {
                    sourceTempDir.CleanDirectoryOnDisposal = true;
                    // A download failure ends the method here, before the deletion queueing.
                    if (!DownloadCommittedFile(vault, fileToAdd, sourceTempDir, out string newSourceFilename))
                        throw new AddOrReplaceFileException($"Unable to download file, unable to replace file.");

                    var newSourceFileInfo = new FileInfo(newSourceFilename);
                    string extensionWithNoDot = newSourceFileInfo.Extension.TrimStart(new char[] { '.' }).ToLower();

                    // This adds the file to the object (on the vault), while it is still checked out
                    target.Vault.ObjectFileOperations.AddFile(target.ObjVer, targetFile.Title, extensionWithNoDot, newSourceFilename);
                }

                // Set the source object, back to a single file object
                ConvertBackToSingleFile(target, isSingleFile);

                // Save file for checkin
                target.EndRequireCheckedOut(checkedOut);

                // If original files should be deleted, add them to the list
                if (config.DeleteOriginalFile)
                {
                    var sourceObjectKey = source.TryGetObjIDString();

                    // Intialize list if not initialized already
                    if (!FilesToDelete.TryGetValue(sourceObjectKey, out var _))
                        FilesToDelete[sourceObjectKey] = new List<int>();

                    // Add file to the list
                    FilesToDelete[sourceObjectKey].Add(fileToAdd.ID);
                }

                // If the source object should be deleted, add it to the list
                if (config.DeleteSourceObject)
                    SourceObjectsToDelete.Add(source);
            }
            catch (Exception ex) // General exception
            {
                Log.Warn(ex, "Error replacing the file on the target of object {Obj}.", source.TryGetObjIDString());
                if (checkedOut)
                {
                    try
                    {
                        target.ForceUndoCheckout();
                    }
                    catch (Exception fex)
                    {
                        Log.Warn(fex, "Error undoing checkout of object {Obj}, version {ObjVer}.", target.TryGetObjIDString(), target.TryGetObjVerString());
                    }
                }
            }
        }

        /// <summary>
        /// Each object is deleted independently. A failure is logged, and the loop goes on to the
        /// next object.
        /// </summary>
        private static void DeleteObjects(List<ObjVerEx> objects)
        {
            foreach (ObjVerEx o in objects)
            {
                Log.Trace("Deleting object {ObjectID}.", o.TryGetObjIDString());

                try
                {
                    o.Delete();
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "Couldn't delete object {ObjectID}.", o.TryGetObjIDString());
                }
            }
        }

        private static void ConvertToMultiFile(ObjVerEx obj)
        {
            // If single file, save as multi file
            if (obj.Info.SingleFile)
                obj.SaveProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject, MFDataType.MFDatatypeBoolean, false);
        }

        /// <summary>
        /// Restores single-file mode only if the object was single-file before and now has exactly
        /// one file. With zero files or several, it stays multi-file.
        /// </summary>
        private static void ConvertBackToSingleFile(ObjVerEx obj, bool isSingleFile)
        {
            if (!(isSingleFile))
                return;

            var files = obj.Vault.ObjectFileOperations.GetFiles(obj.ObjVer)?.Cast<ObjectFile>().ToList();

            if (files == null)
                files = new List<ObjectFile>();

            if (files.Count == 1)
                obj.SaveProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject, MFDataType.MFDatatypeBoolean, true);
        }

        /// <summary>
        /// Returns true with a null target when no search is configured. The searches are tried in
        /// order, and the first match wins.
        /// </summary>
        protected static bool GetVaultSearchResult(ObjVerEx source, AddOrReplaceFileConfig config, out ObjVerEx target)
        {
            target = null;

            if (source == null)
                return false;

            // If source only is specified
            if (config.Search == null || !(config.Search.Any()))
                return true;

            foreach (var vaultSearch in config.Search)
            {
                // The search times out after 60 seconds.
                if (vaultSearch != null && vaultSearch.IsVaultSearchResultMatched(source, config.SearchSort, 60, out target))
                    return true;
            }

            return false;
        }
    }
}
