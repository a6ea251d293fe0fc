/*
 * Describes a target database column: its name, DbType, nullability and optional numeric precision
 * and scale.
 */
using System.Data;

namespace Fenleno.ExcelIntegration.Sql.Configuration
{
  public class DatabaseColumn
  {
    public string Name { get; }
    public DbType Type { get; }
    public bool IsNullable { get; }
    public int? NumericPrecision { get; }
    public int? NumericScale { get; }

    /// <summary>
    /// The column is nullable unless stated otherwise, and precision and scale default to null.
    /// </summary>
    public DatabaseColumn(string name, DbType type, bool isNullable = true, int? numericPrecision = null, int? numericScale = null)
    {
      Name = name;
      Type = type;
      IsNullable = isNullable;
      NumericPrecision = numericPrecision;
      NumericScale = numericScale;
    }
  }
}
