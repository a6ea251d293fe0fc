/*
 * Turns column mappings into table column schemas and finds which mapping applies to a given
 * DataColumn. Both methods skip null mappings and mappings missing either end, and return an empty
 * result rather than throwing on null input.
 */
using Fenleno.Common.Sql;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Fenleno.ExcelIntegration.Core;

namespace Fenleno.ExcelIntegration.Sql.Configuration
{
  public static class ColumnMappingExtensions
  {
    public static IEnumerable<TableColumnSchema> ToColumnSchemas(this IEnumerable<ColumnMapping> mappings)
    {
      var result = new List<TableColumnSchema>();
      var safeMappings = mappings?.ToList();
      if (safeMappings == null)
        return result;
      foreach (var mapping in safeMappings)
      {
        if (mapping?.DataTableColumn == null || mapping.DatabaseColumn == null)
          continue;
        // The column type comes from Convert.ToNetType applied to the DbType, so the schema holds
        // a .NET type rather than a database type.
        result.Add(new TableColumnSchema(columnName: mapping.DatabaseColumn?.Name, dataType: Convert.ToNetType(mapping.DatabaseColumn.Type)));
      }
      return result;
    }

    public static bool TryGetMappingForColumn(this IEnumerable<ColumnMapping> mappings, DataColumn col, out ColumnMapping mapping)
    {
      if (mappings == null || col == null)
      {
        mapping = null;
        return false;
      }

      
      // The first mapping in sequence order wins. A mapping matches if its ColumnIdx equals the
      // column's Ordinal, or if its non-blank ColumnName equals the column's name exactly, case
      // included. For example, a mapping with ColumnIdx 2 matches the column at ordinal 2 whatever
      // that column is named.
      mapping = mappings
        .Where(m => m?.DataTableColumn != null)
        .FirstOrDefault(m => 
          (m.DataTableColumn?.ColumnIdx != null && m.DataTableColumn.ColumnIdx == col.Ordinal) ||
          (!string.IsNullOrWhiteSpace(m.DataTableColumn?.ColumnName) && m.DataTableColumn.ColumnName == col.ColumnName)
        );
      return mapping != null;
    }
  }
}
