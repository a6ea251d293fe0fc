/*
 * Stores and looks up text translations in a SQL Server table that has one column per language, so
 * each row holds the same text in several languages. GetTranslation checks that both language
 * columns exist before it queries. SaveTranslation adds any missing language columns, each with an
 * index, and then updates the rows that hold the original text or inserts a new row. All commands
 * share one connection, which is opened on first use and kept until Dispose.
 */
using Dapper;
using System;
using System.Data.SqlClient;

namespace Fenleno.VaultTranslate.Storage.SqlServer
{
    public sealed class SqlServerStorage : IStorage, IDisposable
    {
        private string _connectionString;
        private string _table;
        /// <summary>
        /// Opened on the first access to Connection and reused by every later command.
        /// </summary>
        private SqlConnection _connection;

        /// <summary>
        /// Opens the connection on the first call and returns the same open instance after that.
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                return _connection ?? OpenSqlConnection();
            }
        }

        private SqlConnection OpenSqlConnection()
        {
            _connection = new SqlConnection(_connectionString);
            _connection.Open();
            return _connection;
        }

        public SqlServerStorage(string connectionString, string table)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _table = table ?? throw new ArgumentNullException(nameof(table));
        }

        /// <summary>
        /// Returns null if either language column is missing, if no row holds the text, or if the
        /// matching row's translation cell is empty.
        /// </summary>
        public string GetTranslation(string originalLang, string translationLang, string text)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@original", text, System.Data.DbType.String);
            parameters.Add("@table", _table, System.Data.DbType.String);
            parameters.Add("@originalColumn", originalLang, System.Data.DbType.String);
            parameters.Add("@translationColumn", translationLang, System.Data.DbType.String);

            // A language column that has not been added yet cannot hold a translation
            if (Connection.ExecuteScalar<int>("SELECT CASE WHEN COL_LENGTH(@table, @originalColumn) IS NULL OR COL_LENGTH(@table, @translationColumn) IS NULL THEN 0 ELSE 1 END", parameters) == 0)
            {
                return null;
            }

            // Return translation of text if exists
            return Connection.QuerySingleOrDefault<string>($"SELECT TOP 1 {QuoteIdentifier(translationLang)} FROM {_table} WHERE {QuoteIdentifier(originalLang)} = @original", parameters);
        }

        /// <summary>
        /// The columns must exist before RowExists, UpdateExistingRow or InsertNewRow run, because
        /// each of their statements names these columns.
        /// </summary>
        public void SaveTranslation(string originalLang, string translationLang, string originalText, string translationText)
        {
            AddColumnIfNotExists(_table, originalLang);
            AddColumnIfNotExists(_table, translationLang);

            if (RowExists(originalLang, originalText))
            {
                // Overwrites the translation in every row whose original column equals the text,
                // not just one row.
                UpdateExistingRow(originalLang, translationLang, originalText, translationText);
            }
            else
            {
                // The new row fills only these two language columns, and any other language column
                // in it stays NULL.
                InsertNewRow(originalLang, translationLang, originalText, translationText);
            }
        }

        private bool RowExists(string originalLang, string originalText)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@original", originalText, System.Data.DbType.String);

            // Fetch the first record that contains this original text
            object result = Connection.QuerySingleOrDefault<object>($"SELECT TOP 1 * FROM {_table} WHERE {QuoteIdentifier(originalLang)} = @original", parameters);
            bool doesExist = result != null;
            return doesExist;
        }

        private void UpdateExistingRow(string originalLang, string translationLang, string originalText, string translationText)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@original", originalText, System.Data.DbType.String);
            parameters.Add("@translation", translationText, System.Data.DbType.String);
            Connection.Execute($"UPDATE {_table} SET {QuoteIdentifier(translationLang)} = @translation WHERE {QuoteIdentifier(originalLang)} = @original", parameters);
        }

        private void InsertNewRow(string originalLang, string translationLang, string originalText, string translationText)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@original", originalText, System.Data.DbType.String);
            parameters.Add("@translation", translationText, System.Data.DbType.String);
            Connection.Execute($"INSERT INTO {_table} ({QuoteIdentifier(originalLang)}, {QuoteIdentifier(translationLang)}) VALUES (@original, @translation)", parameters);
        }

        /// <summary>
        /// COL_LENGTH returns NULL when the column is absent, so repeat calls leave the table
        /// unchanged. For column "de", it adds NVARCHAR(255) column [de] and index [de_idx].
        /// </summary>
        private void AddColumnIfNotExists(string table, string column)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@table", table, System.Data.DbType.String);
            parameters.Add("@column", column, System.Data.DbType.String);

            string sql = $@"
                IF (COL_LENGTH(@table, @column) IS NULL)
                BEGIN
                  ALTER TABLE {table} ADD {QuoteIdentifier(column)} NVARCHAR(255);
                  CREATE INDEX {QuoteIdentifier(column + "_idx")} ON {table}({QuoteIdentifier(column)});
                END;
                ";

            Connection.Execute(sql, parameters);
        }

        /// <summary>
        /// Wraps the name in brackets and doubles any closing bracket, so "a]b" becomes "[a]]b]". A
        /// null name gives "[]".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        public void Dispose()
        {
            // Does nothing if no command ever opened the connection.
            _connection?.Dispose();
        }
    }
}
