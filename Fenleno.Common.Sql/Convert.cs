/*
 * Maps a DbType to a column type name for each engine in Database, maps between DbType and .NET
 * types, and converts cell values to the .NET type of a DbType. ConvertToType gets its target from
 * ToNetType and then converts the value in a fixed order of special cases. TryConvertToType wraps
 * ConvertToType. The two type mappings are not exact inverses: Currency goes to decimal, and
 * decimal comes back as Decimal. No state is shared, so calls can come in any order.
 */
using System;
using System.Data;
using System.Globalization;

namespace Fenleno.Common.Sql;

/// <summary>
/// Type conversions between DbType, .NET types, column type names of each engine in Database, and
/// cell values (used by the Excel SQL writer, Fenleno.ExcelIntegration.Sql).
/// </summary>
public static class Convert
{
    /// <summary>
    /// The column type name that the engine uses for the DbType; precision and scale apply to
    /// decimal types only.
    /// </summary>
    public static string ToDatabaseSpecificTypeName(DbType type, Database database, int? numericPrecision = null, int? numericScale = null)
    {
        // With no precision the engine's default is used, and any scale given alone is ignored.
        // With precision 18 and no scale on SqlServer, the result is "DECIMAL(18,0)".
        string dec(string name, string noPrecision) => numericPrecision == null ? noPrecision : $"{name}({numericPrecision},{numericScale ?? 0})";
        // The outer switch picks the engine and each inner switch picks the DbType, so a new
        // engine needs a full inner switch of its own.
        switch (database)
        {
            case Database.SqlServer:
                switch (type)
                {
                    // Each unsigned type maps to the next larger signed type, so UInt16's 65535
                    // fits INT and UInt32 fits BIGINT.
                    case DbType.Int32: case DbType.UInt16: return "INT";
                    case DbType.Int64: case DbType.UInt32: case DbType.UInt64: return "BIGINT";
                    case DbType.Int16: case DbType.SByte: return "SMALLINT";
                    // SQL Server's TINYINT holds 0 to 255, which fits Byte; SByte needs negatives
                    // and so goes to SMALLINT.
                    case DbType.Byte: return "TINYINT";
                    case DbType.Boolean: return "BIT";
                    case DbType.Decimal: case DbType.VarNumeric: return dec("DECIMAL", "DECIMAL(38,10)");
                    case DbType.Currency: return "MONEY";
                    case DbType.Double: return "FLOAT";
                    case DbType.Single: return "REAL";
                    case DbType.DateTime: case DbType.DateTime2: return "DATETIME2";
                    case DbType.Date: return "DATE";
                    case DbType.Time: return "TIME";
                    case DbType.DateTimeOffset: return "DATETIMEOFFSET";
                    case DbType.Guid: return "UNIQUEIDENTIFIER";
                    case DbType.Binary: case DbType.Object: return "VARBINARY(MAX)";
                    case DbType.Xml: return "XML";
                    // The string DbTypes (String, AnsiString and the fixed-length forms) and any
                    // unlisted DbType land here.
                    default: return "NVARCHAR(MAX)";
                }
            case Database.PostgreSql:
                switch (type)
                {
                    case DbType.Int32: case DbType.UInt16: return "INTEGER";
                    case DbType.Int64: case DbType.UInt32: case DbType.UInt64: return "BIGINT";
                    // PostgreSQL has no one-byte integer type, so Byte shares SMALLINT with Int16
                    // and SByte.
                    case DbType.Int16: case DbType.SByte: case DbType.Byte: return "SMALLINT";
                    case DbType.Boolean: return "BOOLEAN";
                    case DbType.Decimal: case DbType.VarNumeric: return dec("NUMERIC", "NUMERIC");
                    case DbType.Currency: return "NUMERIC(19,4)";
                    case DbType.Double: return "DOUBLE PRECISION";
                    case DbType.Single: return "REAL";
                    case DbType.DateTime: case DbType.DateTime2: return "TIMESTAMP";
                    case DbType.Date: return "DATE";
                    case DbType.Time: return "TIME";
                    case DbType.DateTimeOffset: return "TIMESTAMPTZ";
                    case DbType.Guid: return "UUID";
                    case DbType.Binary: case DbType.Object: return "BYTEA";
                    case DbType.Xml: return "XML";
                    default: return "TEXT";
                }
            case Database.MySql:
                switch (type)
                {
                    case DbType.Int32: case DbType.UInt16: return "INT";
                    case DbType.Int64: case DbType.UInt32: case DbType.UInt64: return "BIGINT";
                    case DbType.Int16: case DbType.SByte: return "SMALLINT";
                    case DbType.Byte: return "TINYINT UNSIGNED";
                    case DbType.Boolean: return "BOOLEAN";
                    case DbType.Decimal: case DbType.VarNumeric: return dec("DECIMAL", "DECIMAL(65,10)");
                    case DbType.Currency: return "DECIMAL(19,4)";
                    case DbType.Double: return "DOUBLE";
                    case DbType.Single: return "FLOAT";
                    // DATETIME(6) keeps microseconds. DateTimeOffset maps to the same type, so the
                    // column itself has no offset.
                    case DbType.DateTime: case DbType.DateTime2: case DbType.DateTimeOffset: return "DATETIME(6)";
                    case DbType.Date: return "DATE";
                    case DbType.Time: return "TIME(6)";
                    case DbType.Guid: return "CHAR(36)";
                    case DbType.Binary: case DbType.Object: return "LONGBLOB";
                    // This engine has no Xml case, so Xml falls to LONGTEXT with the strings.
                    default: return "LONGTEXT";
                }
            case Database.Oracle:
                switch (type)
                {
                    case DbType.Int32: case DbType.UInt16: return "NUMBER(10)";
                    case DbType.Int64: case DbType.UInt32: case DbType.UInt64: return "NUMBER(19)";
                    case DbType.Int16: case DbType.SByte: return "NUMBER(5)";
                    case DbType.Byte: return "NUMBER(3)";
                    case DbType.Boolean: return "NUMBER(1)";
                    case DbType.Decimal: case DbType.VarNumeric: return dec("NUMBER", "NUMBER");
                    case DbType.Currency: return "NUMBER(19,4)";
                    case DbType.Double: return "BINARY_DOUBLE";
                    case DbType.Single: return "BINARY_FLOAT";
                    case DbType.DateTime: case DbType.DateTime2: return "TIMESTAMP";
                    case DbType.Date: return "DATE";
                    // Oracle has no time-of-day column type, so Time is stored as a day-to-second
                    // interval.
                    case DbType.Time: return "INTERVAL DAY TO SECOND";
                    case DbType.DateTimeOffset: return "TIMESTAMP WITH TIME ZONE";
                    // RAW(16) holds the 16 bytes of a Guid as binary.
                    case DbType.Guid: return "RAW(16)";
                    case DbType.Binary: case DbType.Object: return "BLOB";
                    case DbType.Xml: return "XMLTYPE";
                    default: return "NCLOB";
                }
            default:
                // Any Database value without a case throws rather than guessing a type name.
                throw new ArgumentOutOfRangeException(nameof(database), database, null);
        }
    }

