/*
 * Turns a Database value into a new provider connection object, and turns a connection back into
 * the single-row SELECT that its SQL dialect uses. CreateConnection rejects blank connection
 * strings and returns the provider object without opening it. Top1Query picks its dialect from the
 * connection's runtime type, so it accepts only the four provider classes created here.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Npgsql;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;

namespace Fenleno.Common.Sql;

public static class DatabaseConnectionFactory
{
    /// <summary>
    /// Each builder inserts the name as given, so the caller must pass it already quoted. SQL
    /// Server uses TOP, PostgreSQL and MySQL use LIMIT, and Oracle filters on ROWNUM.
    /// </summary>
    private static string SqlServerTop1Query(string escapedName) => $"SELECT TOP 1 * FROM {escapedName}";
    private static string NpgsqlTop1Query(string escapedName) => $"SELECT * FROM {escapedName} LIMIT 1";
    private static string MysqlTop1Query(string escapedName) => $"SELECT * FROM {escapedName} LIMIT 1";
    private static string OracleTop1Query(string escapedName) => $"SELECT * FROM {escapedName} WHERE ROWNUM <= 1";

    /// <summary>
    /// Any other IDbConnection throws InvalidOperationException instead of falling back to a
    /// default dialect. That includes a null connection and a wrapper around one of these
    /// providers.
    /// </summary>
    public static string Top1Query(this IDbConnection connection, string escapedName)
    {
        switch (connection)
        {
            case SqlConnection _: return SqlServerTop1Query(escapedName);
            case NpgsqlConnection _: return NpgsqlTop1Query(escapedName);
            case MySqlConnection _: return MysqlTop1Query(escapedName);
            case OracleConnection _: return OracleTop1Query(escapedName);
            default: throw new InvalidOperationException("Unsupported database.");
        }
    }

    public static IDbConnection CreateConnection(Database database, string connectionString)
    {
        // Null, empty and whitespace-only strings all fail here, before any provider is created,
        // and each is reported as ArgumentNullException.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new ArgumentNullException(nameof(connectionString), "Database connection string not set.");
        }

        switch (database)
        {
            case Database.SqlServer: return new SqlConnection(connectionString);
            case Database.PostgreSql: return new NpgsqlConnection(connectionString);
            case Database.MySql: return new MySqlConnection(connectionString);
            case Database.Oracle: return new OracleConnection(connectionString);
            // Reached only by an integer cast to Database outside the four declared members.
            default: throw new ArgumentOutOfRangeException(nameof(database), database, "Unsupported database.");
        }
    }
}
