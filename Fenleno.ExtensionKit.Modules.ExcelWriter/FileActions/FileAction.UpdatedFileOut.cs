/*
 * Runs an Excel writer action over the files of one object. ExecuteAction resolves the latest
 * version of the target object and lets GetTargetFiles pick the files to change, plus the source
 * file when a source object is given. Each file goes through ExecuteActionOnFile to the subclass's
 * ExecuteModifications, and the new contents are collected. CheckIn then writes all collected
 * contents in one checkout through ReplaceFileContent. An error on a single file is logged and
 * skips that file; an error during check-in is logged, the checkout is undone and null is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Serilog;
using Serilog.Context;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.FileBased;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using MFilesAPI.Extensions;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.FileActions
{
    /// <summary>
    /// Subclasses set the settings to apply and implement ExecuteModifications; the wildcards and
    /// configuration come in through this constructor.
    /// </summary>
    public abstract class FileAction : FileAction<FileBasedRule>
    {
        protected FileAction(IEnumerable<string> sourceFilenameWildcards, IEnumerable<string> targetFilenameWildcards
            , Configuration config)
        {
            SourceFilenameWildcards = sourceFilenameWildcards;
            TargetFilenameWildcards = targetFilenameWildcards;
            Config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Returns null on a missing rule, object or vault, the unchanged current version when no
        /// file matches, and otherwise the result of CheckIn.
        /// </summary>
        public override ObjVer ExecuteAction(FileBasedRule rule, ObjID objId, Vault vault, CopyModeExt copyMode, ObjID sourceObjId = null)
        {
            // Both log properties stay attached to every log entry written until the end of this
            // block, including entries from the subclass.
            using (LogContext.PushProperty("Rules", new[] { rule?.Name }))
            using (LogContext.PushProperty("BusinessCritical", (rule as TriggerBasedRule)?.BusinessCritical))
            {
                if (rule == null || objId == null || vault == null)
                {
                    return null;
                }
                Log.Verbose("Rule executing {Action} on object {Obj}.", GetType().Name, objId.TryGetObjIDString());
                ObjVer objVer = (vault.ObjectOperations as IVaultObjectOperations)?.GetLatestObjVerEx(objId, false);
                var objVerEx = new ObjVerEx(vault, objVer);
                Log.Verbose("Modifying object {Obj}, version {ObjVer}.", objVerEx.TryGetObjIDString(), objVerEx.TryGetObjVerString());
                ObjVerEx sourceObj = null;
                ObjVer sourceObjVer = null;
                ObjectFile sourceFile = null;
                // The ref arguments are filled only when sourceObjId is given; otherwise
                // sourceObjVer and sourceFile stay null for the subclass.
                var targetFiles = GetTargetFiles(vault, copyMode, sourceObjId, objVerEx, ref sourceObj, ref sourceObjVer, ref sourceFile);
                if (!targetFiles.Any())
                {
                    Log.Verbose("There are no files for modification on object {Obj}, version {ObjVer}.", objId.TryGetObjIDString(), objVerEx.TryGetObjVerString());
                    // Nothing matched, so no checkout happens and the current version is returned
                    // as it is.
                    return objVerEx.ObjVer;
                }

                var filesForUpdate = new List<ObjectFileForUpdate>();
                foreach (var fileForModification in targetFiles)
                {
                    if (fileForModification == null)
                    {
                        continue;
                    }         
                    // Each file is modified against the version read above, and the new content is
                    // kept only in memory until CheckIn.
                    ExecuteActionOnFile(vault, objVerEx.ObjVer, fileForModification, copyMode, out var updatedFile, sourceObjVer, sourceFile);
                    if (updatedFile != null)
                    {
                        filesForUpdate.Add(updatedFile);
                    }
                }
                // An empty list still goes through CheckIn.
                return CheckIn(objVerEx, filesForUpdate);
            }
        }

        /// <summary>
        /// All updated files go into one checkout so they land in a single new version. On error
        /// the exception is logged and null is returned.
        /// </summary>
        private ObjVer CheckIn(ObjVerEx targetObj, List<ObjectFileForUpdate> filesForUpdate)
        {
            // needCheckin holds the result of StartRequireCheckedOut and is handed back to
            // EndRequireCheckedOut; the success log and the undo on error run only when it is
            // true.
            var needCheckin = false;
            if (filesForUpdate != null)
            {
                try
                {
                    needCheckin = targetObj.StartRequireCheckedOut();
                    foreach (var file in filesForUpdate)
                    {
                        ReplaceFileContent(targetObj, file);
                    }
                    targetObj.EndRequireCheckedOut(needCheckin);
                    if (needCheckin)
                    {
                        Log.Verbose("Rule executed {Action} on object {Obj}, version {ObjVer}.", GetType().Name, targetObj.TryGetObjIDString(), targetObj?.TryGetObjVerString());
                    }
                    return targetObj.ObjVer;
                }
                catch (Exception exc)
                {
                    Log.Error(exc, "Error updating files of object {Obj}, version {ObjVer}.", targetObj.TryGetObjIDString(), targetObj.TryGetObjVerString());
                    if (needCheckin)
                    {
                        try
                        {
                            // A failure to undo is only logged as a warning, and null is still
                            // returned.
                            targetObj.ForceUndoCheckout();
                        }
                        catch (Exception undoExc)
                        {
                            Log.Warning(undoExc, "Error undoing checkout of object {Obj}, version {ObjVer}.", targetObj.TryGetObjIDString(), targetObj.TryGetObjVerString());
                        }
                    }
                    return null;
                }
            }
            return targetObj.ObjVer;
        }

        /// <summary>
        /// With a source object ID, the latest source version is loaded and its first file matching
        /// SourceFilenameWildcards becomes sourceFile. The match is evaluated with the target
        /// object as the first argument.
        /// </summary>
        private List<ObjectFile> GetTargetFiles(Vault vault, CopyModeExt copyMode, ObjID sourceObjId, ObjVerEx targetObj, 
            ref ObjVerEx sourceObj, ref ObjVer sourceObjVer, ref ObjectFile sourceFile)
        {
            if (sourceObjId != null)
            {
                sourceObjVer = (vault.ObjectOperations as IVaultObjectOperations)?.GetLatestObjVerEx(sourceObjId, false);
                sourceObj = new ObjVerEx(vault, sourceObjVer);
                sourceFile = sourceObj.Vault?.ObjectFileOperations?.GetFiles(sourceObj.ObjVer)?.Cast<ObjectFile>()
                    .FirstOrDefault(f => ObjectHelpers.FilenameMatchesWildcard(targetObj, f, SourceFilenameWildcards));
            }

            List<ObjectFile> targetFiles;
            // The mode decides which wildcard list chooses the target files. With
            // LinkedObjectVersion or a loaded source object the TargetFilenameWildcards apply,
            // otherwise the SourceFilenameWildcards do. For example, a cell action with SameObject
            // has no source object, so the source wildcards pick the files it rewrites on the
            // triggering object.
            if (copyMode == CopyModeExt.LinkedObjectVersion || sourceObj != null)
            {
                // A missing vault or file list yields an empty list, which ExecuteAction treats as
                // nothing to modify.
                targetFiles = targetObj.Vault?.ObjectFileOperations?.GetFiles(targetObj.ObjVer)?.Cast<ObjectFile>()
                    .Where(f => ObjectHelpers.FilenameMatchesWildcard(targetObj, f, TargetFilenameWildcards)).ToList() ?? new List<ObjectFile>();
            }
            else
            {
                targetFiles = targetObj.Vault?.ObjectFileOperations?.GetFiles(targetObj.ObjVer)?.Cast<ObjectFile>()
                    .Where(f => ObjectHelpers.FilenameMatchesWildcard(targetObj, f, SourceFilenameWildcards)).ToList() ?? new List<ObjectFile>();
            }

            return targetFiles;
        }

        private static void ReplaceFileContent(ObjVerEx obj, ObjectFileForUpdate file)
        {
            // The files are listed again on the checked-out object and matched by title and
            // extension to the file captured before checkout. With several matches, the first one
            // is replaced.
            var filesFromObject = obj.GetFilesFromObject("*");
            if (filesFromObject.Any())
            {
                var objFile = filesFromObject.FirstOrDefault(m => m?.Title == file.CurrentFile.Title &&
                                                                  m?.Extension == file.CurrentFile.Extension);
                objFile.ReplaceFileContent(obj.Vault, file.UpdatedFile);
            }
        }

        /// <summary>
        /// Any exception from ExecuteModifications is logged as a warning and swallowed, so
        /// updatedFile stays null and the remaining files are still processed.
        /// </summary>
        protected void ExecuteActionOnFile(Vault vault, ObjVer obj, ObjectFile fileForModification, CopyModeExt copyMode,
            out ObjectFileForUpdate updatedFile, ObjVer sourceObj = null, ObjectFile sourceFile = null)
        {
            updatedFile = null;
            try
            {
                if (vault == null || obj == null || fileForModification == null)
                {
                    return;
                }
                ExecuteModifications(vault, obj, fileForModification, copyMode, out updatedFile, sourceObj, sourceFile);
            }
            catch (Exception exc)
            {
                Log.Warning(exc, "Error executing modifications on file {File} on object {Obj}, version {ObjVer}.",
                    fileForModification?.GetNameForFileSystem(), obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
            }
        }
    }
}
