/*
 * Converts an Excel workbook into a PDF saved beside it and returns the new PDF path for later
 * steps.
 */
using System.IO;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Aspose.Cells;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.Helpers;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Xlsx
{
    /// <summary>
    ///     XLSX to PDF modification.
    /// </summary>
    public class ConvertToPdfModification : BaseXlsxModification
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
            var sourceFile = new FileInfo(file);
            // The target keeps the folder and base name, for example report.xlsx becomes
            // report.pdf.
            var targetFile = sourceFile.ChangeExtension("pdf");

            // Aspose.Cells loads the workbook from the source path, and SaveFormat.Pdf renders it
            // as a PDF at the target path.
            var book = new Workbook(sourceFile.FullName);
            book.Save(targetFile.FullName, SaveFormat.Pdf);

            // The PDF path is returned instead of the source path, and this method leaves the
            // source workbook in place.
            return targetFile.FullName;
        }

        #endregion methods
    }
}
