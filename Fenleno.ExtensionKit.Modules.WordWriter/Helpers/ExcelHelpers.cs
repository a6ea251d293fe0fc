/*
 * Reads a rectangular cell range from an Excel sheet stored in the vault into a DataTable, using
 * Aspose.Cells to open the workbook and select the range.
 */
using System;
using System.Data;
using System.IO;
using Aspose.Cells;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertTable;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Helpers
{
    public static class ExcelHelpers
    {
        /// <summary>
        /// Opens the file the ExcelSheet setting selects for the source object, finds the named
        /// worksheet and builds the range text; for example, B2 and D5 give B2:D5.
        /// </summary>
        public static DataTable GetDataTable(this ExcelRangeData excelRangeConfig, ObjVerEx source)
        {
            using (Stream excelFile = excelRangeConfig.ExcelSheet?.GetFile(source))
            {
                var workbook = new Workbook(excelFile);
                var worksheet = workbook.Worksheets[excelRangeConfig.ExcelSheet?.ExcelSheetName];
                var excelRange = worksheet.Cells.CreateRange(excelRangeConfig.StartCell + ":" + excelRangeConfig.EndCell);
                return RangeToDataTable(excelRange, excelRangeConfig.HasHeader);
            }
        }

        private static DataTable RangeToDataTable(Aspose.Cells.Range range, bool hasHeader)
        {
            DataTable dataTable = new DataTable();

            int colCount = range.ColumnCount;
            int rowCount = range.RowCount;
            // Example: a four-row range with a header yields three data rows, range rows 1 to 3,
            // with column names taken from row 0; without a header all four rows are data, under
            // Column1, Column2 and so on.
            int startRowIndex = hasHeader ? 1 : 0;

            for (int col = 0; col < colCount; col++)
            {
                if (hasHeader)
                {
                    dataTable.Columns.Add(range[0, col].StringValue); 
                }
                else
                {
                    dataTable.Columns.Add($"Column{col + 1}"); 
                }
            }

            for (int row = startRowIndex; row < rowCount; row++)
            {
                DataRow dataRow = dataTable.NewRow();
                for (int col = 0; col < colCount; col++) 
                {
                    dataRow[col] = range[row, col].Value;
                }
                dataTable.Rows.Add(dataRow); 
            }

            return dataTable;
        }
    }

}
