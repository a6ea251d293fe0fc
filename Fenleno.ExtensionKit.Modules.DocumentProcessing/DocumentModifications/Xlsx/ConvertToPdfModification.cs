/*
 * Converts an Excel workbook into a PDF saved beside it with a pdf extension. Modify passes the
 * path to FileToPdf, which loads the workbook and saves it with Aspose.Cells, and it reports no
 * further vault files.
 */
using System.IO;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Xlsx
{
    public class ConvertToPdfModification : BaseXlsxModification
    {
        #region Constructor
        public ConvertToPdfModification(Configuration config) : base(config)
        {
        }
        #endregion
        #region Methods

        protected override string Modify(MFilesAPI.Vault vault, MFilesAPI.ObjVer obj, MFilesAPI.ObjectFile objFile, string file, out MFilesAPI.ObjectFile[] createdFiles)
        {
            createdFiles = new MFilesAPI.ObjectFile[0];
            return FileToPdf(file);
        }

        /// <summary>
        /// Static, so other code can run the conversion without a configured modification instance.
        /// Returns the full path of the written PDF.
        /// </summary>
        public static string FileToPdf(string xlsxFile)
        {
            FileInfo source = new FileInfo(xlsxFile);

            FileInfo target = source.ChangeExtension("pdf");

            // The workbook is loaded from the source's full path, then saved to the target path in
            // PDF format.
            Aspose.Cells.Workbook wb = new Aspose.Cells.Workbook(source.FullName);
            wb.Save(target.FullName, Aspose.Cells.SaveFormat.Pdf);

            return target.FullName;
        }

        #endregion
    }
}
