/*
 * Maps a Database enum value and a connection string to an unopened, provider-specific
 * IDbConnection, so callers can stay on the common ADO.NET interface.
 */
using System;
using System.Data;
using Fenleno.ExtensionKit.Common.Sql.Config;

namespace Fenleno.ExtensionKit.Common.Sql
{
    public static class DatabaseConnectionFactory
    {
        public static IDbConnection CreateConnection(Database database, string connectionString)
        {
            // Whitespace-only strings are rejected as well as null and empty ones, all reported as
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString), "Database connection string not set.");
            }

            switch (database)
            {
                // Each case passes the string unchanged to that provider's constructor; its
                // provider-specific format is not checked here.
                case Database.SqlServer:
                    return new System.Data.SqlClient.SqlConnection(connectionString);
                case Database.PostgreSql:
                    return new Npgsql.NpgsqlConnection(connectionString);
                case Database.MySql:
                    return new MySql.Data.MySqlClient.MySqlConnection(connectionString);
                case Database.Oracle:
                    return new Oracle.ManagedDataAccess.Client.OracleConnection(connectionString);
                // Reached by any Database value without a case, including undefined integers cast
                // to the enum.
                default:
                    throw new ArgumentOutOfRangeException(nameof(database), database, "Unsupported database.");
            }
        }
    }
}
