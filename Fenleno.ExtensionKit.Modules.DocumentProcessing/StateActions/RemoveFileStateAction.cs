using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Helpers;
using NLog;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Triggers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;
using FileHelpers = Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers.FileHelpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    /// <summary>
    /// Removes files from objects or other objects based on the provided config settings.
    /// </summary>
    public class RemoveFileStateAction : StateAction
    {
        /// <summary>
        /// The NLog logger to log messages to.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stores removed file IDs by object ID.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, List<int>> _removedDocumentIds = new Dictionary<string, List<int>>();

        /// <summary>
        /// Stores objects to delete.
        /// </summary>
        [ThreadStatic]
        private static List<ObjVerEx> _removedObjects = new List<ObjVerEx>();

        /// <summary>
        /// Indicates whether the object should be converted back to a single file.
        /// </summary>
        [ThreadStatic]
        private static bool _convertToSingleFile;

        /// <summary>
        /// Gets the remove file action config settings.
        /// </summary>
        public RemoveFileSettingsConfig RemoveFileConfig { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveFileStateAction" /> class.
        /// </summary>
        public RemoveFileStateAction(Impersonation impersonation, RemoveFileSettingsConfig removeFileConfig,
            IEnumerable<string> filenameWildcards, Config.Configuration config)
            : base(impersonation, filenameWildcards, config)
        {
            RemoveFileConfig = removeFileConfig;
        }

        /// <summary>
        /// Executes modifications on an object's file independently.
        /// </summary>
        /// <param name="vault">The current vault.</param>
        /// <param name="obj">The object to perform modifications for.</param>
        /// <param name="objFile">
        /// The object file to perform modifications on. If the method is invoked
        /// <para>by a state trigger, this value is null.</para>
        /// </param>
        /// <param name="file">The converted file. If the method is invoked by a state trigger, this should be an empty string.</param>
        /// <param name="createdFiles">Outputs the created files when this setting is toggled.</param>
        /// <param name="newTitle">Outputs the updated title from a title mask rule.</param>
        /// <param name="propertyValues">Outputs any property values generated from modifications.</param>
        /// <returns>The given file; null if no object is given.</returns>
        protected override string ExecuteModifications(Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            string file,
            out ObjectFile[] createdFiles,
            out string newTitle,
            out List<PropertyValue> propertyValues)
        {
            createdFiles = new ObjectFile[0];
            newTitle = null;
            propertyValues = null;

            // A null object gives a null result and leaves the output parameters at their
            // defaults.
            if (obj == null) return null;

            Logger.Info("Executing {ActionMode} action for source object {Source}.", RemoveFileConfig.RemoveFile.RemoveFileActionMode.ToString(), obj.TryGetObjIDString());
            RemoveFileActionMode action = RemoveFileConfig.RemoveFile.RemoveFileActionMode;
            if (action == RemoveFileActionMode.RemoveFromSourceObject)
            {
                RemoveFileFromSource(vault, obj, RemoveFileConfig.RemoveFile);
            }
            else if (action == RemoveFileActionMode.RemoveFromCustomObject)
            {
                RemoveFileFromTarget(vault, obj, RemoveFileConfig.RemoveFile);
            }
            else
            {
                // In a trigger call this exception is caught and logged by ExecuteActionOnFile.
                throw new RemoveFileException("Unsupported remove file action mode, unable to remove file.");
            }

            return file;
        }

        /// <summary>
        /// Perform object file modifications by invoking a state action rule.
        /// </summary>
        /// <param name="rule">The rule config that invoked the state action.</param>
        /// <param name="objId">The ID of the object to perform modifications for.</param>
        /// <param name="vault">The current vault.</param>
        /// <returns>The object version after changes have been saved.</returns>
        public override ObjVer ExecuteAction(StateBasedRule rule, ObjID objId, Vault vault)
        {
            // Rule name and BusinessCritical are pushed before the null check, so a null rule
            // still logs with null scope values.
            using (ScopeContext.PushProperty("Rules", new[] {rule?.Name}))
            using (ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (rule == null || objId == null || vault == null) return null;

                Logger.Trace("Rule executing {Action} on object {Obj}.", GetType().Name, objId.TryGetObjIDString());

                var objVer = vault.ObjectOperations?.GetLatestObjVerEx(objId, false);
                var obj = new ObjVerEx(vault, objVer);

                Logger.Trace("Modifying object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                // This only collects the files and objects to remove, or for a custom target edits
                // the target; the source's own checkout happens below. Exceptions are caught and
                // logged inside, so the check-out still runs.
                ExecuteActionOnFile(vault, obj?.ObjVer, null, null, out _, out _);

                // A failed check-out returns null, and the later calls then receive null ObjVer
                // values.
                var checkedOutObject = vault.ObjectOperations?.CheckOut(obj.ObjVer?.ObjID);
                var newObj = new ObjVerEx(vault, checkedOutObject);

                var versionLabel = GetVersionLabel(vault);
                vault.ObjectPropertyOperations?.SetProperty(checkedOutObject?.ObjVer, versionLabel);

                var user = Impersonation?.GetUser(obj);
                if (Impersonation != null && user != null)
                    vault.ObjectPropertyOperations.SetLastModificationInfoAdmin(checkedOutObject?.ObjVer,
                        true, user.Value, false, user.Value);

                // The IDs were collected by RemoveFileFromSource during ExecuteActionOnFile above;
                // the files are deleted while the object is checked out, so they drop out of the
                // version checked in below.
                if (_removedDocumentIds != null && _removedDocumentIds.Any())
                    FileHelpers.DeleteFiles(vault, _removedDocumentIds);

                // This runs after the file deletion so the file count it reads reflects the
                // removals; the flag is only set when exactly one file remains.
                ConvertBackToSingleFile(newObj, _convertToSingleFile);
                var checkedInObject = vault.ObjectOperations?.CheckIn(checkedOutObject?.ObjVer);
                var output = checkedInObject?.ObjVer;

                // Objects are deleted only after check-in, so the new version with the label and
                // modifier is saved before the object goes away.
                if (_removedObjects != null && _removedObjects.Any())
                {
                    DeleteObjects(_removedObjects);
                }

                Logger.Info("Rule executed {Action} on object {Obj}, version {ObjVer}.", GetType().Name, objId.TryGetObjIDString(), output != null ? output.TryGetObjVerString() : null);
                return output;
            }
        }

        /// <summary>
        /// Perform object file modifications by invoking a state action trigger.
        /// </summary>
        /// <param name="vault">The current vault.</param>
        /// <param name="obj">The object to perform modifications for.</param>
        /// <param name="committedFile">The object's committed file.</param>
        /// <param name="fileForModification">The object's file for modification (if available).</param>
        /// <param name="createdFiles">Outputs the created files when this setting is toggled.</param>
        /// <param name="propertyValues">Outputs any property values generated from modifications.</param>
        public override void ExecuteActionOnFile(Vault vault,
            ObjVer obj,
            ObjectFile committedFile,
            ObjectFile fileForModification,
            out ObjectFile[] createdFiles,
            out List<PropertyValue> propertyValues)
        {
            createdFiles = new ObjectFile[0];
            // This placeholder is shadowed by the discard in the call below and receives nothing.
            string _ = null;

            propertyValues = new List<PropertyValue>();

            try
            {
                // The null check is inside the try so that nothing thrown from
                // ExecuteModifications escapes; the caller sees only an empty result.
                if (vault == null || obj == null) return;
                ExecuteModifications(vault, obj, committedFile, string.Empty, out createdFiles, out _, out propertyValues);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Error executing modifications on object {Obj}, version {ObjVer}.", obj?.TryGetObjIDString(), obj?.TryGetObjVerString()); ;
            }
        }

        /// <summary>
        /// Removes file from the source object.
        /// </summary>
        /// <param name="vault">The current vault.</param>
        /// <param name="obj">The source object to remove file from.</param>
        /// <param name="config">The config settings to use.</param>
        public static void RemoveFileFromSource(Vault vault, ObjVer obj, RemoveFileConfig config)
        {
            // The static collections are reset on every call, so only the IDs and objects of the
            // most recent invocation are acted on later in ExecuteAction; each thread has its
            // own copy of these fields.
            _removedDocumentIds = new Dictionary<string, List<int>>();
            _removedObjects = new List<ObjVerEx>();
            _convertToSingleFile = false;

            var objVer = vault.ObjectOperations?.GetLatestObjVerEx(obj.ObjID, false);
            var source = new ObjVerEx(vault, objVer);
            // Refresh loads the latest properties and files before the wildcard filter runs.
            source.Refresh();

            var objectFiles = source.Vault?.ObjectFileOperations?.GetFiles(source.ObjVer)?
                .Cast<ObjectFile>().Where(f =>
                    ObjectHelpers.FilenameMatchesWildcard(source, f, config.SourceFilenameWildcards)).ToList();

            if (objectFiles == null) objectFiles = new List<ObjectFile>();
            if (!objectFiles.Any()) return;

            // This is set only when at least one file matched; with no match it stays false.
            _convertToSingleFile = config.ConvertToSingleFile;

            var sourceIdString = source.TryGetObjIDString();
            // The key is the source ID string, so repeated matches for one object append to a
            // single list rather than replacing it.
            if (!_removedDocumentIds.TryGetValue(sourceIdString, out _))
            {
                _removedDocumentIds[sourceIdString] = new List<int>();
            }

            _removedDocumentIds[sourceIdString].AddRange(objectFiles.ToList().Select(item => item.ID).ToList());

            if (config.DeleteSourceObject)
            {
                _removedObjects.Add(source);
            }
        }

        /// <summary>
        /// Removes files from the target object.
        /// </summary>
        /// <param name="vault">The current vault.</param>
        /// <param name="obj">The source object to search the target object for.</param>
        /// <param name="config">The config settings to use.</param>
        public static void RemoveFileFromTarget(Vault vault, ObjVer obj, RemoveFileConfig config)
        {
            // The target branch fills only _removedObjects; it deletes files itself, so
            // _removedDocumentIds stays empty here.
            _removedDocumentIds = new Dictionary<string, List<int>>();
            _removedObjects = new List<ObjVerEx>();
            _convertToSingleFile = false;

            var objVer = vault.ObjectOperations?.GetLatestObjVerEx(obj.ObjID, false);
            var source = new ObjVerEx(vault, objVer);

            // With no searches configured this returns true while target is still null; the null
            // target then throws inside the try below, the catch swallows it, and nothing is
            // removed.
            if (!GetVaultSearchResult(source, config, out var target)) return;

            var checkedOut = false;
            try
            {
                // checkedOut records whether this call did the check-out, so EndRequireCheckedOut
                // and the undo in the catch only act on a check-out this method started.
                checkedOut = target.StartRequireCheckedOut();
                target.Refresh();

                var objectFiles = target.Vault?.ObjectFileOperations?.GetFiles(target.ObjVer)?.Cast<ObjectFile>()
                    .Where(f =>
                        ObjectHelpers.FilenameMatchesWildcard(target, f, config.TargetFilenameWildcards)).ToList();
                if (objectFiles == null) objectFiles = new List<ObjectFile>();

                // The check-out is closed here as well, because the early return skips the closing
                // call further down.
                if (!objectFiles.Any())
                {
                    target.EndRequireCheckedOut(checkedOut);
                    return;
                }

                FileHelpers.DeleteFiles(target, objectFiles);

                // Converting here, before EndRequireCheckedOut, lets the single-file flag be saved
                // in the same checked-out version as the deletions.
                ConvertBackToSingleFile(target, config.ConvertToSingleFile);

                target.EndRequireCheckedOut(checkedOut);

                // DeleteSourceObject queues the target, not the source; the deletion happens after
                // check-in in ExecuteAction.
                if (config.DeleteSourceObject)
                {
                    _removedObjects.Add(target);
                }
            }
            catch (Exception ex)
            {
                // Errors are not rethrown, so a failed target update leaves ExecuteAction unaware
                // of it, and only a check-out made by this call is undone.
                Logger.Warn(ex, "Error removing files from the target of object {Obj}.", source.TryGetObjIDString());
                if (checkedOut)
                {
                    try
                    {
                        target.ForceUndoCheckout();
                    }
                    catch (Exception e)
                    {
                        Logger.Warn(e, "Error undoing checkout of object {Obj}, version {ObjVer}.", target.TryGetObjIDString(), target.TryGetObjVerString()); ;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the specified objects.
        /// </summary>
        /// <param name="objects">The objects to delete.</param>
        private static void DeleteObjects(List<ObjVerEx> objects)
        {
            // A failure on one object is logged and the loop continues, so one undeletable object
            // does not stop the others.
            foreach (var obj in objects)
            {
                Logger.Trace("Deleting object {ObjectID}.", obj.TryGetObjIDString());
                try
                {
                    obj.Delete();
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Couldn't delete object {ObjectID}.", obj.TryGetObjIDString()); ;
                }
            }
        }

        /// <summary>
        /// Converts a converted Input file type back to a single document file.
        /// </summary>
        /// <param name="obj">The object to convert back to a single document file.</param>
        /// <param name="convertToSingleFile">Indicates whether to convert the object back to a single file.</param>
        private static void ConvertBackToSingleFile(ObjVerEx obj, bool convertToSingleFile)
        {
            // With two or more files, or zero files, nothing is changed; the flag is never set to
            // false here.
            if (!convertToSingleFile) return;

            var objectFiles = obj.Vault.ObjectFileOperations.GetFiles(obj.ObjVer)?
                .Cast<ObjectFile>().ToList();

            if (objectFiles == null)
                objectFiles = new List<ObjectFile>();

            if (objectFiles.Count == 1)
            {
                obj.SaveProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject, MFDataType.MFDatatypeBoolean, true);
            }
        }

        /// <summary>
        /// Searches the vault for the target object of the source object.
        /// </summary>
        /// <param name="source">The source object to search the target object for.</param>
        /// <param name="config">The config settings to use.</param>
        /// <param name="target">Outputs the found target object.</param>
        /// <returns>False if there is no source object or no search matched; otherwise true.</returns>
        protected static bool GetVaultSearchResult(ObjVerEx source, RemoveFileConfig config, out ObjVerEx target)
        {
            target = null;
            if (source == null) return false;

            // Searches are tried in order and the first match wins; 60 is passed to every search
            // unchanged.
            if (config.Search == null || !config.Search.Any()) return true;

            foreach (var search in config.Search)
            {
                if (search != null && search.IsVaultSearchResultMatched(source, config.SearchSort, 60, out target))
                    return true;
            }

            return false;
        }
    }
}