    /// <summary>
    /// The .NET type that holds values of the DbType.
    /// </summary>
    public static Type ToNetType(this DbType type)
    {
        // Several DbTypes collapse to one .NET type: Currency and VarNumeric become decimal, and
        // Date and DateTime2 become DateTime.
        switch (type)
        {
            case DbType.Int32: return typeof(int);
            case DbType.Int64: return typeof(long);
            case DbType.Int16: return typeof(short);
            case DbType.Byte: return typeof(byte);
            case DbType.SByte: return typeof(sbyte);
            case DbType.UInt16: return typeof(ushort);
            case DbType.UInt32: return typeof(uint);
            case DbType.UInt64: return typeof(ulong);
            case DbType.Boolean: return typeof(bool);
            case DbType.Decimal: case DbType.Currency: case DbType.VarNumeric: return typeof(decimal);
            case DbType.Double: return typeof(double);
            case DbType.Single: return typeof(float);
            case DbType.DateTime: case DbType.DateTime2: case DbType.Date: return typeof(DateTime);
            case DbType.Time: return typeof(TimeSpan);
            case DbType.DateTimeOffset: return typeof(DateTimeOffset);
            case DbType.Guid: return typeof(Guid);
            case DbType.Binary: return typeof(byte[]);
            case DbType.Object: return typeof(object);
            default: return typeof(string);
        }
    }

