/*
 * Opens an Excel workbook from a stream with Aspose.Cells and looks up either a worksheet by name
 * or a named range, turning any exception into a logged warning and a null result. Each call
 * parses the stream into a new Workbook, so the stream must be positioned at the workbook's start,
 * and it stays owned by the caller.
 */
using System;
using Aspose.Cells;
using NLog;
using System.IO;

namespace Fenleno.ExcelIntegration.Core
{
    public static class ExcelExtensions
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public static Worksheet TryGetWorksheet(this Stream file, string sheet)
        {
            try
            {
                Workbook workbook = new Workbook(file);
                return workbook.Worksheets?[sheet];
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Unable to find worksheet {Sheet} in excel file.", sheet);
                return null;
            }
        }
        public static Range TryGetRange(this Stream file, string rangeName)
        {
            try
            {
                Workbook workbook = new Workbook(file);
                // GetRangeByName searches the named ranges of the whole workbook, not just a
                // single sheet.
                return workbook.Worksheets?.GetRangeByName(rangeName);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Unable to find range {Range} in excel file.", rangeName);
                return null;
            }
        }
    }
}
