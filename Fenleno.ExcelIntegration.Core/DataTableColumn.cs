/*
 * Identifies a DataTable column either by zero-based ordinal or by name, with an optional expected
 * type; each constructor sets only one of the two, and GetValuesOfColumn tries the ordinal first.
 */
using System;
using NLog;

namespace Fenleno.ExcelIntegration.Core
{
    public class DataTableColumn
    {
        public string ColumnName { get; }
        public int? ColumnIdx { get; }
        public Type ColumnType { get; }

        public DataTableColumn(int idx, Type columnType = null)
        {
            ColumnIdx = idx;
            ColumnType = columnType;
        }
        public DataTableColumn(string name, Type columnType = null)
        {
            ColumnName = name;
            ColumnType = columnType;
        }
    }
}
