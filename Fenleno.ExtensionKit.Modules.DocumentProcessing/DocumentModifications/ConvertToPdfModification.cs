/*
 * Turns a working file into a PDF and returns the path of the result. Modify hands the path to
 * FileToPdf and reports no created files. FileToPdf keeps PDFs as they are and sends spreadsheet
 * and Word extensions to the converters in the Xlsx and Docx namespaces.
 */
using System;
using System.IO;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common
{
    public class ConvertToPdfModification : BaseModification
    {
        #region CONSTRUCTOR

        public ConvertToPdfModification(Configuration config) : base(config)
        {
        }
        #endregion CONSTRUCTOR

        protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles)
        {
            // An empty array, not null, tells the caller that no extra object file was created.
            createdFiles = new ObjectFile[0];
            return FileToPdf(file);
        }

        /// <summary>
        /// Picks the converter from the file extension, ignoring case. A PDF is returned unchanged;
        /// for example "Report.DOCX" goes to the Word converter. Any other extension, including
        /// none, throws NotSupportedException.
        /// </summary>
        public static string FileToPdf(string file)
        {
            var fileInfo = new FileInfo(file);
            // FileInfo.Extension keeps the leading dot, so ".DOCX" becomes "docx".
            string fileExt = fileInfo.Extension.TrimStart(new[] { '.' }).ToLower();
            switch (fileExt)
            {
                case "pdf":
                    // The input path is returned exactly as given, while the converter branches
                    // receive the absolute FullName.
                    return file;
                case "xls":
                case "xlsx":
                    return Xlsx.ConvertToPdfModification.FileToPdf(fileInfo.FullName);
                case "doc":
                case "docx":
                    return Docx.ConvertToPdfModification.FileToPdf(fileInfo.FullName);
                default:
                    throw new NotSupportedException($"Conversion of {fileExt} file to pdf is not supported.");
            }
        }
    }
}
