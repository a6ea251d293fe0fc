/*
 * Converts a Word file to PDF with Aspose.Words. The result is saved next to the source, under a
 * path derived by changing the extension to pdf.
 */
using Aspose.Words;
using MFilesAPI;
using System.IO;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx
{
    public class ConvertToPdfModification : BaseDocxModification
    {
        public ConvertToPdfModification(Configuration config)
            : base(config)
        {
        }

        protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file,
            out ObjectFile[] createdFiles)
        {
            createdFiles = new ObjectFile[] { };

            // The returned PDF path replaces the Word path as the result. The source file is not
            // deleted here, and no extra files are reported as created.
            return FileToPdf(file);
        }

        /// <summary>
        /// Convert a docx file to pdf
        /// </summary>
        public static string FileToPdf(string docxFile)
        {
            var source = new FileInfo(docxFile);

            var dest = source.ChangeExtension("pdf");

            new Document(source.FullName).Save(dest.FullName, SaveFormat.Pdf);

            return dest.FullName;
        }
    }
}
