/*
 * Base for PDF modifications. Validate adds an extension check after the base checks. Two helpers
 * walk back through an object's versions to find the newest one in which a given file, matched by
 * ID, did not have a pdf extension. Both share one private walk: one returns that object version,
 * the other that file. If no such version is found, they fall back to the inputs passed in.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Linq;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
    /// <summary>
    /// base class for modifications for pdf files
    /// </summary>
    public abstract class BasePdfModification : Common.BaseModification
    {
        protected BasePdfModification(Config.Configuration config)
            : base(config) { }

        public override void Validate
        (
            Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            string file
        )
        {
            base.Validate(vault, obj, objFile, file);

            // Case-insensitive, and no dot is needed: "Report.PDF" passes, while "report.docx"
            // throws.
            if (!file.ToLower().EndsWith("pdf"))
                throw new ArgumentException($"File {file} is not a pdf file.");
        }

        /// <summary>
        /// Returns null for null inputs; otherwise returns the matching version, or obj itself when
        /// every version is a PDF.
        /// </summary>
        protected static ObjVerEx GetNewestNonPdfObjVersion(ObjVerEx obj, ObjectFile objFile)
        {
            if (obj == null || objFile == null)
                return null;

            VersionWhereFileWasNotPdf(obj, objFile, out ObjVerEx fileVersionObj, out ObjectFile fileVersion);

            return fileVersionObj;
        }

        protected static ObjectFile GetNewestNonPdfFileVersion(ObjVerEx obj, ObjectFile objFile)
        {
            if (obj == null || objFile == null)
                return null;

            VersionWhereFileWasNotPdf(obj, objFile, out ObjVerEx _, out ObjectFile fileVersion);

            return fileVersion;
        }

        private static void VersionWhereFileWasNotPdf
        (
            ObjVerEx obj,
            ObjectFile objFile,
            out ObjVerEx objVersion,
            out ObjectFile fileVersion
        )
        {
            // Default outputs, so a walk with no match hands back the inputs.
            objVersion = obj;
            fileVersion = objFile;

            while (objVersion != null)
            {
                // Looks up the file by objFile's ID in each version; a version without that file
                // yields null and is skipped.
                ObjectFile nextFile = VersionFile(objVersion, objFile.ID);

                if (nextFile != null)
                {
                    // ".PDF" becomes "pdf"; a null extension stays null and so counts as non-pdf.
                    string extLower = nextFile.Extension?.ToLower().TrimStart('.');
                    if (extLower != "pdf")
                    {
                        fileVersion = nextFile;
                        return;
                    }
                }

                // Steps to the next older version; the loop stops when this becomes null.
                objVersion = objVersion.PreviousVersion;
            }

            // Restores the start version, because the loop has left objVersion null.
            objVersion = obj;
        }

        /// <summary>
        /// A null anywhere in the chain gives null, which is treated as the file being absent.
        /// </summary>
        private static ObjectFile VersionFile(ObjVerEx ver, int fileID) => ver?.Vault?.ObjectFileOperations?.GetFiles(ver.ObjVer)?.Cast<ObjectFile>().ToList()
            ?.Find(f => f != null && f.ID == fileID);
    }
}
