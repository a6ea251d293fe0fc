/*
 * Exercises the two SQL helper libraries against a live PostgreSQL database: both connection
 * factories, a Dapper query on a factory-made connection, and the table-existence and schema
 * readers. Each test that needs a table drops and recreates it first, so reruns start from the
 * same rows and columns. The factories take a database kind and a connection string and return
 * connections that the tests open themselves. The table helpers are first called on a connection
 * that the test has closed again.
 */
using System;
using System.Data;
using System.Linq;
using Dapper;
using Xunit;
using CommonSql = Fenleno.Common.Sql;
using KitSql = Fenleno.ExtensionKit.Common.Sql;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Common.Sql and Fenleno.Common.Sql: connection factory, parameterised query and table-schema helpers against the local
    // PostgreSQL of .ci/services.sh (each test makes its own table).
    public class SqlLibraryTests
    {
        /// <summary>
        /// Shared by every test. No rows carry over between runs, because each table is dropped and
        /// recreated inside its test.
        /// </summary>
        private const string Pg = "Host=127.0.0.1;Port=5432;Username=fenleno;Password=fenleno;Database=fenleno_test";

        [Fact]
        public void ParameterisedQueryRunsOnTheFactorysConnection()
        {
            // The factory hands the connection over unopened; the caller opens it.
            using (var connection = KitSql.DatabaseConnectionFactory.CreateConnection(KitSql.Config.Database.PostgreSql, Pg))
            {
                // If the factory opened the connection itself, this assertion would fail before
                // any SQL runs.
                Assert.Equal(ConnectionState.Closed, connection.State);
                connection.Open();
                // DROP TABLE IF EXISTS keeps the test repeatable, and Dapper sends the three
                // statements as one command text.
                connection.Execute("DROP TABLE IF EXISTS sqllib_customers; CREATE TABLE sqllib_customers(id int, name text);" +
                                   "INSERT INTO sqllib_customers VALUES (1, 'Ann'), (2, 'Bob')");
                // The anonymous object binds @id to 2, so only the second inserted row matches and
                // its name is returned. A missing row would give null instead.
                Assert.Equal("Bob", connection.QueryFirstOrDefault<string>("SELECT name FROM sqllib_customers WHERE id = @id", new { id = 2 }));
            }
        }

        [Fact]
        public void FactoriesRefuseBlankConnectionStringsAndUnknownDatabases()
        {
            // A whitespace-only string counts as blank and is reported as ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => KitSql.DatabaseConnectionFactory.CreateConnection(KitSql.Config.Database.PostgreSql, "  "));
            // The cast gives an enum value that the factory does not handle, and the factory
            // reports it as ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => KitSql.DatabaseConnectionFactory.CreateConnection((KitSql.Config.Database)99, Pg));
            // The Common library's factory has its own Database enum and applies the same two
            // checks, here with an empty string.
            Assert.Throws<ArgumentNullException>(() => CommonSql.DatabaseConnectionFactory.CreateConnection(CommonSql.Database.PostgreSql, ""));
            Assert.Throws<ArgumentOutOfRangeException>(() => CommonSql.DatabaseConnectionFactory.CreateConnection((CommonSql.Database)99, Pg));
        }

        [Fact]
        public void TableHelpersFindTheTableByItsQuotedNameAndReadItsColumns()
        {
            using (var connection = CommonSql.DatabaseConnectionFactory.CreateConnection(CommonSql.Database.PostgreSql, Pg))
            {
                connection.Open();
                // The double quotes keep the capital letters and the space, so PostgreSQL stores
                // the name exactly as written.
                connection.Execute("DROP TABLE IF EXISTS \"SqlLib Orders\"; CREATE TABLE \"SqlLib Orders\"(id int NOT NULL, amount numeric(10,2), note text)");
                // The helpers below are called with the connection closed again.
                connection.Close();

                Assert.True(CommonSql.DatabaseExtensions.TableExists(connection, "SqlLib Orders", null, 30));
                // The lower-case spelling must not match, so the lookup compares the stored name
                // exactly rather than folding case.
                Assert.False(CommonSql.DatabaseExtensions.TableExists(connection, "sqllib orders", null, 30));
                // A blank table name is refused before any query runs.
                Assert.Throws<ArgumentNullException>(() => CommonSql.DatabaseExtensions.TableExists(connection, " ", null, 30));

                // A failed probe inside a transaction leaves the transaction usable (PostgreSQL would abort it).
                using (var transaction = connection.BeginTransaction())
                {
                    Assert.False(CommonSql.DatabaseExtensions.TableExists(connection, "sqllib missing", transaction, 30));
                    // This count runs inside the same transaction as the failed probe. It only
                    // succeeds if that transaction is still usable, and it returns 0 because no
                    // rows were inserted.
                    Assert.Equal(0, connection.ExecuteScalar<int>("SELECT count(*) FROM \"SqlLib Orders\"", transaction: transaction));
                }

                // Reads the schema under the same quoted name. The columns come back in
                // declaration order.
                var schema = CommonSql.DatabaseExtensions.GetTableSchema(connection, "SqlLib Orders", null, 30);
                Assert.Equal(new[] { "id", "amount", "note" }, schema.Columns.Select(c => c.ColumnName));
                // The column types map as follows: int becomes int, numeric(10,2) becomes decimal,
                // and text becomes string.
                Assert.Equal(new[] { typeof(int), typeof(decimal), typeof(string) }, schema.Columns.Select(c => c.DataType));
                var amount = schema.Columns.ElementAt(1);
                // Precision 10 and scale 2 are read from the numeric(10,2) declaration of the
                // second column.
                Assert.Equal((10, 2), (amount.NumericPrecision, amount.NumericScale));
            }
        }
    }
}
