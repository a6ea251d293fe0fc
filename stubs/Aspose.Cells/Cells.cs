// Stand-in for Aspose.Cells (Aspose's spreadsheet library): Cells, Cell, Range, CellArea, CellsHelper,
// CellValueType and the DataTable export/import options, on ClosedXML. Indexes are zero-based as in
// Aspose.Cells (ClosedXML's are one-based).
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public enum CellValueType
    {
        IsBool,
        IsDateTime,
        IsError,
        IsNull,
        IsNumeric,
        IsString,
        IsUnknown,
    }

    /// <summary>How a cell value is turned into text.</summary>
    public enum CellValueFormatStrategy
    {
        None,
        CellStyle,
        DisplayStyle,
    }

    /// <summary>Gridlines drawn when a sheet is rendered.</summary>
    public enum GridlineType
    {
        Dotted,
        Hairline,
    }

    /// <summary>A rectangle of cells by zero-based start and end (inclusive) indexes.</summary>
    public struct CellArea
    {
        public int StartRow;
        public int StartColumn;
        public int EndRow;
        public int EndColumn;

        public static CellArea CreateCellArea(int startRow, int startColumn, int endRow, int endColumn)
            => new CellArea { StartRow = startRow, StartColumn = startColumn, EndRow = endRow, EndColumn = endColumn };

        public static CellArea CreateCellArea(string startCellName, string endCellName)
        {
            CellsHelper.CellNameToIndex(startCellName, out var r1, out var c1);
            CellsHelper.CellNameToIndex(endCellName, out var r2, out var c2);
            return CreateCellArea(r1, c1, r2, c2);
        }
    }

    /// <summary>Cell name and column letter conversions.</summary>
    public static partial class CellsHelper
    {
        public static void CellNameToIndex(string cellName, out int row, out int column)
        {
            if (string.IsNullOrWhiteSpace(cellName)) throw new ArgumentException("Invalid cell name.", nameof(cellName));
            var name = cellName.Trim().Replace("$", string.Empty).ToUpperInvariant();
            var i = 0;
            while (i < name.Length && name[i] >= 'A' && name[i] <= 'Z') i++;
            if (i == 0 || i == name.Length || !int.TryParse(name.Substring(i), NumberStyles.None, CultureInfo.InvariantCulture, out var r) || r < 1)
                throw new ArgumentException("Invalid cell name: " + cellName, nameof(cellName));
            row = r - 1;
            column = ColumnNameToIndex(name.Substring(0, i));
        }

        public static string CellIndexToName(int row, int column) => ColumnIndexToName(column) + (row + 1).ToString(CultureInfo.InvariantCulture);

        public static string ColumnIndexToName(int column)
        {
            if (column < 0) throw new ArgumentOutOfRangeException(nameof(column));
            var sb = new StringBuilder();
            var n = column + 1;
            while (n > 0)
            {
                var m = (n - 1) % 26;
                sb.Insert(0, (char)('A' + m));
                n = (n - 1) / 26;
            }
            return sb.ToString();
        }

        public static int ColumnNameToIndex(string columnName)
        {
            if (string.IsNullOrWhiteSpace(columnName)) throw new ArgumentException("Invalid column name.", nameof(columnName));
            var n = 0;
            foreach (var ch in columnName.Trim().ToUpperInvariant())
            {
                if (ch < 'A' || ch > 'Z') throw new ArgumentException("Invalid column name: " + columnName, nameof(columnName));
                n = n * 26 + (ch - 'A' + 1);
            }
            return n - 1;
        }
    }

    /// <summary>Options of <see cref="Cells.ExportDataTable(int,int,int,int,ExportTableOptions)"/>.</summary>
    public partial class ExportTableOptions
    {
        /// <summary>The first row (first column when not vertical) holds the column names.</summary>
        public bool ExportColumnName { get; set; }
        /// <summary>Error values (#N/A, #DIV/0!...) are exported as empty.</summary>
        public bool SkipErrorValue { get; set; }
        /// <summary>A column whose cells hold different value types becomes a string column.</summary>
        public bool CheckMixedValueType { get; set; }
        /// <summary>Columns of the table are the sheet's columns (true) or its rows (false).</summary>
        public bool IsVertical { get; set; } = true;
        /// <summary>
        /// ExportDataTable in this stub never reads PlotVisibleCells, PlotVisibleColumns or
        /// PlotVisibleRows, so hidden rows and columns are exported whatever they are set to. In
        /// Aspose.Cells these options limit the export to visible cells, columns and rows.
        /// </summary>
        public bool PlotVisibleCells { get; set; }
        public bool PlotVisibleColumns { get; set; }
        public bool PlotVisibleRows { get; set; }
        /// <summary>Every value is exported as its text.</summary>
        public bool ExportAsString { get; set; }
    }

    /// <summary>Options of <see cref="Cells.ImportData(DataTable,int,int,ImportTableOptions)"/>.</summary>
    public partial class ImportTableOptions
    {
        /// <summary>The column names are written as the first row.</summary>
        public bool IsFieldNameShown { get; set; } = true;
        /// <summary>Text that reads as a number is written as a number.</summary>
        public bool ConvertNumericData { get; set; } = true;
    }

    /// <summary>The cells of a sheet.</summary>
    public partial class Cells
    {
        readonly Worksheet _sheet;
        internal IXLWorksheet Xl => _sheet.Xl;
        internal Cells(Worksheet sheet) { _sheet = sheet; }

        public Cell this[int row, int column]
            => row < 0 || column < 0 ? throw new ArgumentOutOfRangeException(row < 0 ? nameof(row) : nameof(column)) : new Cell(_sheet, Xl.Cell(row + 1, column + 1));

        public Cell this[string cellName]
        {
            get
            {
                CellsHelper.CellNameToIndex(cellName, out var r, out var c);
                return this[r, c];
            }
        }

        /// <summary>Zero-based index of the last row holding a value; -1 when empty.</summary>
        public int MaxDataRow => (Xl.LastRowUsed(XLCellsUsedOptions.Contents)?.RowNumber() ?? 0) - 1;

        /// <summary>Zero-based index of the last column holding a value; -1 when empty.</summary>
        public int MaxDataColumn => (Xl.LastColumnUsed(XLCellsUsedOptions.Contents)?.ColumnNumber() ?? 0) - 1;

        public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
            => new Range(_sheet, firstRow, firstColumn, totalRows, totalColumns);

        /// <summary>A range from an address ("B2:D9" or "B2"), or a defined name.</summary>
        public Range CreateRange(string address)
        {
            if (string.IsNullOrWhiteSpace(address)) throw new ArgumentNullException(nameof(address));
            var parts = address.Split(':');
            CellsHelper.CellNameToIndex(parts[0], out var r1, out var c1);
            var r2 = r1; var c2 = c1;
            if (parts.Length > 1) CellsHelper.CellNameToIndex(parts[1], out r2, out c2);
            return CreateRange(Math.Min(r1, r2), Math.Min(c1, c2), Math.Abs(r2 - r1) + 1, Math.Abs(c2 - c1) + 1);
        }

        public void InsertRows(int rowIndex, int totalRows)
        {
            if (totalRows <= 0) return;
            if (rowIndex == 0) Xl.Row(1).InsertRowsAbove(totalRows);
            else Xl.Row(rowIndex).InsertRowsBelow(totalRows);
        }

        public void DeleteRows(int rowIndex, int totalRows)
        {
            if (totalRows <= 0) return;
            Xl.Rows(rowIndex + 1, rowIndex + totalRows).Delete();
        }

        /// <summary>Removes all cells (values and formats).</summary>
        public void Clear() => Xl.Clear();

        /// <summary>Clears values and formulas in the area, keeping formats.</summary>
        public void ClearContents(CellArea area)
        {
            if (area.EndRow < area.StartRow || area.EndColumn < area.StartColumn) return;
            Xl.Range(area.StartRow + 1, area.StartColumn + 1, area.EndRow + 1, area.EndColumn + 1).Clear(XLClearOptions.Contents);
        }

        public void ClearContents(int startRow, int startColumn, int endRow, int endColumn)
            => ClearContents(CellArea.CreateCellArea(startRow, startColumn, endRow, endColumn));

        /// <summary>Exports a block of cells to a DataTable.</summary>
        public DataTable ExportDataTable(int firstRow, int firstColumn, int totalRows, int totalColumns, ExportTableOptions options)
        {
            options = options ?? new ExportTableOptions();
            // Rows and columns past the last cell holding data would all be empty: the block is cut at
            // the data extent (callers pass e.g. row 1048576 or column XFD to mean "to the end").
            totalRows = Math.Max(0, Math.Min(totalRows, MaxDataRow - firstRow + 1));
            totalColumns = Math.Max(0, Math.Min(totalColumns, MaxDataColumn - firstColumn + 1));
            // Read cells through a view so rows and columns swap when the data is horizontal.
            Cell At(int record, int field) => options.IsVertical
                ? this[firstRow + record, firstColumn + field]
                : this[firstRow + field, firstColumn + record];
            var records = options.IsVertical ? totalRows : totalColumns;
            var fields = options.IsVertical ? totalColumns : totalRows;
            var table = new DataTable();
            var start = options.ExportColumnName ? 1 : 0;

            for (var f = 0; f < fields; f++)
            {
                var name = options.ExportColumnName ? At(0, f).StringValue : null;
                if (string.IsNullOrEmpty(name)) name = "Column" + (f + 1);
                var unique = name; var n = 1;
                while (table.Columns.Contains(unique)) unique = name + "_" + n++;
                table.Columns.Add(unique, options.ExportAsString ? typeof(string) : ColumnType(At, f, start, records, options));
            }

            for (var r = start; r < records; r++)
            {
                var row = table.NewRow();
                for (var f = 0; f < fields; f++)
                {
                    var cell = At(r, f);
                    object value;
                    if (cell.Type == CellValueType.IsNull) value = DBNull.Value;
                    else if (cell.Type == CellValueType.IsError) value = options.SkipErrorValue ? (object)DBNull.Value : cell.StringValue;
                    else if (table.Columns[f].DataType == typeof(string)) value = cell.StringValue;
                    else if (table.Columns[f].DataType == typeof(object)) value = cell.Value;
                    else
                    {
                        try { value = Convert.ChangeType(cell.Value, table.Columns[f].DataType, CultureInfo.InvariantCulture); }
                        catch (Exception) { value = DBNull.Value; }
                    }
                    row[f] = value ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        static Type ColumnType(Func<int, int, Cell> at, int field, int start, int records, ExportTableOptions options)
        {
            Type found = null;
            for (var r = start; r < records; r++)
            {
                var cell = at(r, field);
                Type t;
                switch (cell.Type)
                {
                    case CellValueType.IsNull: continue;
                    case CellValueType.IsError: if (options.SkipErrorValue) continue; t = typeof(string); break;
                    case CellValueType.IsNumeric: t = typeof(double); break;
                    case CellValueType.IsBool: t = typeof(bool); break;
                    case CellValueType.IsDateTime: t = typeof(DateTime); break;
                    default: t = typeof(string); break;
                }
                if (found == null)
                {
                    found = t;
                    if (!options.CheckMixedValueType) return found;
                }
                else if (found != t) return typeof(string);
            }
            return found ?? typeof(string);
        }

        /// <summary>Writes a DataTable into the sheet from the given zero-based cell; returns the number of rows written.</summary>
        public int ImportData(DataTable table, int firstRow, int firstColumn, ImportTableOptions options)
        {
            if (table == null) throw new ArgumentNullException(nameof(table));
            options = options ?? new ImportTableOptions();
            var row = firstRow;
            if (options.IsFieldNameShown)
            {
                for (var c = 0; c < table.Columns.Count; c++)
                    this[row, firstColumn + c].PutValue(table.Columns[c].ColumnName);
                row++;
            }
            foreach (DataRow dataRow in table.Rows)
            {
                for (var c = 0; c < table.Columns.Count; c++)
                {
                    var value = dataRow[c];
                    var cell = this[row, firstColumn + c];
                    if (value == null || value == DBNull.Value) cell.PutValue(null);
                    else if (value is string s && options.ConvertNumericData) cell.PutValue(s, true);
                    else cell.PutValue(value);
                }
                row++;
            }
            return row - firstRow;
        }
    }

    /// <summary>One cell.</summary>
    public partial class Cell
    {
        internal IXLCell Xl { get; }
        readonly Worksheet _sheet;

        internal Cell(Worksheet sheet, IXLCell cell) { _sheet = sheet; Xl = cell; }

        public Worksheet Worksheet => _sheet;
        public int Row => Xl.Address.RowNumber - 1;
        public int Column => Xl.Address.ColumnNumber - 1;
        public string Name => Xl.Address.ToStringRelative();

        public CellValueType Type
        {
            get
            {
                var v = Xl.Value;
                switch (v.Type)
                {
                    case XLDataType.Blank: return CellValueType.IsNull;
                    case XLDataType.Boolean: return CellValueType.IsBool;
                    case XLDataType.Number: return CellValueType.IsNumeric;
                    case XLDataType.Text: return v.GetText().Length == 0 ? CellValueType.IsNull : CellValueType.IsString;
                    case XLDataType.Error: return CellValueType.IsError;
                    case XLDataType.DateTime: return CellValueType.IsDateTime;
                    case XLDataType.TimeSpan: return CellValueType.IsNumeric;
                    default: return CellValueType.IsUnknown;
                }
            }
        }

        /// <summary>The value: null, string, double, bool or DateTime.</summary>
        public object Value
        {
            get
            {
                var v = Xl.Value;
                switch (v.Type)
                {
                    case XLDataType.Blank: return null;
                    case XLDataType.Boolean: return v.GetBoolean();
                    case XLDataType.Number: return v.GetNumber();
                    case XLDataType.Text: return v.GetText();
                    case XLDataType.Error: return v.ToString(CultureInfo.InvariantCulture);
                    case XLDataType.DateTime: return v.GetDateTime();
                    case XLDataType.TimeSpan: return v.GetTimeSpan().TotalDays;
                    default: return v.ToString(CultureInfo.InvariantCulture);
                }
            }
            set => PutValue(value);
        }

        /// <summary>The value as text, formatted as displayed.</summary>
        public string StringValue => Type == CellValueType.IsNull ? string.Empty : Xl.GetFormattedString();

        public string GetStringValue(CellValueFormatStrategy formatStrategy)
        {
            if (Type == CellValueType.IsNull) return string.Empty;
            if (formatStrategy != CellValueFormatStrategy.None) return StringValue;
            var v = Value;
            switch (v)
            {
                case double d: return d.ToString(CultureInfo.CurrentCulture);
                case bool b: return b ? "TRUE" : "FALSE";
                case DateTime dt: return dt.ToString(CultureInfo.CurrentCulture);
                default: return Convert.ToString(v, CultureInfo.CurrentCulture);
            }
        }

        public string Formula
        {
            get => Xl.HasFormula ? "=" + Xl.FormulaA1 : null;
            set => Xl.FormulaA1 = value?.TrimStart('=');
        }

        public double DoubleValue
        {
            get
            {
                var v = Value;
                switch (v)
                {
                    case null: return 0;
                    case double d: return d;
                    case bool b: return b ? 1 : 0;
                    case DateTime dt: return dt.ToOADate();
                    default: return double.Parse(Convert.ToString(v, CultureInfo.CurrentCulture), NumberStyles.Any, CultureInfo.CurrentCulture);
                }
            }
        }

        public int IntValue => (int)Math.Round(DoubleValue, MidpointRounding.AwayFromZero);
        public float FloatValue => (float)DoubleValue;

        public bool BoolValue
        {
            get
            {
                var v = Value;
                switch (v)
                {
                    case null: return false;
                    case bool b: return b;
                    case double d: return d != 0;
                    default: return bool.Parse(Convert.ToString(v, CultureInfo.InvariantCulture).Trim());
                }
            }
        }

        public DateTime DateTimeValue
        {
            get
            {
                var v = Value;
                switch (v)
                {
                    case DateTime dt: return dt;
                    case double d: return DateTime.FromOADate(d);
                    case string s: return DateTime.Parse(s, CultureInfo.CurrentCulture);
                    default: throw new InvalidCastException("Cell " + Name + " does not hold a date.");
                }
            }
        }

        public void PutValue(object value)
        {
            switch (value)
            {
                case null: Xl.Value = Blank.Value; break;
                case string s: Xl.Value = s; break;
                case bool b: Xl.Value = b; break;
                case DateTime dt: Xl.Value = dt; break;
                case TimeSpan ts: Xl.Value = ts; break;
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _:
                case long _: case ulong _: case float _: case double _: case decimal _:
                    Xl.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture); break;
                default: Xl.Value = Convert.ToString(value, CultureInfo.CurrentCulture); break;
            }
        }

        public void PutValue(string value, bool isConverted)
        {
            if (isConverted && value != null)
            {
                if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var d)) { Xl.Value = d; return; }
                if (bool.TryParse(value, out var b)) { Xl.Value = b; return; }
                if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out var dt)) { Xl.Value = dt; return; }
            }
            PutValue((object)value);
        }

        public override string ToString() => "Aspose.Cells.Cell [ " + Name + "; " + Type + "; " + StringValue + " ]";
    }

    /// <summary>A rectangle of cells on one sheet.</summary>
    public partial class Range
    {
        readonly Worksheet _sheet;
        internal string NameInternal;

        internal Range(Worksheet sheet, int firstRow, int firstColumn, int rowCount, int columnCount)
        {
            if (firstRow < 0 || firstColumn < 0 || rowCount < 1 || columnCount < 1)
                throw new ArgumentOutOfRangeException(nameof(rowCount), "Invalid range.");
            _sheet = sheet;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        public Worksheet Worksheet => _sheet;
        public int FirstRow { get; }
        public int FirstColumn { get; }
        public int RowCount { get; }
        public int ColumnCount { get; }

        /// <summary>"A1:C4" style address of the range.</summary>
        public string Address => CellsHelper.CellIndexToName(FirstRow, FirstColumn) + ":" + CellsHelper.CellIndexToName(FirstRow + RowCount - 1, FirstColumn + ColumnCount - 1);

        internal IXLRange Xl => _sheet.Xl.Range(FirstRow + 1, FirstColumn + 1, FirstRow + RowCount, FirstColumn + ColumnCount);

        /// <summary>The defined name of the range; setting it (re)defines the workbook-level name.</summary>
        public string Name
        {
            get => NameInternal;
            set
            {
                var book = _sheet.Workbook.Xl;
                if (!string.IsNullOrEmpty(NameInternal) && book.DefinedNames.Contains(NameInternal)) book.DefinedNames.Delete(NameInternal);
                foreach (var ws in book.Worksheets)
                    if (!string.IsNullOrEmpty(value) && ws.DefinedNames.Contains(value)) ws.DefinedNames.Delete(value);
                if (!string.IsNullOrEmpty(value))
                {
                    if (book.DefinedNames.Contains(value)) book.DefinedNames.Delete(value);
                    book.DefinedNames.Add(value, Xl);
                }
                NameInternal = value;
            }
        }

        /// <summary>Cell by zero-based offsets within the range.</summary>
        public Cell this[int rowOffset, int columnOffset] => _sheet.Cells[FirstRow + rowOffset, FirstColumn + columnOffset];

        /// <summary>Copies values, formulas and formats of <paramref name="range"/> into this range (from its top-left cell).</summary>
        public void Copy(Range range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));
            range.Xl.CopyTo(_sheet.Xl.Cell(FirstRow + 1, FirstColumn + 1));
        }

        /// <summary>Copies only the values of <paramref name="range"/>.</summary>
        public void CopyValue(Range range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));
            for (var r = 0; r < range.RowCount; r++)
                for (var c = 0; c < range.ColumnCount; c++)
                    this[r, c].PutValue(range[r, c].Value);
        }

        public override string ToString() => "Aspose.Cells.Range [ " + _sheet.Name + "!" + Address + " ]";
    }
}
