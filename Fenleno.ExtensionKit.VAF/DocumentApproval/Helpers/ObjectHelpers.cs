/*
 * Extension helpers for M-Files objects that build on-disk file names, find the version of an
 * object whose files had not yet become PDFs, and fetch an object's latest version without
 * throwing. GetVersionWithOriginalFiles reads the current PDFs once, then tests each history entry
 * with VersionContainsOriginals and falls back to VersionContainsFile.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers
{
    public static class ObjectHelpers
    {
        public static string FullPath(this ObjectFile file, string folder) => Path.Combine(folder, file.DiskFilename());
        /// <summary>
        /// The name is built from the GUID rather than the title, so two files with the same title
        /// still get distinct names on disk.
        /// </summary>
        public static string DiskFilename(this ObjectFile file) => file.FileGUID + "." + file.Extension;
        public static string FilenameAndGuid(this ObjectFile file) => file.Title + "." + file.Extension + " " + file.FileGUID;

        public static ObjVerEx GetVersionWithOriginalFiles(this ObjVerEx obj, Vault vault)
        {
            var pdfFiles = vault.ObjectFileOperations
                .GetFiles(obj.ObjVer)
                ?.Cast<ObjectFile>()
                ?.Where(cf => cf.Extension?.ToLower()?.TrimStart('.') == "pdf");

            // A version qualifies when a file sharing its GUID with a current PDF has another
            // extension there: current G.pdf against an older G.docx selects that older version.
            var ver = obj.History.FirstOrDefault(v => VersionContainsOriginals(vault, pdfFiles, v));
            if (ver != null)
                return ver;

            // With no such version, the last history entry that holds any file is used, and null
            // is returned when no entry has files.
            ver = obj.History.LastOrDefault(v => VersionContainsFile(vault, v));

            return ver;
        }

        private static bool VersionContainsFile(Vault vault, ObjVerEx ver)
        {
            var files = vault.ObjectFileOperations.GetFiles(ver.ObjVer);
            IEnumerable<ObjectFile> verFiles = files == null ? null : files.Cast<ObjectFile>();

            if (verFiles == null || !verFiles.Any()) return false;
            return true;
        }

        private static bool VersionContainsOriginals(Vault vault, IEnumerable<ObjectFile> pdfFiles, ObjVerEx ver)
        {
            // Missing inputs or an empty PDF list count as no match, not an error.
            if (vault == null || ver == null || pdfFiles == null) return false;
            if (!pdfFiles.Any()) return false;

            var files = vault.ObjectFileOperations.GetFiles(ver.ObjVer);
            IEnumerable<ObjectFile> verFiles = files == null ? null : files.Cast<ObjectFile>();

            if (verFiles == null || !verFiles.Any()) return false;

            foreach (var file in pdfFiles)
            {
                var verFile = verFiles.FirstOrDefault(vf => vf.FileGUID == file.FileGUID);
                if (verFile != null && verFile.Extension?.ToLower()?.TrimStart('.') != "pdf")
                    return true;
            }

            return false;
        }

        public static ObjVerEx TryFetchLatestObjVer(this ObjID objID, Vault vault)
        {
            try
            {
                // A null result and any exception from the vault both come back as null.
                var verEx = vault.ObjectOperations.GetLatestObjVerEx(objID, false, false, false);
                return verEx == null ? null : new ObjVerEx(vault, verEx);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static ObjVerEx TryFetchLatestObjVerWithRetry(this ObjID objID, Vault vault, int retryInterval)
        {
            var verEx = objID.TryFetchLatestObjVer(vault);
            if (verEx == null)
            {
                // Only one retry: the thread blocks for retryInterval milliseconds, and a second
                // null is returned as is.
                System.Threading.Thread.Sleep(retryInterval);
                verEx = objID.TryFetchLatestObjVer(vault);
            }

            return verEx;
        }
    }
}
