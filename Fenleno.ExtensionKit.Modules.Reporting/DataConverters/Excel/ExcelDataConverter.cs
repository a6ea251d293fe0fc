/*
 * Writes a DataTableForExport into an existing Aspose.Cells workbook and returns the saved
 * workbook as an in-memory xlsx stream. ConvertData gets the target sheet from GetWorksheet, then
 * ImportData clears the block the sheet already holds from the configured start cell and writes
 * the table there. All steps share the Workbook and Settings properties, and a null Settings is
 * replaced with defaults that stay on the instance.
 */
using System.IO;

using Aspose.Cells;

using MFiles.VAF.Common;

using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Excel;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Excel
{
    public class ExcelDataConverter : DataConverter
    {
        #region ===== PROPERTIES ===============================
        public Workbook Workbook { get; set; }

        public ExcelExportSettings Settings { get; set; }

        public override string FileExtension => "xlsx";
        #endregion

        #region ===== CONSTRUCTORS =============================
        public ExcelDataConverter(Workbook workbook, ExcelExportSettings settings) : base()
        {
            Settings = settings;
            Workbook = workbook;
        }
        #endregion

        #region ===== METHODS ==================================        

        /// <summary>
        /// Object-based conversion is not offered here, so callers must pass a prepared table.
        /// </summary>
        protected override Stream ConvertData(ObjVerEx source, ObjVerEx vaultSearch, System.Collections.Generic.HashSet<ObjVerEx> parentObjects, int searchTimeout) { throw new System.NotSupportedException("ConvertData method is not supported."); }

        protected override Stream ConvertData(DataTableForExport data)
        {
            Settings ??= new ExcelExportSettings();

            Worksheet worksheet = GetWorksheet();
            ImportData(worksheet, data);

            // Save is skipped when Workbook is null, which leaves the returned stream empty.
            MemoryStream stream = new MemoryStream();
            Workbook?.Save(stream, Aspose.Cells.SaveFormat.Xlsx);

            stream.Position = 0;
            return stream;
        }

        private void ImportData(Worksheet worksheet, DataTableForExport data)
        {
            Settings ??= new ExcelExportSettings();

            if (worksheet != null)
            {
                // MaxDataRow and MaxDataColumn are zero-based indexes of the last used cell, so
                // StartRow 2 with MaxDataRow 9 gives 8 existing rows; a null Cells falls back to
                // StartRow - 1, which gives 0 rows and skips the clearing.
                int rowsCount = worksheet.Cells?.MaxDataRow ?? (Settings.StartRow - 1);
                int rows = rowsCount - Settings.StartRow + 1;

                int cellsCount = worksheet?.Cells?.MaxDataColumn ?? (Settings.StartColumn - 1);
                int columns = cellsCount - Settings.StartColumn + 1;

                if (columns > 0)
                {
                    // Old contents are cleared only when data reaches past the start cell on both
                    // axes, so rows from an earlier, longer export do not remain under a shorter
                    // new table.
                    var area = Aspose.Cells.CellArea.CreateCellArea(Settings.StartRow, Settings.StartColumn, Settings.StartRow + rows, Settings.StartColumn + columns);
                    if (rows > 0)
                    {
                        worksheet?.Cells?.ClearContents(area);
                    }
                }
            }

            worksheet?.Cells?.ImportData(data, Settings.StartRow, Settings.StartColumn, new ImportTableOptions { ConvertNumericData = Settings.ConvertNumericData, IsFieldNameShown = Settings.IncludeHeader });
        }

        private Worksheet GetWorksheet()
        {
            Settings ??= new ExcelExportSettings();

            // The sheet is looked up by the configured Worksheet value; a missing sheet is added
            // only when CreateWorksheet is set, otherwise the export fails with an exception.
            var worksheet = Workbook?.Worksheets?[Settings.Worksheet];
            if (worksheet != null)
                return worksheet;

            if (Settings.CreateWorksheet)
                return Workbook?.Worksheets?.Add(Settings.Worksheet);

            throw new System.Exception("Worksheet " + Settings?.Worksheet + " does not exist in excel file.");
        }
        #endregion


    }
}
