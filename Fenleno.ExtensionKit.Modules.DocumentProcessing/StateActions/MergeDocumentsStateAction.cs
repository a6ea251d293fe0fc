/*
 * Merges a document's files with files selected from other objects when a workflow state action
 * runs. ExecuteAction loads the latest version, keeps files whose names match the configured
 * wildcards, checks the object out and passes each matching file to the inherited
 * ExecuteActionOnFile. The ExecuteModifications override chooses a Word or PDF merge by file
 * extension. Afterwards the object's version label and modifier are updated, and files and objects
 * marked redundant by the merge settings are deleted. The source object is checked in first, then
 * any newly created object.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;
using FileHelpers = Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers.FileHelpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    /// <summary>
    /// State action whose merge behaviour comes from MergeDocumentsSettingsConfig; the wildcards
    /// and impersonation are handled by the base StateAction.
    /// </summary>
    public class MergeDocumentsStateAction : StateAction
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the merge sources, merge mode, new-object settings and deletion rules that both
        /// ExecuteModifications and ExecuteAction read.
        /// </summary>
        private readonly MergeDocumentsSettingsConfig _mergeConfig;

        public MergeDocumentsSettingsConfig MergeConfig => _mergeConfig;

        public MergeDocumentsStateAction(Impersonation impersonation, MergeDocumentsSettingsConfig mergeConfig,
            IEnumerable<string> filenameWildcards, Configuration config) : base(impersonation, filenameWildcards,
            config)
        {
            _mergeConfig = mergeConfig;
        }

        /// <summary>
        /// Executes a modification on the object file.
        /// </summary>
        /// <param name="newTitle">New title of the object.</param>
        /// <param name="propertyValues">PropertyValues to be modified on the object.</param>
        /// <returns>Returns path to a temporary file with results of modification.</returns>
        protected override string ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, string file,
            out ObjectFile[] createdFiles, out string newTitle, out List<PropertyValue> propertyValues)
        {
            // The out values are assigned first so that every early return leaves them defined,
            // with an empty array rather than null for createdFiles.
            createdFiles = new ObjectFile[0];
            newTitle = null;
            propertyValues = null;

            // A missing file path or version yields null and no modification.
            if (file == null || obj == null)
                return null;

            // Try to modify file
            var objVer = new ObjVerEx(vault, obj);

            // Collects files from every Merge entry across the selected objects and drops the file
            // being modified, matched by FileGUID, so it is not merged with itself. A null entry
            // or null File contributes nothing.
            var mergeFiles = MergeConfig?.Merge?.SelectMany(m => m?.File?.GetSelectedFilesFromMultipleObjects(objVer) ?? Enumerable.Empty<ObjectFile>())
                .Where(f => f != null && f.FileGUID != objFile?.FileGUID).ToList();

            // A null MergeConfig or null Merge list leaves mergeFiles null, so it is replaced by
            // an empty list.
            if (mergeFiles == null)
                mergeFiles = new List<ObjectFile>();

            // Normalises the extension for the checks below, e.g. "Report.DOCX" gives "docx".
            var actualFileExtension = new FileInfo(file).Extension.TrimStart('.').ToLower();
            // All on an empty list is true, so a Word file with nothing to merge takes the Word
            // path. A single non-Word source, such as a PDF, sends a Word file down the PDF path
            // instead.
            if (FileHelpers.IsWordFileExtension(actualFileExtension) && mergeFiles.All(f => f != null && FileHelpers.IsWordFileExtension(f.Extension)))
            {
                return new DocumentModifications.Docx.MergeDocsModification(MergeConfig, Config).Execute(vault, obj, objFile, file, out createdFiles);
            }

            if (FileHelpers.IsWordFileExtension(actualFileExtension) || FileHelpers.IsExcelFileExtension(actualFileExtension) || FileHelpers.IsTxtFileExtension(actualFileExtension))
            {
                // The conversion's created files are discarded, and the converted PDF path becomes
                // the merge input.
                string previewFile = new ConvertToPdfModification(Config).Execute(vault, obj, objFile, file, out _);
                
                return new DocumentModifications.Pdf.MergeDocsModification(MergeConfig, Config).Execute(vault, obj, objFile, previewFile, out createdFiles);
            }


            if (FileHelpers.IsPdfFileExtension(actualFileExtension))
            {
                return new DocumentModifications.Pdf.MergeDocsModification(MergeConfig, Config).Execute(vault, obj, objFile, file, out createdFiles);
            }

            // Unsupported extensions are logged, and the original path is returned unchanged.
            _logger.Trace("File {File} cannot be merged because it has unsupported extension: {FileExtension}.", file, actualFileExtension);
            return file;
        }

        public override ObjVer ExecuteAction(StateBasedRule rule, ObjID objId, Vault vault)
        {
            // Pushes the rule name and business-critical flag onto every log event in this call.
            // This happens before the null check, so a null rule pushes null values.
            using var nlogScope = NLog.ScopeContext.PushProperty("Rules", new string[] { rule?.Name });
            using var nlogBusinessCriticalProperty = NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical);
            
            // Invalid input returns null before anything is checked out.
            if (rule == null || objId == null || vault == null)
                return null;

            _logger.Trace("Rule executing {Action} on object {Obj}.", this.GetType().Name, objId.TryGetObjIDString());

            // Checkout
            var objVer = vault.ObjectOperations?.GetLatestObjVerEx(objId, false, false, false);
            var objectVersion = new ObjVerEx(vault, objVer);
            _logger.Trace("Modifying object {Obj}, version {ObjVer}.", objectVersion.TryGetObjIDString(), objectVersion.TryGetObjVerString());

            // A null somewhere in the chain gives an empty list, which leads to the early return
            // below.
            var objFiles = objectVersion.Vault?.ObjectFileOperations?.GetFiles(objectVersion.ObjVer)
                               ?.Cast<ObjectFile>()
                               .Where(f => ObjectHelpers.FilenameMatchesWildcard(objectVersion, f, FilenameWildcards)).ToList() ??
                           new List<ObjectFile>();

            // With no matching files, the object is never checked out, and its latest version is
            // returned unchanged.
            if (!objFiles.Any())
            {
                _logger.Trace("There are no files for modification on object {Obj}, version {ObjVer}.", objId.TryGetObjIDString(), objectVersion.TryGetObjVerString());
                return objectVersion.ObjVer;
            }

            var objectVersionAfterCheckOut = vault.ObjectOperations?.CheckOut(objectVersion.ObjVer?.ObjID);
            var checkedOutObject = new ObjVerEx(vault, objectVersionAfterCheckOut);

            // Files for modification fetched during the checkin
            var objFilesForModification = checkedOutObject.Vault?.ObjectFileOperations?.GetFilesForModificationInEventHandler(checkedOutObject.ObjVer)
                                              ?.Cast<ObjectFile>()
                                              .Where(f => ObjectHelpers.FilenameMatchesWildcard(checkedOutObject, f, FilenameWildcards)).ToList() ??
                                          new List<ObjectFile>();

            // Stays empty if no file pairs up in the loop, so GetFilesForDelete then receives an
            // empty array.
            ObjectFile[] createdFiles =
            {
            };

            foreach (var f in objFilesForModification)
            {
                if (f == null) continue;

                // Pairs each checked-out file with its pre-checkout counterpart by FileGUID; files
                // with no counterpart are skipped.
                var objFile = objFiles.FirstOrDefault(o => o != null && o.FileGUID == f.FileGUID);
                if (objFile == null) continue;

                // createdFiles is overwritten on every iteration, so only the files returned
                // for the last matched file reach GetFilesForDelete.
                ExecuteActionOnFile(vault, objectVersionAfterCheckOut?.ObjVer, objFile, f, out createdFiles, out var newPropValue);
            }

            // Reloads the checked-out object so the new-object creation below sees the modified
            // files.
            checkedOutObject.Refresh();

            // Sets created object
            var newObject =
                MergeConfig is { MergeMode: MergeMode.CreateNewObject } ? MergeConfig.NewObject?.CreateObject(checkedOutObject, false) : null;

            // Update version label
            var versionLabel = GetVersionLabel(vault);
            // The version label is set on the checked-out version, before check-in.
            vault.ObjectPropertyOperations?.SetProperty(objectVersionAfterCheckOut?.ObjVer, versionLabel);

            // Set last modified date of object version
            var lastModifiedUser = Impersonation?.GetUser(objectVersion);
            // Only the last-modified-by value is updated: the first flag is true, and the flag for
            // the modification time is false.
            if (Impersonation != null && lastModifiedUser != null)
                vault.ObjectPropertyOperations?.SetLastModificationInfoAdmin(objectVersionAfterCheckOut?.ObjVer, true,
                    lastModifiedUser.Value, false, lastModifiedUser.Value);

            // Deletes redundant files
            _logger.Trace("Fetching files for deletion on rule {Rule}.", rule.Name);
            // Reloads the pre-checkout wrapper so the deletion lookups read current data rather
            // than the values loaded at the start.
            objectVersion.Refresh();

            // Only in CreateNewObject mode are the new object and the created files passed on;
            // other modes pass nulls.
            Dictionary<string, List<int>> filesForDeleteList =
                MergeConfig.MergeMode == MergeMode.CreateNewObject
                    ? MergeConfig.GetFilesForDelete(objectVersion, newObject, createdFiles)
                    : MergeConfig.GetFilesForDelete(objectVersion, null, null);

            // Delete files
            _logger.Trace("Deleting files on rule {Rule}.", rule.Name);
            // Files are deleted while the object is still checked out, so the deletions become
            // part of the version checked in next.
            FileHelpers.DeleteFiles(vault, filesForDeleteList);

            // The checked-in version is what the method returns, or null if ObjectOperations is
            // unavailable.
            var newObjVer = vault.ObjectOperations?.CheckIn(objectVersionAfterCheckOut?.ObjVer)?.ObjVer;

            // Objects to delete are resolved from the original version and removed only after the
            // source object is checked in.
            var objectsForDelete = MergeConfig.GetObjectsForDelete(objectVersion);

            _logger.Trace("Deleting objects on rule {Rule}.", rule.Name);
            DeleteObjects(objectsForDelete);

            _logger.Info("Rule executed {Action} on object {Obj}, version {ObjVer}.", this.GetType().Name, objId.TryGetObjIDString(), newObjVer?.TryGetObjVerString());

            if (newObject != null)
            {
                // The new object is checked in after the source object, and its version is only
                // logged, not returned.
                var newObjectObjVer = vault.ObjectOperations?.CheckIn(newObject.ObjVer)?.ObjVer;
                _logger.Info("Rule {Action} created new object {Obj}, version {ObjVer}.", this.GetType().Name, newObjectObjVer?.TryGetObjIDString(), newObjectObjVer?.TryGetObjVerString());
            }

            return newObjVer;
        }

        /// <summary>
        /// Deletes each object in turn. A failed deletion is logged as a warning and the loop
        /// continues, so one failure does not stop the rest; a null list does nothing.
        /// </summary>
        public static void DeleteObjects(List<ObjVerEx> objectsToDelete)
        {
            if (objectsToDelete == null) return;

            foreach (var objectToDelete in objectsToDelete)
            {
                _logger.Trace("Deleting object {ObjectID}.", objectToDelete.TryGetObjIDString());

                try
                {
                    objectToDelete.Delete();
                }
                catch (System.Exception ex)
                {
                    _logger.Warn(ex, "Couldn't delete object {ObjectID} which deletion is requested.", objectToDelete.TryGetObjIDString());
                }
            }
        }
    }
}
