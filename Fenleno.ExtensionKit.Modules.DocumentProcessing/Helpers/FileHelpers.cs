using MFilesAPI;
using MFiles.VAF.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers
{
    /// <summary>
    /// Contains helper methods for operations related to files.
    /// </summary>
    public static class FileHelpers
    {
        /// <summary>
        /// Logger which is used for logging.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Checks is a given string a Word file extension.
        /// </summary>
        /// <param name="extension">String to be checked.</param>
        /// <returns><see cref="true" /> if a given string is a Word extension, <see cref="false" /> otherwise.</returns>
        public static bool IsWordFileExtension(this string extension)
        {
            // Null, empty and whitespace-only input is never a Word extension, so callers need not
            // check before calling.
            if (string.IsNullOrWhiteSpace(extension))
                return false;

            // The match ignores case and an optional leading dot, so "DOCX", ".doc" and "docx" all
            // match; "docm" or "rtf" do not.
            return new string[] { "doc", "docx" }
                .Contains(extension.ToLower().TrimStart('.'));
        }

        /// <summary>
        /// Checks is a given string an Excel file extension.
        /// </summary>
        /// <param name="extension">String to be checked.</param>
        /// <returns><see cref="true" /> if a given string is a Excel extension, <see cref="false" /> otherwise.</returns>
        public static bool IsExcelFileExtension(this string extension)
        {
            // Null, empty and whitespace-only input is never an Excel extension.
            if (string.IsNullOrWhiteSpace(extension))
                return false;

            // Case and a leading dot are ignored, so ".XLSX" matches; other spreadsheet extensions
            // such as "xlsm" do not.
            return new string[] { "xls", "xlsx" }
                .Contains(extension.ToLower().TrimStart('.'));
        }

        /// <summary>
        /// Checks is a given string a Pdf file extension.
        /// </summary>
        /// <param name="extension">String to be checked.</param>
        /// <returns><see cref="true" /> if a given string is a Pdf extension, <see cref="false" /> otherwise.</returns>
        public static bool IsPdfFileExtension(this string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
                return false;

            // TrimStart removes every leading dot, so "..pdf" is also treated as a PDF extension.
            return "pdf" == extension.ToLower().TrimStart('.');
        }

        /// <summary>
        /// Checks is a given string a Txt file extension.
        /// </summary>
        /// <param name="extension">String to be checked.</param>
        /// <returns><see cref="true" /> if a given string is a Txt extension, <see cref="false" /> otherwise.</returns>
        public static bool IsTxtFileExtension(this string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
                return false;

            // Only an exact "txt" after lowering and trimming dots matches, so "text" does not.
            return "txt" == extension.ToLower().TrimStart('.');
        }

        /// <summary>
        /// Deletes all required files from a given object.
        /// </summary>
        /// <param name="obj">Object on which a deletion will be performed.</param>
        /// <param name="files">A list of files that are to be deleted on a given object.</param>
        public static void DeleteFiles(ObjVerEx obj, List<ObjectFile> files)
        {
            // Kept outside the loop so the catch block can log which file was being removed when
            // the failure happened.
            ObjectFile file = null;

            // The first failure stops the loop; files after it in the list stay on the object and
            // only a warning is logged.
            try
            {
                //A single file object has to become a multi-file object
                //before its files can be removed.
                if (obj.Info.SingleFile)
                    obj.SaveProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject, MFDataType.MFDatatypeBoolean, false);

                foreach (var f in files)
                {
                    file = f;
                    log.Trace("Deleting file {File} from object {Object}.", f.Title, obj.TryGetObjIDString());
                    obj.Vault.ObjectFileOperations.RemoveFile(obj.ObjVer, f.FileVer);
                }
            }
            catch (Exception e)
            {
                log.Warn(e, "Couldn't delete file {File} from object {ObjectID} which deletion is requested.", file?.Title, obj.TryGetObjIDString());
            }
        }

        /// <summary>
        /// Keys are object ID strings and values are file IDs to remove from that object; each
        /// object is handled on its own, so one failing object does not stop the others.
        /// </summary>
        public static void DeleteFiles(Vault vault, Dictionary<string, List<int>> toDelete)
        {
            if (toDelete == null)
                return;

            foreach (var d in toDelete)
            {
                log.Trace("Deleting required files on object {ObjectString}.", d.Key);
                DeleteFilesForObj(vault, d.Key, d.Value);
            }
        }

        /// <summary>
        /// Any failure, including null input, is logged as a warning instead of thrown, so callers
        /// cannot tell from the return whether files were removed.
        /// </summary>
        private static void DeleteFilesForObj(Vault vault, string objString, IEnumerable<int> fileList)
        {
            ObjVerEx objEx = null;
            bool checkedOut = false;
            IObjectFile currentlyDeleting = null;

            try
            {
                // Thrown only so the catch block logs the null input the same way as any other
                // failure.
                if (objString == null || fileList == null)
                    throw new ArgumentException("Object or object file that is to be deleted is null.");

                var objID = MFUtils.ParseObjIDString(objString);
                var objVer = vault?.ObjectOperations?.GetLatestObjVerEx(objID, true);

                objEx = new ObjVerEx(vault, objVer);
                // The returned status is handed back to EndRequireCheckedOut so the object is
                // checked in only if this call checked it out.
                checkedOut = objEx.StartRequireCheckedOut();
                // The object is re-read after checkout so the later file operations act on the
                // checked-out version.
                objEx = ObjectHelpers.GeLatestVersion(objEx, null);

                //A single file object has to become a multi-file object
                //before its files can be removed.
                if (objEx.Info.SingleFile)
                    objEx.SaveProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject, MFDataType.MFDatatypeBoolean, false);

                var files = objEx?.Vault?.ObjectFileOperations?.GetFilesForModificationInEventHandler(objEx.ObjVer);

                if (files == null)
                    return;

                var objFiles = objEx.Vault?.ObjectFileOperations?.GetFilesForModificationInEventHandler(objEx.ObjVer)?
                    .Cast<IObjectFile>()
                    .Where(file => file != null && fileList.Contains(file.ID));

                // Files are matched by ID against fileList; IDs with no matching file on the
                // object are skipped without warning.
                foreach (var file in objFiles ?? new List<IObjectFile>())
                {
                    if (file != null)
                    {
                        currentlyDeleting = file;
                        objEx.Vault?.ObjectFileOperations?.RemoveFile(objEx.ObjVer, file.FileVer);
                    }
                }

                // The file list is read again after removal so the count reflects only the files
                // that remain.
                var newFiles = objEx.Vault?.ObjectFileOperations?.GetFilesForModificationInEventHandler(objEx.ObjVer);

                //If there is only one file remaining we need to set object to be a single file object.
                if (newFiles.Count == 1)
                    vault.ObjectOperations.SetSingleFileObject(objEx.ObjVer, true);

            }
            catch (Exception e)
            {
                log.Warn(e, "Couldn't delete file {File} on object {ObjectString} which deletion is requested.", currentlyDeleting?.Title, objString);
            }
            finally
            {
                // Runs on every path, including the early return and failures, so a checkout
                // started here is always ended.
                try
                {
                    objEx?.EndRequireCheckedOut(checkedOut);
                }
                catch (Exception e)
                {
                    log.Warn(e, "Couldn't end checkout on object {ObjectString}.", objString);
                }
            }
        }
    }
}
