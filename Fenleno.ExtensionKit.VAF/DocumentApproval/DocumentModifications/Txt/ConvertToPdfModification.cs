/*
 * Turns a TXT file into a PDF beside it. The whole text is read into memory, placed as one text
 * fragment on a new page, and saved under the same name with a pdf extension. The new path is
 * returned, so later steps work on the PDF instead of the text file.
 */
using System.IO;
using Aspose.Pdf;
using Aspose.Pdf.Text;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.Helpers;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Txt
{
    /// <summary>
    ///     TXT to PDF modification.
    /// </summary>
    public class ConvertToPdfModification : BaseTxtModification
    {
        #region constructors

        /// <summary>
        ///     Initialises an instance of class ConvertToPdfModification.
        /// </summary>
        public ConvertToPdfModification(Configuration config) : base(config)
        {
        }

        #endregion constructors

        #region methods

        /// <inheritdoc />
        protected override string Modify(
            Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            string file)
        {
            var txtFile = new FileInfo(file);
            // Output goes next to the source under the same base name, for example notes.txt
            // becomes notes.pdf.
            var targetFile = new FileInfo(txtFile.FullName).ChangeExtension("pdf");

            string content;
            // StreamReader detects the encoding from a byte order mark and otherwise reads UTF-8.
            using (var reader = new StreamReader(file))
                content = reader.ReadToEnd();
            var text = new TextFragment(content);

            var pdf = new Document();
            var pdfPage = pdf.Pages.Add();
            pdfPage.Paragraphs.Add(text);
            pdf.Save(targetFile.FullName);

            // Returns the PDF path, not the input path.
            return targetFile.FullName;
        }

        #endregion methods
    }
}
