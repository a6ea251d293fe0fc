/*
 * Identifies a row by index with an optional type; GetValuesOfRow reads only RowIdx.
 */
using System;
using NLog;

namespace Fenleno.ExcelIntegration.Core
{
    public class DataTableRow
    {
        public int? RowIdx { get; }
        public Type RowType { get; }

        public DataTableRow(int idx, Type rowType = null)
        {
            RowIdx = idx;
            RowType = rowType;
        }
    }
}
