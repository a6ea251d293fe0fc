/*
 * Puts an object's earlier files back after a later version replaced them, for example with PDFs.
 * ExecuteAction fetches the latest version with retries and hands it to RestoreOriginalFiles,
 * which finds the most recent version that still holds the original files. If that version is
 * older than the latest one, it checks out the latest version and calls ReplaceFile for each
 * original file, then checks the object back in. ExecuteAction passes on the ObjVer of whatever
 * version comes back, and returns null only when the fetch fails or no version with originals
 * exists.
 */
using Fenleno.ExtensionKit.VAF.DocumentApproval.Config;
using Fenleno.ExtensionKit.VAF.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Actions;
using Fenleno.VAF.Helpers.Extensions;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;
using MFilesAPI.Extensions;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Actions
{
    public class RestoreFromPdfAction : Action
    {
        public RestoreFromPdfAction(Config.Configuration config, Log log) : base(config, log) { }

        /// <summary>
        /// Where existing PDFs are splatted onto the object, restore the pre-existing files.
        /// </summary>
        /// <param name="objID">The ObjID of the object to operate on.</param>
        /// <param name="vault">An instance of the vault object.</param>
        /// <returns>Resulting objVer of the checked in object. If null, then no action was taken</returns>
        public override ObjVer ExecuteAction(ObjID objID, Vault vault)
        {
            ObjVerEx objVerEx;

            // Give the document a moment to get its steam legs before we fetch it.
            objVerEx = ObjectHelpers.TryFetchLatestObjVerWithRetry(objID, vault, Config.Advanced.RetryInterval);
            if (objVerEx == null)
            {
                Log.Warning("Error fetching latest version for object {Obj}.", objID.UniqueObjectID());
                return null;
            }

            Log.Verbose("Got latest version of object {Obj}.", objID != null ? objID.UniqueObjectID() : null);
            // The result can be the newly checked-in version, the earlier version that already
            // holds the originals, or the version left after undoing a checkout; only null ends
            // the action here.
            ObjectVersion objVersion = RestoreOriginalFiles(objVerEx, vault);

            if (objVersion == null)
            {
                Log.Verbose("Didn't restore files on object {Obj} with their originals.", objID != null ? objID.UniqueObjectID() : null);
                return null;
            }
            this.Log.Information("Restored original on object {Obj}.", objID != null ? objID.UniqueObjectID() : null);

            return objVersion.ObjVer;
        }

        protected ObjectVersion RestoreOriginalFiles(ObjVerEx obj, Vault vault)
        {
            // Get the most recent version with original files.
            ObjVerEx lastVersionWithOriginalFiles = ObjectHelpers.GetVersionWithOriginalFiles(obj, vault);

            // Example: if the latest version is 5 and the originals are on version 3, the restore
            // runs. If the originals are on version 5, that version's info is returned unchanged.
            // If no such version exists, null is returned.
            if (lastVersionWithOriginalFiles != null && lastVersionWithOriginalFiles.Version != obj.Version)
            {
                IEnumerable<ObjectFile> origFiles;
                // The null-conditional turns a missing collection into null, and Cast lets LINQ
                // work on the COM collection.
                origFiles = vault.ObjectFileOperations.GetFiles(lastVersionWithOriginalFiles.ObjVer)?.Cast<ObjectFile>();
                if (origFiles == null)
                {
                    Log.Verbose("Unable to fetch files from version {Ver} of object {Obj}.", lastVersionWithOriginalFiles.Version, obj?.UniqueObjectID());
                    // This returns the older version's info, so ExecuteAction still logs a restore
                    // even though nothing changed.
                    return lastVersionWithOriginalFiles.Info;
                }
                Log.Verbose("Fetched original files from version {Ver} of object {Obj}.", lastVersionWithOriginalFiles.Version, obj?.UniqueObjectID());

                // Check out latest version so we can modify it.
                ObjectVersion newVer = vault.ObjectOperations.CheckOut(obj.ObjID);
                // The files are read from the checked-out version, because their FileVer values
                // are what the rename and upload act on.
                IEnumerable<ObjectFile> files = vault.ObjectFileOperations.GetFilesForModificationInEventHandler(newVer.ObjVer)?.Cast<ObjectFile>();
                if (files == null)
                {
                    Log.Verbose("No files found on object {Obj}. Unable to restore originals.", obj?.UniqueObjectID());
                    // Undoing the checkout keeps the object from staying checked out; its non-null
                    // result flows back to ExecuteAction.
                    return vault.ObjectOperations.UndoCheckout(newVer.ObjVer);
                }

                // Restore original files onto new version.
                foreach (ObjectFile origFile in origFiles)
                {
                    // ReplaceFile's result is ignored, so one failed file doesn't stop the others,
                    // and the check-in still happens.
                    ReplaceFile(origFile, files, newVer, vault);
                }

                ObjectVersion checkedInVersion = vault.ObjectOperations.CheckIn(newVer.ObjVer);
                Log.Verbose("Restored original files for object {Obj}.", obj?.UniqueObjectID());
                return checkedInVersion;
            }

            return lastVersionWithOriginalFiles?.Info;
        }

        /// <summary>
        /// Returns true only when a matching current file was found and its content was
        /// overwritten; a null argument returns false at once.
        /// </summary>
        protected bool ReplaceFile(ObjectFile newFile, IEnumerable<ObjectFile> currFiles, ObjectVersion obj, Vault vault)
        {
            if (newFile == null || obj == null || vault == null)
                return false;

            string LogMsg = "Error trying to replace file {File} on object {Obj}.";
            try
            {
                //exitstance check... prevent it falling over at this rummy go
                ObjectFile currFile = currFiles.FirstOrDefault(f => f.ID == newFile.ID);
                if (currFile == null)
                {
                    LogMsg += " Unable to find file to replace.";
                    Log.Warning(LogMsg, newFile.Title, obj.ObjVer.UniqueObjectID());
                    return false;
                }
                // Rename new file to the old file name.
                vault.ObjectFileOperations.RenameFile(obj.ObjVer, currFile.FileVer, currFile.Title, newFile.Extension, true);

                // Replace the new file with the old file.
                using (FileDownloadStream stream = new FileDownloadStream(newFile, vault))
                using (FileUploadStream uploadStream = new FileUploadStream(currFile.FileVer, obj.OriginalObjID, vault))
                {
                    stream.CopyTo(uploadStream);
                    // The flag is set after the copy, so an exception during CopyTo leaves the
                    // upload uncommitted when the stream is disposed.
                    uploadStream.AutomaticallyCommitOnDisposal = true;
                }
                Log.Verbose("Replaced file {FilenameAndGuid} on object {Obj}.", newFile.FilenameAndGuid(), obj.ObjVer?.UniqueObjectID());
                return true;
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so the caller sees only false.
                Log.Warning(e, LogMsg, newFile.Title, obj.ObjVer.UniqueObjectID());
                return false;
            }
        }
    }
}
