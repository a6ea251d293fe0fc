/*
 * Extension helpers that turn parts of a WordData into object lists, returning null for a null
 * table or indexes below 1.
 */
using System.Collections.Generic;

namespace Fenleno.WordIntegration.Core
{
    public static class WordDataExtensions
    {
        public static IEnumerable<object> GetValuesOfColumn(this WordData dataTable, int row, int col)
        {
            if (dataTable == null || row < 1 || col < 1 || dataTable.Increment < 0)
            {
                return null;
            }

            var values = new List<object>();
            // The row and column are 1-based and rows advance by Increment; for example, row 2
            // with Rows 5 and Increment 2 reads x = 1 and 3.
            for (int x = (row - 1); x < dataTable.Rows; x += dataTable.Increment)
            {
                values.Add(dataTable.Data[x, col - 1]);
            }
            return values;
        }
 
        public static IEnumerable<object> GetValuesOfHeader(this WordData dataTable, int headerIndex)
        {
            if (dataTable == null || headerIndex < 1)
            {
                return null;
            }

            var values = new List<object>();
            // A missing header becomes an empty string, so the list always holds one item.
            values.Add(dataTable.Headers?[headerIndex - 1] ?? string.Empty);
            return values;
        }

        public static IEnumerable<object> GetSourceName(this WordData dataTable)
        {
            return new List<object>() { dataTable.SourceName };
        }
    }
}
