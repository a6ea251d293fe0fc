/*
 * Loads a workbook from a stream to return one worksheet by name, and reads a cell from a
 * worksheet by column letters and row number. Both methods catch any exception, log a warning and
 * return null.
 */
using Aspose.Cells;
using MFiles.VAF.Configuration;
using Serilog;
using System;
using System.IO;
using Fenleno.ExtensionKit.Common.Config.ExcelIntegration;

namespace Fenleno.ExtensionKit.Common.Excel
{
    public static class WorksheetExtension
    {
        public static Worksheet TryGetWorksheet(Stream file, string sheet)
        {
            try
            {
                var book = new Workbook(file);
                var sheets = book?.Worksheets;
                return sheets == null ? null : sheets[sheet];
            }
            catch (Exception)
            {
                // The exception is not passed to the log, so only the sheet name is recorded.
                Log.Warning("Unable to fetch excel sheet {Sheet} in excel file.", sheet);
            }

            return null;
        }

        public static Cell TryGetCell(this Worksheet sheet, string colName, int rowNum)
        {
            try
            {
                if (sheet == null)
                    return null;
                var cells = sheet.Cells;
                // This builds an A1-style cell name, so colName "B" with rowNum 7 gives "B7", with
                // rows counted from 1.
                return cells == null ? null : cells[$"{colName}{rowNum}"];
            }
            catch (Exception)
            {
                Log.Warning("Unable to fetch excel cell {Column}{Row} on {Sheet} in excel file.", colName, rowNum, sheet);
            }

            return null;
        }
    }
}
