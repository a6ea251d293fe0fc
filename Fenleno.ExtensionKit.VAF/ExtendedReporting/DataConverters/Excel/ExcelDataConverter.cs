/*
 * Writes a DataTableForExport into one worksheet of a supplied Aspose.Cells workbook and returns
 * the whole workbook, saved as xlsx, in a memory stream. ConvertData first resolves the target
 * sheet through GetWorksheet, then fills it through ImportData, and finally saves. Each of these
 * steps replaces a null Settings with a default ExcelExportSettings before reading it.
 */
using System;
using System.IO;
using Aspose.Cells;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Excel;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters.Excel
{
    public class ExcelDataConverter : DataConverter
    {
        public Workbook Workbook { get; set; }
        public ExcelExportSettings Settings { get; set; }
        public override string FileExtension => "xlsx";

        public ExcelDataConverter(Workbook workbook, ExcelExportSettings settings)
        {
            Settings = settings;
            Workbook = workbook;
        }

        protected override Stream ConvertData(DataTableForExport data)
        {
            if (Settings == null)
            {
                Settings = new ExcelExportSettings();
            }

            var worksheet = GetWorksheet();
            if (worksheet is not null)
            {
                ImportData(worksheet, data);
            }

            var result = new MemoryStream();
            Workbook?.Save(result, SaveFormat.Xlsx);
            // The stream is rewound so callers read it from the start; when Workbook is null
            // nothing is saved and the stream stays empty.
            result.Position = 0;

            return result;
        }

        private void ImportData(Worksheet worksheet, DataTableForExport data)
        {
            if (Settings == null)
            {
                Settings = new ExcelExportSettings();
            }

            if (worksheet == null)
            {
                return;
            }
            
            var cells = worksheet.Cells;
            // Data is placed starting at StartRow and StartColumn. With IncludeHeader set, the
            // column names fill the first of those rows and the records follow below it.
            // ConvertNumericData stores convertible text as numeric values.
            cells?.ImportData(data, Settings.StartRow, Settings.StartColumn, new ImportTableOptions {ConvertNumericData = true, IsFieldNameShown = Settings.IncludeHeader});
        }

        private Worksheet GetWorksheet()
        {
            if (Settings == null)
            {
                Settings = new ExcelExportSettings();
            }

            // Looks up the sheet by its configured name; the creation rule below applies only when
            // this lookup yields null.
            var worksheet = Workbook?.Worksheets?[Settings.Worksheet];
            if (worksheet is not null)
            {
                return worksheet;
            }

            if (Settings.CreateWorksheet)
            {
                return Workbook?.Worksheets?.Add(Settings.Worksheet);
            }

            // Reached when the sheet is missing and CreateWorksheet is off. The exception leaves
            // ConvertData before anything is saved.
            throw new Exception($"Worksheet {Settings?.Worksheet} does not exist in excel file.");
        }
    }
}