    /// <summary>
    /// The DbType for values of the .NET type (a nullable type maps as its underlying type).
    /// </summary>
    public static DbType ToDbType(this Type type)
    {
        // A null type is treated as object and gives DbType.Object. A Nullable<int> unwraps to int
        // and gives Int32.
        type = type == null ? typeof(object) : Nullable.GetUnderlyingType(type) ?? type;
        if (type == typeof(int)) return DbType.Int32;
        if (type == typeof(long)) return DbType.Int64;
        if (type == typeof(short)) return DbType.Int16;
        if (type == typeof(byte)) return DbType.Byte;
        if (type == typeof(sbyte)) return DbType.SByte;
        if (type == typeof(ushort)) return DbType.UInt16;
        if (type == typeof(uint)) return DbType.UInt32;
        if (type == typeof(ulong)) return DbType.UInt64;
        if (type == typeof(bool)) return DbType.Boolean;
        if (type == typeof(decimal)) return DbType.Decimal;
        if (type == typeof(double)) return DbType.Double;
        if (type == typeof(float)) return DbType.Single;
        if (type == typeof(DateTime)) return DbType.DateTime;
        if (type == typeof(TimeSpan)) return DbType.Time;
        if (type == typeof(DateTimeOffset)) return DbType.DateTimeOffset;
        if (type == typeof(Guid)) return DbType.Guid;
        if (type == typeof(byte[])) return DbType.Binary;
        // A char maps to String, since a single character is stored as text.
        if (type == typeof(string) || type == typeof(char)) return DbType.String;
        return DbType.Object;
    }

    /// <summary>
    /// Converts a cell value to the .NET type of the DbType; null, DBNull and blank text give
    /// DBNull. Throws when the value cannot be converted.
    /// </summary>
    public static object ConvertToType(this object value, DbType type)
    {
        var target = type.ToNetType();
        // Blank text counts as empty only when the target is not string, so "  " stays as text for
        // a String column but becomes DBNull for an Int32 column.
        if (value == null || value is DBNull || (target != typeof(string) && value is string blank && string.IsNullOrWhiteSpace(blank)))
        {
            return DBNull.Value;
        }

        // An Object target, or a value already of the target type (such as a double for Double),
        // is returned unchanged.
        if (target == typeof(object) || target.IsInstanceOfType(value))
        {
            return value;
        }

        var culture = CultureInfo.InvariantCulture;
        if (target == typeof(string))
        {
            // Formatting uses the invariant culture, so 1.5 gives "1.5" whatever the machine's
            // culture.
            return value is IFormattable f ? f.ToString(null, culture) : value.ToString();
        }

        if (target == typeof(Guid))
        {
            // Text that is not a Guid makes Guid.Parse throw FormatException, which
            // TryConvertToType catches.
            return Guid.Parse(value.ToString());
        }

        if (target == typeof(TimeSpan))
        {
            // A DateTime gives its time of day, and a double is read as a fraction of a day, so
            // 0.5 gives 12:00:00. Anything else is parsed as text.
            return value is DateTime time ? time.TimeOfDay : value is double days ? TimeSpan.FromDays(days) : TimeSpan.Parse(value.ToString(), culture);
        }

        // Only doubles take the day-number path. Day 1.5 is 1899-12-31 12:00. Text and other types
        // fall through to ChangeType below.
        if (target == typeof(DateTime) && value is double oaDate)
        {
            // Excel keeps dates as OLE automation day numbers.
            return DateTime.FromOADate(oaDate);
        }

        if (target == typeof(DateTimeOffset))
        {
            // The DateTimeOffset constructor reads the Kind: a Utc value gets offset zero, while a
            // Local or Unspecified value gets the local offset.
            return value is DateTime dateTime ? new DateTimeOffset(dateTime) : DateTimeOffset.Parse(value.ToString(), culture);
        }

        if (target == typeof(byte[]))
        {
            // Text is read as base64. Invalid input throws FormatException.
            return System.Convert.FromBase64String(value.ToString());
        }

        // Numeric text becomes a bool, so "0" gives false and "2" or "-1" gives true. Text such as
        // "true" is not numeric and falls through to ChangeType.
        if (target == typeof(bool) && value is string text && double.TryParse(text, NumberStyles.Any, culture, out var number))
        {
            return number != 0;
        }

        // ChangeType throws InvalidCastException for values that are not IConvertible, and
        // OverflowException when a value is out of range, such as 300 for Byte.
        return System.Convert.ChangeType(value, target, culture);
    }

    /// <summary>
    /// Like ConvertToType, but a value that cannot be converted gives DBNull instead of an
    /// exception.
    /// </summary>
    public static object TryConvertToType(this object value, DbType type)
    {
        // Only the four listed exception types become DBNull; any other exception propagates.
        // Because a null input also gives DBNull, the caller cannot tell an empty cell from a
        // failed conversion.
        try
        {
            return value.ConvertToType(type);
        }
        catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
        {
            return DBNull.Value;
        }
    }
}
