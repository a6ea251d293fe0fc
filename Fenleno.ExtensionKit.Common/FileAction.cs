/*
 * Applies a subclass-defined change to the files of the latest version of a vault object,
 * optionally using one file taken from a second source object. ExecuteAction gets the latest
 * target version and picks its files by wildcard through GetTargetFiles. It passes each file to
 * ExecuteActionOnFile, which runs the subclass's ExecuteModifications and collects the updated
 * files. CheckIn then writes them back while the object is checked out. A failure on one file is
 * logged and that file is skipped. A failure while saving is logged, the checkout may be undone,
 * and null is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common
{
    /// <summary>
    /// Subclasses supply ExecuteModifications; the two wildcard sets decide which source file and
    /// which target files take part.
    /// </summary>
    public abstract class FileAction
    {
        protected readonly Logger Log = LogManager.GetCurrentClassLogger();

        protected FileAction(IEnumerable<string> sourceFilenameWildcards,
            IEnumerable<string> targetFilenameWildcards)
        {
            SourceFilenameWildcards = sourceFilenameWildcards;
            TargetFilenameWildcards = targetFilenameWildcards;
        }

        public IEnumerable<string> SourceFilenameWildcards { get; }

        public IEnumerable<string> TargetFilenameWildcards { get; }

        public ObjVer ExecuteAction(FileBasedRule rule, ObjID objId, Vault vault, CopyModeExt copyMode, ObjID sourceObjId = null)
        {
            // Both scopes open before the argument check, so the rule name and BusinessCritical
            // flag tag every log entry of the call, including the early return.
            using (ScopeContext.PushProperty("Rules", new[] { rule?.Name }))
            using (ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                // Missing arguments give the same null result that CheckIn returns when saving
                // fails.
                if (rule == null || objId == null || vault == null)
                    return null;
                Log.Trace("Rule executing {Action} on object {Obj}.", GetType().Name, objId.TryGetObjIDString());
                
                var objVer = vault.ObjectOperations?.GetLatestObjVerEx(objId, false, false, false);

                ObjVerEx objVerEx;
                ObjVer sourceObjVer = null;
                ObjectFile sourceFile = null;
                ObjVerEx sourceObj = null;
                // objVerEx is assigned inside the argument list so it can be used after the call.
                // The ref variables are filled only when sourceObjId is given; otherwise they stay
                // null and ExecuteModifications receives no source.
                var targetFiles = GetTargetFiles(vault, copyMode, sourceObjId, objVerEx = new ObjVerEx(vault, objVer), ref sourceObj, ref sourceObjVer, ref sourceFile);
                if (!targetFiles.Any())
                {
                    Log.Trace("There are no files for modification on object {Obj}, version {ObjVer}.", objId.TryGetObjIDString(), objVerEx.TryGetObjVerString());
                    // Nothing matched, so the current version is returned without any checkout.
                    return objVerEx.ObjVer;
                }
            
                Log.Trace("Modifying object {Obj}, version {ObjVer}.", objVerEx.TryGetObjIDString(), objVerEx.TryGetObjVerString());

                var filesForUpdate = new List<ObjectFileForUpdate>();
                foreach (var objFile in targetFiles)
                {
                    if (objFile == null)
                        continue;
                    
                    // Exceptions are caught inside this call, so one failing file does not stop
                    // the rest. A null forUpdate means that file is left out of the save.
                    ExecuteActionOnFile(vault, objVerEx.ObjVer, objFile, copyMode, out var forUpdate,
                        sourceObjVer,
                        sourceFile);
                    if (forUpdate != null)
                        filesForUpdate.Add(forUpdate);
                }

                // filesForUpdate is never null here. An empty list still reaches the checkout
                // calls in CheckIn, but no content is replaced.
                return CheckIn(objVerEx, filesForUpdate);
            }
        }

        protected abstract void ExecuteModifications(Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            CopyModeExt copyMode,
            out ObjectFileForUpdate updatedFile,
            ObjVer sourceObj = null, ObjectFile sourceFile = null);

        protected void ExecuteActionOnFile(Vault vault,
            ObjVer obj,
            ObjectFile fileForModification,
            CopyModeExt copyMode,
            out ObjectFileForUpdate updatedFile,
            ObjVer sourceObj = null, ObjectFile sourceFile = null)
        {
            // The out value is set first, so it is defined on the early return and after a caught
            // exception.
            updatedFile = null;
            if (vault == null || obj == null || fileForModification == null)
                return;
            try
            {
                ExecuteModifications(vault, obj, fileForModification, copyMode, out updatedFile, sourceObj, sourceFile);
            }
            catch (Exception ex)
            {
                // Logged as a warning and not rethrown, so the file simply drops out of the update
                // list.
                Log.Warn(ex, "Error executing modifications on file {File} on object {Obj}, version {ObjVer}.",
                    fileForModification?.GetNameForFileSystem(), obj?.TryGetObjIDString(), obj?.TryGetObjVerString());
            }
        }

        private List<ObjectFile> GetTargetFiles(Vault vault,
            CopyModeExt copyMode,
            ObjID sourceObjId,
            ObjVerEx targetObj,
            ref ObjVerEx sourceObj,
            ref ObjVer sourceObjVer,
            ref ObjectFile sourceFile)
        {
            // If source exists, get a file from the source object, which matches the source wildcards.
            if (sourceObjId != null)
            {
                // sourceObj becomes non-null here even when no file matches, so sourceFile can be
                // null while sourceObj is set.
                sourceObjVer = vault.ObjectOperations?.GetLatestObjVerEx(sourceObjId, false, false, false);
                sourceObj = new ObjVerEx(vault, sourceObjVer);
                sourceFile = sourceObj.Vault?.ObjectFileOperations?.GetFiles(sourceObj.ObjVer)?.Cast<ObjectFile>()
                    .FirstOrDefault(f => ObjectHelpers.FilenameMatchesWildcard(targetObj, f, SourceFilenameWildcards));
            }

            // Get files from the target object, which match target wildcards (for overwriting or when a source exists) or source wildcards otherwise
            var targetFiles = new List<ObjectFile>();
            // For example, with a mode other than Overwrite and no source id, the target's own
            // files are filtered by SourceFilenameWildcards. With Overwrite, or when a source
            // object was loaded, TargetFilenameWildcards is used.
            if (copyMode == CopyModeExt.Overwrite || sourceObj != null)
            {
                // The ?? fallback gives an empty list when Vault or ObjectFileOperations is null.
                targetFiles = targetObj.Vault?.ObjectFileOperations?.GetFiles(targetObj.ObjVer)
                        ?.Cast<ObjectFile>()
                        .Where(f => ObjectHelpers.FilenameMatchesWildcard(targetObj, f, TargetFilenameWildcards))
                        .ToList()
                    ?? new List<ObjectFile>();
            }
            else
            {
                targetFiles = targetObj.Vault?.ObjectFileOperations?.GetFiles(targetObj.ObjVer)
                        ?.Cast<ObjectFile>()
                        .Where(f => ObjectHelpers.FilenameMatchesWildcard(targetObj, f, SourceFilenameWildcards))
                        .ToList()
                    ?? new List<ObjectFile>();
            }

            return targetFiles;
        }

        protected ObjVer CheckIn(ObjVerEx targetObj, List<ObjectFileForUpdate> filesForUpdate)
        {
            // A null list skips the checkout and returns the current version unchanged.
            if (filesForUpdate == null)
                return targetObj.ObjVer;

            var needsUndoCheckout = false;
            try
            {
                needsUndoCheckout = targetObj.StartRequireCheckedOut();
                foreach (var file in filesForUpdate)
                    ReplaceFileContent(targetObj, file);
                // The flag from StartRequireCheckedOut is passed back here, and ObjVer is read
                // only after this call.
                targetObj.EndRequireCheckedOut(needsUndoCheckout);

                if (needsUndoCheckout)
                    Log.Trace($"Rule executed {GetType().Name} on object {targetObj.TryGetObjIDString()}, version {targetObj?.TryGetObjVerString()}.");
                return targetObj.ObjVer;
            }
            catch (Exception ex)
            {
                // The exception is logged and the caller gets null, so a failed save is
                // distinguishable from success by the return value.
                Log.Error(ex,
                    $"Error saving files of object {targetObj.TryGetObjIDString()}, version {targetObj.TryGetObjVerString()}.");
                // The undo runs only when StartRequireCheckedOut returned true. An undo failure is
                // logged as a warning, so the original error stays the one reported as an error.
                if (needsUndoCheckout)
                    try
                    {
                        targetObj.ForceUndoCheckout();
                    }
                    catch (Exception ex1)
                    {
                        Log.Warn(ex1,
                            $"Error undoing checkout of object {targetObj.TryGetObjIDString()}, version {targetObj.TryGetObjVerString()}.");
                    }
            }

            return null;
        }

        private static void ReplaceFileContent(ObjVerEx obj, ObjectFileForUpdate file)
        {
            // Files are matched by title and extension against the update's CurrentFile, not by
            // file id. The first match gets the content of UpdatedFile. The Any check only covers
            // an object that has no files.
            var oldVersion = ObjectHelpers.GetFilesFromObject(obj, "*");
            if (oldVersion.Any())
                oldVersion
                    .FirstOrDefault(m => m?.Title == file.CurrentFile.Title && m?.Extension == file.CurrentFile.Extension)
                    .ReplaceFileContent(obj.Vault, file.UpdatedFile);
        }
    }
}
