/*
 * Holds the settings for writing spreadsheet data to a database table: connection, target table,
 * column mappings, timeout, annotation, write mode and error behaviour. Connection, table and
 * mappings are fixed at construction, while the remaining settings can be changed afterwards.
 */
using System.Collections.Generic;
using Fenleno.Common.Sql;

namespace Fenleno.ExcelIntegration.Sql.Configuration
{
  public class Excel2SqlWriterConfiguration
  {
    public Database DatabaseType { get; }
    public string ConnectionString { get; }
    public string DatabaseTable { get; }
    /// <summary>
    /// Because the constructor defaults its timeout argument to 0, this is 0 rather than null
    /// unless it is set to null after construction.
    /// </summary>
    public int? Timeout { get; set; }
    public string AnnotationColumnName { get; set; } = "ExcelAnnotation";
    public string Annotation { get; set; }
    public WriteMode WriteMode { get; set; } = WriteMode.DropAndCreate;
    public DataConversionErrorBehavior DataConversionErrorBehavior { get; set; } = DataConversionErrorBehavior.Throw;
    public ErrorHandlingBehavior ErrorHandlingBehavior { get; set; } = ErrorHandlingBehavior.Continue;
    public IEnumerable<ColumnMapping> Mappings { get; }
    /// <summary>
    /// An annotation applies only when both the column name and the annotation text are non-blank.
    /// The default column name alone does not enable it.
    /// </summary>
    public bool AnnotationConfigured => !string.IsNullOrWhiteSpace(AnnotationColumnName) && !string.IsNullOrWhiteSpace(Annotation);

    public bool SkipEmptyRows { get; set; }

    public Excel2SqlWriterConfiguration(Database databaseType, string connectionString, string databaseTable, IEnumerable<ColumnMapping> mappings, int timeout = 0)
    {
      DatabaseType = databaseType;
      ConnectionString = connectionString;
      DatabaseTable = databaseTable;
      Mappings = mappings;
      Timeout = timeout;
    }
  }

  /// <summary>
  /// Ignore is 0 and is therefore the value of an uninitialised field, while the property above
  /// defaults to Throw.
  /// </summary>
  public enum DataConversionErrorBehavior
  {
      Ignore = 0,
      Throw = 1
  }

  public enum WriteMode
  {
      DropAndCreate = 1,
      DeleteAndInsert = 2
  }

  public enum ErrorHandlingBehavior
  {
    Continue = 1,
    Rollback = 2
  }
}
