/*
 * Quotes identifiers, builds parameter names, reads a table's column schema and probes whether a
 * table exists. Both table operations run the dialect's single-row select from
 * DatabaseConnectionFactory. GetTableSchema and TableExists use the same rule to decide whether to
 * quote the table name, and both open a closed connection before use. Execute and TryExecute run
 * the statements, and TryExecute turns any failure into false.
 */
using System;
using Dapper;
using System.Data;

namespace Fenleno.Common.Sql;

public static class DatabaseExtensions
{
    public static string EscapedDatabaseName(this DataColumn column)
    {
        return EscapeName(column?.ColumnName);
    }

    public static string ParameterName(this DataColumn column)
    {
        return MakeParameterName(column?.ColumnName);
    }

    public static string EscapeName(this string name)
    {
        // Wraps the name in double quotes and doubles any embedded quote, so a"b becomes "a""b".
        // Blank names give null.
        return string.IsNullOrWhiteSpace(name) ? null : $"\"{name.Replace("\"", "\"\"")}\"";
    }

    public static string UnEscapeName(string name)
    {
        // Reverses EscapeName only when both ends are double quotes, so "a""b" gives a"b. Any
        // other non-blank name comes back unchanged.
        return string.IsNullOrWhiteSpace(name) ? null : name.StartsWith("\"") && name.EndsWith("\"") ? name.Substring(1, name.Length - 2).Replace("\"\"", "\"") : name;
    }

    public static string MakeParameterName(string name)
    {
        // Only spaces are replaced, so order date becomes @order_date, and every other character
        // passes through.
        return string.IsNullOrWhiteSpace(name) ? null : $"@{name.Replace(" ", "_")}";
    }

    public static TableSchema GetTableSchema(this IDbConnection connection, string tableName, IDbTransaction transaction, int? timeout, string dbSchema = null)
    {
        if (string.IsNullOrWhiteSpace(tableName))
        {
            throw new ArgumentNullException(nameof(tableName), "Table name not set.");
        }

        // An already open connection is used as it is. The connection is not closed afterwards.
        if (connection?.State == ConnectionState.Closed) connection.Open();

        // Quotes the name only when it is not already wrapped in double quotes or brackets and no
        // dbSchema was given. For example, Orders becomes "Orders" while [Orders] stays as is. Any
        // non-null dbSchema leaves the name untouched, and dbSchema has no other use.
        var name = (!tableName.StartsWith("\"") || !tableName.EndsWith("\"")) && (!tableName.StartsWith("[") || !tableName.EndsWith("]")) && dbSchema == null ? EscapeName(tableName) : tableName;
        var query = connection.Top1Query(name);
        using IDataReader schema = connection.ExecuteReader(query, transaction: transaction, commandTimeout: timeout);

        // The reader's schema table holds one row per result column, and TableSchema turns each
        // row into a column entry.
        return new TableSchema(schema?.GetSchemaTable());
    }

    public static bool TableExists(this IDbConnection connection, string tableName, IDbTransaction transaction, int? timeout, string dbSchema = null)
    {
        if (string.IsNullOrWhiteSpace(tableName))
        {
            throw new ArgumentNullException(nameof(tableName), "Table name not set.");
        }

        var name = (!tableName.StartsWith("\"") || !tableName.EndsWith("\"")) && (!tableName.StartsWith("[") || !tableName.EndsWith("]")) && dbSchema == null ? EscapeName(tableName) : tableName;
        // PostgreSQL aborts the whole transaction on a failed statement, so the probe runs behind a savepoint there.
        var savepoint = transaction != null && connection is Npgsql.NpgsqlConnection;
        if (savepoint) Execute(connection, "SAVEPOINT table_exists_probe", transaction, timeout);
        // Existence is judged only by whether the select runs without throwing, so any error, such
        // as a timeout or missing permission, also gives false.
        var exists = TryExecute(connection, connection.Top1Query(name), transaction, timeout);
        // Rolling back after a failure leaves the caller's transaction usable, and releasing after
        // success discards the savepoint.
        if (savepoint) Execute(connection, exists ? "RELEASE SAVEPOINT table_exists_probe" : "ROLLBACK TO SAVEPOINT table_exists_probe", transaction, timeout);
        return exists;

    }

    private static bool TryExecute(IDbConnection connection, string query, IDbTransaction transaction, int? timeout)
    {
        try
        {
            Execute(connection, query, transaction, timeout);
            return true;
        }
        catch (Exception)
        {
            // Every exception is swallowed, so callers only learn success or failure.
            return false;
        }
    }

    private static object Execute(IDbConnection connection, string query, IDbTransaction transaction, int? timeout)
    {
        // Opens the connection only when needed, so callers may pass a closed one, and it stays
        // open afterwards.
        if (connection?.State == ConnectionState.Closed) connection.Open();

        return connection?.Execute(query, transaction: transaction, commandTimeout: timeout);
    }
}
