using System;
using System.Data;

namespace Fenleno.Common.Sql;

/// <summary>
/// Contains information about a table column data schema.
/// </summary>
public sealed class TableColumnSchema
{
    /// <summary>
    /// Name of the column.
    /// </summary>
    public string ColumnName { get; }

    /// <summary>
    /// Underlying system type associated with the column.
    /// </summary>
    public Type DataType { get; }

    /// <summary>
    /// Indicates whether or not the column allows null values.
    /// </summary>
    public bool AllowDBNull { get; }

    /// <summary>
    /// Indicates whether the column values must be unique.
    /// </summary>
    public bool IsUnique { get; }

    /// <summary>
    /// Indicates whether the column is an identity column.
    /// </summary>
    public bool IsIdentity { get; }

    /// <summary>
    /// Indicates whether the column auto increments.
    /// </summary>
    public bool IsAutoIncrement { get; }

    /// <summary>
    /// The total number of digits to the left and right of the decimal point to which NumericScale is resolved.
    /// </summary>
    public int? NumericPrecision { get; }

    /// <summary>
    /// The number of digits to the right of the decimal point to which NumericPrecision is resolved.
    /// </summary>
    public int? NumericScale { get; }

    /// <summary>
    /// Constructs a new <see cref="TableColumnSchema"/> object.
    /// </summary>
    public TableColumnSchema(string columnName, Type dataType, bool allowDbNull = true, bool isUnique = false, bool isIdentity = false, bool isAutoIncrement = false)
    {
        ColumnName = columnName;
        DataType = dataType;
        AllowDBNull = allowDbNull;
        IsUnique = isUnique;
        IsIdentity = isIdentity;
        IsAutoIncrement = isAutoIncrement;
    }

    /// <summary>
    /// Constructs a new <see cref="TableColumnSchema"/> object.
    /// </summary>
    /// <param name="item">
    /// The column schema data.
    /// </param>
    /// <param name="headers">
    /// The names of the schema fields.
    /// </param>
    public TableColumnSchema(DataRow item, DataColumnCollection headers)
    {
        // Fields are looked up by the standard schema-table column names; a field the provider
        // leaves out reads as null, false or a null type.
        ColumnName = GetStringProperty("ColumnName", item, headers);
        AllowDBNull = GetBoolProperty("AllowDBNull", item, headers);
        IsUnique = GetBoolProperty("IsUnique", item, headers);
        IsIdentity = GetBoolProperty("IsIdentity", item, headers);
        IsAutoIncrement = GetBoolProperty("IsAutoIncrement", item, headers);
        DataType = GetTypeProperty("DataType", item, headers);
        NumericPrecision = GetIntProperty("NumericPrecision", item, headers);
        NumericScale = GetIntProperty("NumericScale", item, headers);
    }

    /// <summary>
    /// Providers report precision and scale as different numeric types, so each is narrowed to int;
    /// anything else goes through its text form and yields null if that does not parse.
    /// </summary>
    private int? GetIntProperty(string propertyName, DataRow item, DataColumnCollection headers)
    {
        var prop = GetProperty(propertyName, item, headers);
        switch (prop)
        {
            case int i: return i;
            case short i: return i;
            // Fractions are truncated toward zero, while a decimal is rounded by Convert, e.g. 2.5
            // gives 2 and 3.5 gives 4.
            case float f: return (int)f;
            case double d: return (int)d;
            case decimal d: return System.Convert.ToInt32(d);
            default:
                if (int.TryParse(prop?.ToString(), out var result))
                {
                    return result;
                }

                break;
        }
        return null;
    }

    private Type GetTypeProperty(string propertyName, DataRow item, DataColumnCollection headers)
    {
        var prop = GetProperty(propertyName, item, headers);
        switch (prop)
        {
            case Type type: return type;
        }
        return null;
    }

    /// <summary>
    /// A missing, DBNull or unparsable value reads as false, so AllowDBNull defaults to false when
    /// absent.
    /// </summary>
    private bool GetBoolProperty(string propertyName, DataRow item, DataColumnCollection headers)
    {
        var prop = GetProperty(propertyName, item, headers);
        switch (prop)
        {
            case bool b: return b;
            default:
                if (bool.TryParse(prop?.ToString(), out var result))
                {
                    return result;
                }

                break;
        }
        return false;
    }

    private string GetStringProperty(string propertyName, DataRow item, DataColumnCollection headers)
    {
        return GetProperty(propertyName, item, headers)?.ToString();
    }

    /// <summary>
    /// Returns null rather than throwing when the row, headers or named field are missing.
    /// </summary>
    private object GetProperty(string propertyName, DataRow item, DataColumnCollection headers)
    {
        if (headers == null || item == null || string.IsNullOrWhiteSpace(propertyName))
        {
            return null;
        }

        if (!headers.Contains(propertyName))
        {
            return null;
        }

        var info = headers[propertyName];
        if (info?.Ordinal == null || item.ItemArray.Length <= info.Ordinal)
        {
            return null;
        }

        // A DBNull cell is returned as is; callers turn it into null or false.
        return item[info.Ordinal];
    }
}
