/*
 * Stores and reads metadata in the ExtendedProperties of ADO.NET DataTables and DataColumns:
 * table-level values such as the source file name and id, and for each column the A1 address of
 * its first and last data cell in the Excel source. Those addresses are derived from the corners
 * of the block that was read and from its orientation. ExcelReader calls
 * SetDataTableExtendedProperty and SetColumnExtensionProperties after exporting a sheet, and
 * GetFirstExcelDataCell and GetLastExcelDataCell read the "FirstDataCell" and "LastDataCell" keys
 * back. GetValuesOfColumn copies one column's values out of the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Aspose.Cells;
using NLog;

namespace Fenleno.ExcelIntegration.Core
{
    public static class DataTableExtensions
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void SetDataTableExtendedProperty(this DataTable data, string propertyName, string propertyValue)
        {
            // A null table or a blank property name is a silent no-op.
            if (data == null || string.IsNullOrWhiteSpace(propertyName)) return;

            // Do not store non existing values
            if (propertyValue == null && data.ExtendedProperties.ContainsKey(propertyName)) return;

            // A null value is stored only under a new key and never replaces an existing entry; a
            // non-null value always overwrites.
            data.ExtendedProperties[propertyName] = propertyValue;
        }

        /// <summary>
        /// Read in Excel data for output
        /// </summary>
        /// <param name="DataTable"> The output data table</param>
        /// <param name="ColumnNamesInFirstRow">First row contain column names</param>
        /// <param name="isVertical">Is the column contain data vertically</param>
        /// <param name="sheet">Worksheet document</param>
        /// <param name="firstCell">First cell</param>
        /// <param name="lastCell">Last cell</param>
        /// <returns></returns>
        public static void SetColumnExtensionProperties(this DataTable data, bool columnNamesInFirstRow, bool isVertical, Worksheet sheet, string firstCell, string lastCell)
        {
            // Parse column data from top to bottom
            CellsHelper.CellNameToIndex(firstCell, out int firstRow, out int firstColumn);
            // CellNameToIndex yields zero-based row and column indices, so "B3" gives row 2 and
            // column 1.
            CellsHelper.CellNameToIndex(lastCell, out int lastRow, out int lastColumn);

            // In vertical mode each DataTable column maps to one Excel column; otherwise each
            // DataTable column maps to one Excel row. When data is null, the loop condition
            // compares against null, which is false, so nothing runs.
            if (isVertical)
            {
                for (var idx = 0; idx < data?.Columns.Count; idx++)
                {
                    var column = data.Columns[idx];
                    // Check column cells range, read column by column
                    string columnName = CellsHelper.ColumnIndexToName(firstColumn + idx);
                    // Worked example: firstCell "B3" and lastCell "D20" with names in the first
                    // row give firstRow 2 and firstColumn 1. Column idx 0 maps to "B" with
                    // dataStartRow 3, and the overload below stores "B4" to "B20".
                    int dataStartRow = columnNamesInFirstRow ? firstRow + 1 : firstRow;
                
                    // The row values passed here are still zero-based; the overload adds 1 when it
                    // builds the cell names.
                    column.SetColumnExtensionProperties(columnName, dataStartRow, lastRow);

                    Logger.Debug("Cells {FirstRow}-{LastRow} from sheet {WorkSheet} will be extracted as column {ColumnName}",
                        column.GetFirstExcelDataCell() ?? "?", column.GetLastExcelDataCell() ?? "?",
                        sheet?.Name ?? string.Empty, column?.ColumnName ?? string.Empty);
                }
            }
            else
            {
                for (var idx = 0; idx < data?.Columns.Count; idx++)
                {
                    var column = data.Columns[idx];
                    // Check row cells range, read row by row
                    var excelColumnName = CellsHelper.ColumnIndexToName(columnNamesInFirstRow ? firstColumn + 1 : firstColumn);
                    var excelDataLastColumnName = CellsHelper.ColumnIndexToName(lastColumn);
                    // Worked example: firstCell "A2" and lastCell "E4" with names give firstRow 1,
                    // so idx 1 becomes row index 2 and the span "B3" to "E3".
                    int excelRow = firstRow + idx;

                    column.SetColumnExtensionProperties(excelColumnName, excelDataLastColumnName, excelRow);

                    Logger.Debug("Cells {FirstRow}-{LastRow} from sheet {WorkSheet} will be extracted as column {ColumnName}",
                        column.GetFirstExcelDataCell() ?? "?", column.GetLastExcelDataCell() ?? "?",
                        sheet?.Name ?? string.Empty, column?.ColumnName ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Turns the zero-based start and end rows back into 1-based A1 names in a single Excel
        /// column, e.g. "B" with rows 3 and 19 becomes "B4" and "B20".
        /// </summary>
        private static void SetColumnExtensionProperties(this DataColumn column, string excelColumnName, int excelDataStartRow, int excelDataEndRow)
        {
            string firstCell = $"{excelColumnName}{excelDataStartRow+1}";
            string lastCell = $"{excelColumnName}{excelDataEndRow+1}";
            column.SetFirstExcelDataCell(firstCell);
            column.SetLastExcelDataCell(lastCell);
        }
        /// <summary>
        /// Builds both A1 names on one 1-based Excel row, from the first to the last data column.
        /// </summary>
        private static void SetColumnExtensionProperties(this DataColumn column, string excelDataFirstColumnName, string excelDataLastColumnName, int excelRow)
        {
            string firstCell = $"{excelDataFirstColumnName}{excelRow+1}";
            string lastCell = $"{excelDataLastColumnName}{excelRow+1}";
            column.SetFirstExcelDataCell(firstCell);
            column.SetLastExcelDataCell(lastCell);
        }

        /// <summary>
        /// A null column is ignored; the key must match the one GetFirstExcelDataCell reads.
        /// </summary>
        private static void SetFirstExcelDataCell(this DataColumn column, string cell)
        {
            if (column == null) return;
            column.ExtendedProperties["FirstDataCell"] = cell;
        }

        private static void SetLastExcelDataCell(this DataColumn column, string cell)
        {
            if (column == null) return;
            column.ExtendedProperties["LastDataCell"] = cell;
        }

        /// <summary>
        /// Returns null for a null column or a missing key, otherwise the stored value as a string.
        /// </summary>
        public static string GetFirstExcelDataCell(this DataColumn column)
        {
            if (column == null) return null;
            return column.ExtendedProperties.ContainsKey("FirstDataCell") ? column.ExtendedProperties["FirstDataCell"]?.ToString() : null;
        }
        public static string GetLastExcelDataCell(this DataColumn column)
        {
            if (column == null) return null;
            return column.ExtendedProperties.ContainsKey("LastDataCell") ? column.ExtendedProperties["LastDataCell"]?.ToString() : null;
        }

        /// <summary>
        /// Returns null rather than an empty list when the table or the selector is null, or when
        /// the column cannot be resolved.
        /// </summary>
        public static IEnumerable<object> GetValuesOfColumn(this DataTable dataTable, DataTableColumn column)
        {
            if (dataTable == null || column == null) return null;

            int? columnOrdinal = null;
            // An ordinal below the column count takes precedence; the name is consulted only when
            // there is no usable ordinal.
            if (column.ColumnIdx.HasValue && column.ColumnIdx.Value < dataTable.Columns.Count) columnOrdinal = column.ColumnIdx;
            else if(!string.IsNullOrWhiteSpace(column.ColumnName) && dataTable.Columns.Contains(column.ColumnName)) columnOrdinal = dataTable.Columns[column.ColumnName]?.Ordinal;
            if (columnOrdinal == null) return null;

            var list = new List<object>();
            foreach (DataRow row in dataTable.Rows)
            {
                // The values follow the order of dataTable.Rows, and a null row contributes a null
                // entry.
                list.Add(row?[columnOrdinal.Value]);
            }

            return list;
        }

        public static IEnumerable<object> GetValuesOfRow(this DataTable dataTable, DataTableRow row)
        {
            // A null table or row selector yields null.
            if (dataTable == null || row == null) return null;

            int? rowOrdinal = null;
            if (row.RowIdx.HasValue && row.RowIdx.Value < dataTable.Columns.Count) rowOrdinal = row.RowIdx;
            if (rowOrdinal == null) return null;

            var list = new List<object>();
            foreach (DataRow dataRow in dataTable.Rows)
            {
                list.Add(dataRow?[rowOrdinal.Value]);
            }
            return list;
        }
    }
}
