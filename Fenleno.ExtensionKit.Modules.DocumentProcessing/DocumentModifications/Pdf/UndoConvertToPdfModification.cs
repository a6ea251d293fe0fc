using Fenleno.VAF.Helpers.Extensions;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
    /// <summary>
    /// Undoes conversion to PDF by restoring a specific non-PDF file, whose original filename matches one of the filename wildcards.
    /// </summary>
    public class UndoConvertToPdfModification : BasePdfModification
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        public IEnumerable<string> OriginalFilenameWildcards { get; set; }

        public UndoConvertToPdfModification(IEnumerable<string> originalFilenameWildcards, Configuration config)
            : base(config)
        {
            OriginalFilenameWildcards = originalFilenameWildcards;
        }

        protected override string Modify
        (
            Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            string file,
            out ObjectFile[] createdFiles
        )
        {
            // createdFiles is always empty here; the restored file is reported only through the
            // returned path.
            createdFiles = new ObjectFile[0];

            ObjVerEx objEx = new ObjVerEx(vault, obj);

            // Get the newest version of the file that is not a PDF
            ObjectFile newestNonPdfFileVer = GetNewestNonPdfFileVersion(objEx, objFile);

            // Null means no version of this file, back to the first object version, had a non-PDF
            // extension, so there is nothing to restore.
            if (newestNonPdfFileVer == null)
                throw new Exception($"Unable to fetch original of file '{file}' on object {obj.TryGetObjVerString()}.");

            // A non-matching original leaves the PDF untouched, and the unchanged input path is
            // returned.
            if (!ObjectHelpers.FilenameMatchesWildcard(objEx, newestNonPdfFileVer, OriginalFilenameWildcards))
                return file;

            FileInfo fileInfo = new FileInfo(file);
            if (fileInfo.Directory == null)
                throw new Exception($"Unable to get directory information for file '{file}'.");

            // Keep same directory for undo file as was used for the processed pdf
            FileInfo undoFileInfo = new FileInfo(Path.Combine(fileInfo.Directory.FullName, objFile.GetNameForFileSystem())).ChangeExtension(newestNonPdfFileVer.Extension);

            // Restore some version of the file whose original extension is not a PDF
            using (FileDownloadStream fileStream = new FileDownloadStream(newestNonPdfFileVer, vault))
            using (FileStream localStream = File.Create(undoFileInfo.FullName))
            {
                fileStream.CopyTo(localStream);

                localStream.Close();
            }

            // The first placeholder gets the object ID string and the second the version string.
            _log.Trace("Restored file {File} on object {Obj}, version {ObjVer}.", newestNonPdfFileVer.GetNameForFileSystem(), obj.TryGetObjIDString(), obj.TryGetObjVerString());

            return undoFileInfo.FullName;
        }
    }
}
