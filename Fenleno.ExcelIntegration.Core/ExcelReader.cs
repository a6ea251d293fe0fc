/*
 * Reads a rectangular block of an Excel worksheet into a DataTable using Aspose.Cells, addressed
 * either by worksheet plus 1-based rows and column letters or by a named range. A subclass
 * supplies the workbook stream through OpenFileForReading. ReadCellsRange validates the arguments,
 * fills in open-ended bounds from the sheet's data extent, exports the cells and tags the table
 * with the resolved file name and id. When the block is addressed by sheet, it also records the
 * Excel span of each column. ReadCell reuses ReadCellsRange with a one-cell block and returns that
 * single value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Aspose.Cells;
using NLog;

namespace Fenleno.ExcelIntegration.Core
{
    public interface IExcelReader
    {
        /// <summary>
        /// Read the cell's value as evaluated by MS excel (0.33333 with style 60% would be displayed as "33%").
        /// </summary>
        /// <returns></returns>
        DataTable ReadCellsRange(
            string filenameOrWildcard,
            string worksheet = null,
            int? firstRow = null,
            string firstColumn = null,
            int? lastRow = null,
            string lastColumn = null,
            bool columnNamesInFirstRow = true,
            bool skipErrorValueInColumns = true,
            bool mixedValueTypesInColumns = false,
            bool isVertical = true,
            string rangeName = null,
            bool exportAsString = false);

        object ReadCell(string filename, string worksheet, int row, string column, bool exportAsString = false);
    }

    public abstract class ExcelReader : IExcelReader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read the cell's value as evaluated by MS excel (0.33333 with style 60% would be displayed as "33%").
        /// </summary>
        /// <returns></returns>
        public virtual DataTable ReadCellsRange(
            string filenameOrWildcard,
            string worksheet = null,
            int? firstRow = null,
            string firstColumn = null,
            int? lastRow = null,
            string lastColumn = null,
            bool columnNamesInFirstRow = true,
            bool skipErrorValueInColumns = true,
            bool mixedValueTypesInColumns = false,
            bool isVertical = true,
            string rangeName = null,
            bool exportAsString = false)
        {
            // These "?" placeholders remain in the error message when validation or opening fails
            // before the bounds are known.
            string firstCell = "?";
            string lastCell = "?";
            try
            {
                if (string.IsNullOrEmpty(filenameOrWildcard)) throw new ArgumentNullException(nameof(filenameOrWildcard), "Filename not set.");

                if (string.IsNullOrEmpty(rangeName))
                {
                    if (string.IsNullOrEmpty(worksheet)) throw new ArgumentNullException(nameof(worksheet), "Worksheet name not set.");
                    if (string.IsNullOrEmpty(firstColumn)) throw new ArgumentNullException(nameof(firstColumn), "First column not set.");
                    // A null firstRow passes this check, because comparing null with 1 is false,
                    // and the block then starts at row 1 below.
                    if (firstRow < 1) throw new ArgumentNullException(nameof(firstRow), "Invalid first row set.");

                    // The stream is disposed when reading ends; if OpenFileForReading returns
                    // null, no sheet is looked up and the method returns null.
                    using (var file = OpenFileForReading(filenameOrWildcard, out var fileName, out var fileId))
                    {
                        var sheet = file?.TryGetWorksheet(worksheet);
                        // A missing or unreadable sheet yields a null table rather than an
                        // exception.
                        if (sheet?.Cells == null)
                        {
                            return null;
                        }
                        firstCell = $"{firstColumn}{firstRow ?? 1}";
                        // Worked example: data in rows 1 to 10 gives MaxDataRow 9, so lastRowIndex
                        // is 10 and lastCell ends in "10".
                        var lastRowIndex = lastRow ?? sheet.Cells.MaxDataRow + 1; // lastRow from 1 -> Index from 0
                        // ColumnIndexToName takes a zero-based index, so a MaxDataColumn of 2
                        // gives "C".
                        var lastColumnName = !string.IsNullOrWhiteSpace(lastColumn) ? lastColumn : CellsHelper.ColumnIndexToName(sheet.Cells.MaxDataColumn);
                        lastCell = $"{lastColumnName}{lastRowIndex}";

                        // filenameOrWildcard is used by the extractor only for its non-empty check
                        // and for logging.
                        var data = ExtractDataFromExcel(sheet, filenameOrWildcard, columnNamesInFirstRow, mixedValueTypesInColumns, skipErrorValueInColumns, isVertical, firstCell, lastCell, exportAsString);
                        data.SetDataTableExtendedProperty("fileName", fileName);
                        data.SetDataTableExtendedProperty("fileId", fileId);
                        // Only this branch records each column's first and last data cell; the
                        // named-range branch below leaves them unset.
                        data.SetColumnExtensionProperties(columnNamesInFirstRow, isVertical, sheet, firstCell, lastCell);

                        return data;
                    }
                }
            
                {
                    // Reached only when rangeName is set, because the branch above always returns
                    // or throws.
                    using (var file = OpenFileForReading(filenameOrWildcard, out var fileName, out var fileId))
                    {
                        var range = file?.TryGetRange(rangeName);
                        if (range == null)
                        {
                            Logger.Debug("Specified range " + rangeName + " does not exist in excel file.");
                            return null;
                        }
                        Worksheet sheet = range?.Worksheet;
                        if (sheet?.Cells == null)
                        {
                            Logger.Debug("Unable to find worksheet from range object in excel file.", sheet);
                            return null;
                        }
                    
                        // The range supplies its own position and size here, so the row and column
                        // arguments are ignored.
                        var data = ExtractDataFromExcel(range, sheet, fileName, columnNamesInFirstRow, isVertical, mixedValueTypesInColumns, skipErrorValueInColumns, exportAsString);
                        data.SetDataTableExtendedProperty("fileName", fileName);
                        data.SetDataTableExtendedProperty("fileId", fileId);
                    
                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the argument checks above, surfaces as a plain
                // Exception that wraps the original and carries the cell span known so far.
                throw new Exception("Error reading range (" + firstCell + "-"+lastCell+").", ex);
            }
        }
        /// <summary>
        /// Implementations resolve a name or wildcard to a readable stream and report the resolved
        /// file name and identifier, which are then stored on the returned table; ReadCellsRange
        /// disposes the stream.
        /// </summary>
        protected abstract Stream OpenFileForReading(string filenameOrWildcard, out string fileName, out string fileId);

        /// <summary>
        /// Exports the range's block from its zero-based FirstRow and FirstColumn, using its
        /// RowCount and ColumnCount, with the same export options as the cell-address overload.
        /// </summary>
        private static DataTable ExtractDataFromExcel(
            Range range,
            Worksheet sheet,
            string filename,
            bool columnNamesInFirstRow,
            bool isVertical,
            bool mixedValueTypesInColumns,
            bool skipErrorValueInColumns,
            bool exportAsString = false)
        {
            var rows = range.RowCount;
            var cols = range.ColumnCount;
            var firstDataRow = range.FirstRow;
            var firstDataColumn = range.FirstColumn;

            // With ExportColumnName set, the first row of the block supplies the column names
            // instead of data.
            var options = new ExportTableOptions
            {
                ExportColumnName = columnNamesInFirstRow,
                SkipErrorValue = skipErrorValueInColumns,
                CheckMixedValueType = mixedValueTypesInColumns,
                IsVertical = isVertical,
                PlotVisibleCells = false,
                PlotVisibleColumns = false,
                PlotVisibleRows = false,
                ExportAsString = exportAsString,
            };

            // A null export is logged and passed back unchanged; the extended-property helpers in
            // ReadCellsRange skip a null table.
            DataTable data = sheet.Cells.ExportDataTable(firstDataRow, firstDataColumn, rows, cols, options);
            if (data != null)
            {
                Logger.Debug("Extracted {TotalRows} rows and {TotalColumns} columns of data from range {Range} of sheet {WorkSheet} in file {File}.",
                    data.Rows.Count, data.Columns.Count, range.Name, sheet.Name ?? string.Empty, filename);
            }
            else
            {
                Logger.Debug("Extracted no data from from range {Range} of sheet {WorkSheet} in file {File}.",
                    range.Name, sheet.Name ?? string.Empty, filename);
            }

            return data;
        }

        /// <summary>
        /// Converts the A1-style corners to zero-based indices and derives the block size from them
        /// before exporting.
        /// </summary>
        private static DataTable ExtractDataFromExcel(
            Worksheet sheet,
            string filename,
            bool columnNamesInFirstRow,
            bool mixedValueTypesInColumns,
            bool skipErrorValueInColumns,
            bool isVertical,
            string firstCell,
            string lastCell,
            bool exportAsString = false)
        {
            if (string.IsNullOrEmpty(filename)) throw new ArgumentNullException(nameof(filename), "Filename not set.");
            if (sheet == null) throw new ArgumentNullException(nameof(sheet), "Sheet not set.");
            if (string.IsNullOrEmpty(firstCell)) throw new ArgumentNullException(nameof(firstCell), "First cell not set.");
            if (string.IsNullOrEmpty(lastCell)) throw new ArgumentNullException(nameof(lastCell), "Last cell not set.");

            // A sheet without a cell collection returns null after the argument checks have
            // passed.
            if (sheet.Cells == null) return null;

            CellsHelper.CellNameToIndex(firstCell, out var firstRow, out var firstColumn);
            CellsHelper.CellNameToIndex(lastCell, out var lastRow, out var lastColumn);

            // Worked example: "A2" and "C10" give firstRow 1, firstColumn 0, lastRow 9 and
            // lastColumn 2, so 9 rows and 3 columns are exported, with the header row included in
            // the count.
            var rows = lastRow - firstRow + 1;
            var cols = lastColumn - firstColumn + 1;
            var options = new ExportTableOptions
            {
                ExportColumnName = columnNamesInFirstRow,
                SkipErrorValue = skipErrorValueInColumns,
                CheckMixedValueType = mixedValueTypesInColumns,
                IsVertical = isVertical,
                PlotVisibleCells = false,
                PlotVisibleColumns = false,
                PlotVisibleRows = false,
                ExportAsString = exportAsString,
            };

            DataTable data = sheet.Cells.ExportDataTable(firstRow, firstColumn, rows, cols, options);
            if (data != null)
            {
                Logger.Debug(
                    "Extracted {TotalRows} rows and {TotalColumns} columns of data from range ({FirstCell}-{LastCell}) of sheet {WorkSheet} in file {File}.",
                    data.Rows.Count, data.Columns.Count,
                    $"{firstColumn}{firstRow}", $"{lastColumn}{lastRow}",
                            sheet.Name ?? string.Empty, filename);
            }
            else
            {
                Logger.Debug("Extracted no data from from range ({FirstCell}-{LastCell}) of sheet {WorkSheet} in file {File}.",
                    $"{firstColumn}{firstRow}", $"{lastColumn}{lastRow}",
                    sheet.Name ?? string.Empty, filename);
            }

            return data;

        }

        /// <summary>
        /// Not virtual, but it goes through the virtual ReadCellsRange, so an override of that
        /// method changes this result too; read errors propagate wrapped.
        /// </summary>
        public object ReadCell(string filename, string worksheet, int row, string column, bool exportAsString = false)
        {
            // The first and last row and column are identical, giving a 1x1 block, and with no
            // header row the cell is read as data.
            var data = ReadCellsRange(filename, worksheet, row, column, row, column, columnNamesInFirstRow: false, exportAsString: exportAsString);

            if (data == null) return null;
            // An empty table or an empty first row returns null, the same as a missing file or
            // sheet, apart from the trace log.
            if (data.Rows.Count == 0 || data.Rows[0]?.ItemArray == null || data.Rows[0].ItemArray.Length == 0)
            {
                Logger.Trace("No data extracted from excel file {File} in cell {Cell}.", filename, $"{column}{row}");
                return null;
            }
            return data.Rows[0].ItemArray[0];
        }

        /// <summary>
        /// Lists the table-level keys that ReadCellsRange stores; it is virtual so that subclasses
        /// can add their own.
        /// </summary>
        public virtual IEnumerable<string> SupportedExtendedProperties => new List<string>
        {
            "fileName",
            "fileId"
        };
    }
}
