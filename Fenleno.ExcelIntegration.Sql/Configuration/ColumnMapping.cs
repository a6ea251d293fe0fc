/*
 * Pairs one spreadsheet-side column with the database column it is written to; both ends are set
 * once and never change.
 */
using Fenleno.ExcelIntegration.Core;

namespace Fenleno.ExcelIntegration.Sql.Configuration
{
  public class ColumnMapping
  {
    public DataTableColumn DataTableColumn { get; }
    public DatabaseColumn DatabaseColumn { get; }

    public ColumnMapping(DataTableColumn dataTableColumn, DatabaseColumn databaseColumn)
    {
      DataTableColumn = dataTableColumn;
      DatabaseColumn = databaseColumn;
    }
  }
}
