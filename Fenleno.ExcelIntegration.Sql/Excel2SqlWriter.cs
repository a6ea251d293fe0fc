/*
 * Writes a DataTable of spreadsheet data into one SQL table within a single transaction. WriteData
 * checks the configuration, maps the source columns through the configured mappings, and can
 * append an annotation column whose value tags every row. It then opens a connection and a
 * transaction. PrepareForInsert either drops and recreates the table, or aligns the existing
 * table's columns with the mappings and deletes the old rows. TryInsert builds one parameterised
 * INSERT, and Insert runs it once per row. The error-handling setting decides whether a failed row
 * is skipped or the whole transaction is rolled back and an exception thrown.
 */
namespace Fenleno.ExcelIntegration.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using global::Fenleno.Common.Sql;
    using global::Fenleno.ExcelIntegration.Sql.Configuration;
    using global::Fenleno.ExcelIntegration.Core;

    /// <summary>
    /// The long values produced are affected-row counts; a successful write yields a one-element
    /// sequence holding the total for that call.
    /// </summary>
    public class Excel2SqlWriter : IExcelWriter<long>
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The writer keeps no other per-instance state, so every setting, including mappings,
        /// annotation and timeout, is read from here at the moment each call runs.
        /// </summary>
        public Excel2SqlWriterConfiguration Configuration { get; }

        public Excel2SqlWriter(Excel2SqlWriterConfiguration configuration)
        {
            this.Configuration = configuration;
        }

        /// <summary>
        /// Runs WriteData and turns any exception into the errors output instead of letting it
        /// escape. On failure, errors holds exactly that one exception and an empty sequence is
        /// returned. On success, errors is empty and the WriteData result passes through unchanged,
        /// including a null result.
        /// </summary>
        public IEnumerable<long> TryWriteData(System.Data.DataTable data, out IEnumerable<Exception> errors, string dbSchema = null)
        {
            try
            {
                errors = Enumerable.Empty<Exception>();
                return this.WriteData(data, dbSchema);
            }
            catch (Exception ex)
            {
                errors = new[] { ex };
                return Enumerable.Empty<long>();
            }
        }

        /// <summary>
        /// Throws before any database work when the connection string, table name or mappings are
        /// missing. Returns null when there is no data to map. Otherwise it returns a one-element
        /// list with the number of rows inserted and committed.
        /// </summary>
        public IEnumerable<long> WriteData(System.Data.DataTable data, string dbSchema = null)
        {
            if (string.IsNullOrWhiteSpace(this.Configuration?.ConnectionString))
            {
                throw new Exception("Database connection not configured.");
            }

            if (string.IsNullOrWhiteSpace(this.Configuration.DatabaseTable))
            {
                throw new Exception("Database table not configured.");
            }

            if (this.Configuration.Mappings == null)
            {
                throw new Exception("Database mappings not configured.");
            }

            // The second argument is true only for DataConversionErrorBehavior.Throw, so every
            // other setting lets MapData handle conversion failures without throwing. A null data
            // argument yields a null mappedData.
            System.Data.DataTable mappedData = data?.MapData(
                this.Configuration.Mappings,
                this.Configuration.DataConversionErrorBehavior == DataConversionErrorBehavior.Throw,
                skipEmptyRows: this.Configuration.SkipEmptyRows);

            // A null result returns here, before a connection is created, so null input never
            // touches the database and yields null rather than an empty list.
            if (mappedData?.Rows == null)
            {
                return null;
            }

            // The annotation column is appended last with the annotation as its default value, so
            // it becomes one more INSERT parameter for each row. TryPrepareForInsert receives the
            // same AnnotationConfigured flag, so the table gets a matching column.
            if (this.Configuration.AnnotationConfigured)
            {
                DataColumn annotationColumn = new DataColumn(this.Configuration.AnnotationColumnName, typeof(string))
                {
                    DefaultValue = this.Configuration.Annotation,
                };
                mappedData.Columns.Add(annotationColumn);
            }


            long rows;
            // The connection is opened only when it is reported Closed, and it is disposed when
            // this block ends.
            using (IDbConnection connection = Common.Sql.DatabaseConnectionFactory.CreateConnection(this.Configuration.DatabaseType, this.Configuration?.ConnectionString))
            {
                if (connection?.State == ConnectionState.Closed)
                {
                    connection.Open();
                }

                // Table preparation and all inserts are issued on this one transaction, which is
                // committed once after the last row.
                using (IDbTransaction transaction = connection?.BeginTransaction())
                {
                    // Preparation runs with no explicit timeout, while each insert uses
                    // Configuration.Timeout. A failure is reported through prepError rather than
                    // thrown, so the rollback below can run first.
                    if (!this.TryPrepareForInsert(
                        this.Configuration.WriteMode,
                        connection,
                        transaction,
                        timeout: null,
                        addAnnotationColumn: this.Configuration.AnnotationConfigured,
                        tableName: out string tableName,
                        error: out Exception prepError,
                        dbSchema: dbSchema))
                    {
                        Logger.Debug("Rolling back database transaction.");
                        transaction?.Rollback();
                        throw new Exception("Error preparing table for insert.", prepError);
                    }


                    IEnumerable<Exception> errors;
                    rows = this.TryInsert(
                        mappedData,
                        tableName,
                        connection,
                        transaction,
                        out errors);

                    // Errors cause a rollback only when ContinueOnError is false. Under the
                    // Continue behaviour, failed rows are simply absent from the count and the
                    // remaining rows are still committed.
                    if (errors != null && errors.Any() && !this.ContinueOnError())
                    {
                        Logger.Debug("Rolling back database transaction.");
                        transaction?.Rollback();
                        throw new Exception("Error inserting data to database.", errors.FirstOrDefault());
                    }

                    transaction?.Commit();
                }
            }

            return new List<long> { rows };
        }

        /// <summary>
        /// Builds the statement from the mapped table's own columns, so the annotation column is
        /// included when present. For columns x and y it reads INSERT INTO table ( x, y ) VALUES (
        /// px, py ), with names from EscapedDatabaseName and parameter names from ParameterName.
        /// GetQueryParametersForInsert uses the same ParameterName values, so the placeholders and
        /// the supplied parameters match.
        /// </summary>
        private long TryInsert(System.Data.DataTable mappedData, string tableName, IDbConnection connection, IDbTransaction transaction, out IEnumerable<Exception> errors)
        {
            DataColumn[] columns = mappedData.Columns.Cast<DataColumn>().ToArray();
            IEnumerable<string> columnNames = columns.Select(c => c.EscapedDatabaseName());
            IEnumerable<string> queryParameters = columns.Select(c => c.ParameterName());

            string insertCmdStr = "INSERT INTO " + tableName + " ( " + string.Join(", ", columnNames) + " ) VALUES ( " + string.Join(", ", queryParameters) + " )";

            return this.Insert(connection, transaction, mappedData, columns, insertCmdStr, out errors);
        }

        /// <summary>
        /// Turns any exception from PrepareForInsert into a false result with the exception in
        /// error. On failure tableName is null.
        /// </summary>
        private bool TryPrepareForInsert(WriteMode mode, IDbConnection connection, IDbTransaction transaction, int? timeout, bool addAnnotationColumn, out string tableName, out Exception error, string dbSchema = null)
        {
            try
            {
                this.PrepareForInsert(mode, connection, transaction, timeout, addAnnotationColumn: addAnnotationColumn, tableName: out tableName, dbSchema: dbSchema);
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                error = ex;
                tableName = null;
                return false;
            }
        }

        /// <summary>
        /// A table name without a schema is escaped; with a schema it becomes "schema.table" as
        /// written, for example dbo and Sales give dbo.Sales. The same expression is repeated in
        /// DropAndCreateTable, PrepareForDeleteAndInsert and UpdateTableStructure, so they must
        /// stay identical for the insert to hit the prepared table. Any write mode other than the
        /// two handled throws, which WriteData turns into a rollback.
        /// </summary>
        private void PrepareForInsert(WriteMode mode, IDbConnection connection, IDbTransaction transaction, int? timeout, bool addAnnotationColumn, out string tableName, string dbSchema = null)
        {
            if (string.IsNullOrWhiteSpace(this.Configuration?.DatabaseTable))
            {
                throw new Exception("Database table not configured.");
            }

            tableName = dbSchema == null ? this.Configuration.DatabaseTable.EscapeName() : $"{dbSchema}.{this.Configuration.DatabaseTable}"; ;

            switch (mode)
            {
                case WriteMode.DropAndCreate:
                    this.DropAndCreateTable(connection, transaction, timeout, addAnnotationColumn: addAnnotationColumn, dbSchema: dbSchema);
                    break;
                case WriteMode.DeleteAndInsert:
                    this.PrepareForDeleteAndInsert(connection, transaction, timeout, addAnnotationColumn, dbSchema: dbSchema);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, $"Unsupported write mode: {mode}");
            }
        }

        /// <summary>
        /// Inserts rows one at a time and sums the affected counts. Rows that yield no parameters,
        /// whether empty or unreadable, are skipped without being counted or recorded as errors.
        /// With 5 rows where the third fails: under Continue the result is 4, assuming one row
        /// affected per insert, with one error. Under Rollback the loop stops at the third row and
        /// returns 0.
        /// </summary>
        private long Insert(IDbConnection connection, IDbTransaction transaction, System.Data.DataTable mappedData, DataColumn[] columns, string insertStatement, out IEnumerable<Exception> errors)
        {
            List<Exception> errorsList = new List<Exception>();

            if (mappedData == null)
            {
                errors = errorsList;
                return 0;
            }

            long rows = 0;
            for (int rowIdx = 0; rowIdx < mappedData.Rows.Count; rowIdx++)
            {
                bool valuesObtained = TryGetQueryParametersForInsert(mappedData, columns, rowIdx, out Dictionary<string, object> parameters);
                if (!valuesObtained)
                {
                    continue;
                }

                // Execution errors come back through executeError instead of being thrown, and a
                // null result adds nothing to the total.
                int? result = connection.TryExecuteSql(insertStatement, parameters, transaction, this.Configuration?.Timeout, out Exception executeError);
                rows += result ?? 0;

                if (executeError != null)
                {
                    errorsList.Add(executeError);
                    if (this.ContinueOnError())
                    {
                        continue;
                    }

                    // The count is reset because WriteData will roll back every earlier insert
                    // after this return.
                    rows = 0;
                    errors = errorsList;
                    return rows;
                }
            }

            errors = errorsList;
            return rows;
        }

        /// <summary>
        /// Only ErrorHandlingBehavior.Rollback stops on error. Continue, any other value and a null
        /// configuration all return true, so continuing is the default.
        /// </summary>
        private bool ContinueOnError()
        {
            switch (this.Configuration?.ErrorHandlingBehavior)
            {
                case ErrorHandlingBehavior.Continue:
                    return true;
                case ErrorHandlingBehavior.Rollback:
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Logs the exception as a warning with the configured table name and returns false instead
        /// of throwing.
        /// </summary>
        private bool TryDropAndCreateTable(IDbConnection connection, IDbTransaction transaction, int? timeout, bool addAnnotationColumn, string dbSchema = null)
        {
            try
            {
                this.DropAndCreateTable(connection, transaction: transaction, timeout: timeout, addAnnotationColumn: addAnnotationColumn, dbSchema: dbSchema);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "There was an error recreating table {Table}.", this.Configuration?.DatabaseTable);
                return false;
            }
        }

        /// <summary>
        /// Any existing table is dropped with all its rows, then rebuilt from the mappings. The
        /// annotation column is included only when addAnnotationColumn is set.
        /// </summary>
        private void DropAndCreateTable(IDbConnection connection, IDbTransaction transaction = null, int? timeout = null, bool addAnnotationColumn = true, string dbSchema = null)
        {
            if (string.IsNullOrWhiteSpace(this.Configuration?.DatabaseTable))
            {
                throw new InvalidOperationException("Database table not configured.");
            }

            string tableName = dbSchema == null ? this.Configuration.DatabaseTable.EscapeName() : $"{dbSchema}.{this.Configuration.DatabaseTable}";
            if (connection.TableExists(tableName, transaction, timeout, dbSchema))
            {
                connection.ExecuteSql("DROP TABLE " + tableName, transaction, timeout);
            }

            this.CreateTable(connection, transaction, timeout, tableName, addAnnotationColumn);
        }

        /// <summary>
        /// Logs the exception as a warning with the configured table name and returns false instead
        /// of throwing.
        /// </summary>
        private bool TryPrepareForDeleteAndInsert(IDbConnection connection, IDbTransaction transaction, int? timeout, bool addAnnotationColumn, string dbSchema = null)
        {
            try
            {
                this.PrepareForDeleteAndInsert(connection, transaction: transaction, timeout: timeout, addAnnotationColumn: addAnnotationColumn, dbSchema: dbSchema);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "There was an error preparing table {Table} for insert.", this.Configuration?.DatabaseTable);
                return false;
            }
        }

        /// <summary>
        /// An existing table keeps its rows apart from those removed by DeleteFromTable, and its
        /// columns are aligned with the mappings. A missing table is created from the mappings.
        /// </summary>
        private void PrepareForDeleteAndInsert(IDbConnection connection, IDbTransaction transaction = null, int? timeout = null, bool addAnnotationColumn = true, string dbSchema = null)
        {
            if (string.IsNullOrWhiteSpace(this.Configuration?.DatabaseTable))
            {
                throw new InvalidOperationException("Database table not configured.");
            }

            string tableName = dbSchema == null ? this.Configuration.DatabaseTable.EscapeName() : $"{dbSchema}.{this.Configuration.DatabaseTable}";

            if (connection.TableExists(tableName, transaction, timeout, dbSchema))
            {
                this.UpdateTableStructure(connection, transaction, timeout, useAnnotationColumn: addAnnotationColumn, dbSchema: dbSchema);
                // The structure is synchronised before deleting because the DELETE may filter on the
                // annotation column, which the update may have just added. With an annotation, only
                // rows carrying it are removed; rows with other annotations stay.
                this.DeleteFromTable(connection, transaction, timeout, tableName);
            }
            else
            {
                this.CreateTable(connection, transaction, timeout, tableName, addAnnotationColumn);
            }
        }

        private void DeleteFromTable(IDbConnection connection, IDbTransaction transaction, int? timeout, string tableName)
        {
            if (!this.Configuration.AnnotationConfigured)
            {
                // Without an annotation every existing row is removed.
                connection.ExecuteSql($"DELETE FROM {tableName}", transaction, timeout);
                return;
            }
            string deleteStatement = $"DELETE FROM {tableName} WHERE {this.Configuration.AnnotationColumnName.EscapeName()} = @Annotation";
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "@Annotation", this.Configuration.Annotation },
            };

            connection.ExecuteSql(deleteStatement, parameters, transaction, timeout);
        }

        /// <summary>
        /// Compares the table's current columns with those the mappings expect and changes the
        /// table to match. A column present in both but with a different type appears in both
        /// lists, so it is dropped and then added again with the new type; its existing values are
        /// not kept.
        /// </summary>
        private void UpdateTableStructure(IDbConnection connection, IDbTransaction transaction, int? timeout, bool useAnnotationColumn, string dbSchema = null)
        {
            if (string.IsNullOrWhiteSpace(this.Configuration?.DatabaseTable))
            {
                throw new InvalidOperationException("Database table not configured.");
            }

            string tableName = dbSchema == null ? this.Configuration.DatabaseTable.EscapeName() : $"{dbSchema}.{this.Configuration.DatabaseTable}";
            // A null schema or column list becomes an empty list, so every expected column is then
            // treated as one to add.
            List<Common.Sql.TableColumnSchema> currentStructureColumns = connection.GetTableSchema(tableName, transaction: transaction, timeout: timeout, dbSchema: dbSchema)
                ?.Columns
                ?.OrderBy(c => c?.ColumnName)
                ?.ToList() ?? new List<Common.Sql.TableColumnSchema>();

            List<Common.Sql.TableColumnSchema> newStructureColumns = this.Configuration.Mappings.ToColumnSchemas()
                ?.OrderBy(c => c?.ColumnName)
                ?.ToList() ?? new List<Common.Sql.TableColumnSchema>();


            // The annotation column is added to the expected set so that an existing annotation
            // column is not dropped, and a missing one is created before DeleteFromTable filters
            // on it.
            if (useAnnotationColumn)
            {
                newStructureColumns.Add(
                new Common.Sql.TableColumnSchema(
                    this.Configuration.AnnotationColumnName,
                    typeof(string),
                    allowDbNull: true,
                    isIdentity: false,
                    isUnique: false));;
            }

            // Table columns that are missing from the expected set, or whose type differs, are
            // dropped.
            List<Common.Sql.TableColumnSchema> deleteColumns = GetChangedColumns(newStructureColumns, currentStructureColumns)?.ToList() ?? new List<Common.Sql.TableColumnSchema>();
            // Expected columns that are missing from the table, or whose type differs, are added.
            List<Common.Sql.TableColumnSchema> insertColumns = GetChangedColumns(currentStructureColumns, newStructureColumns)?.ToList() ?? new List<Common.Sql.TableColumnSchema>();

            // Drops run before adds, which lets a column whose type changed be removed and
            // re-added under the same name.
            if (deleteColumns.Any())
            {
                Logger.Debug("The following columns will be removed from table {Table}: {ColumnsForDeletion}", tableName, deleteColumns.Select(d => d?.ColumnName));
                foreach (var column in deleteColumns)
                {
                    if (column == null)
                    {
                        continue;
                    }

                    string columnName = column.ColumnName.EscapeName();

                    connection.ExecuteSql($"ALTER TABLE {tableName} DROP COLUMN {columnName}", transaction, timeout);
                }
            }

            if (insertColumns.Any())
            {
                Logger.Debug("The following columns will be added to table {Table}: {ColumnsForAddition}", tableName, insertColumns.Select(d => d?.ColumnName));
                foreach (var column in insertColumns)
                {
                    if (column == null)
                    {
                        continue;
                    }

                    string columnName = column.ColumnName.EscapeName();

                    // The column type comes from its CLR type via ToDbType, then a
                    // database-specific type name with precision and scale. AllowDBNull selects
                    // NULL or NOT NULL.
                    connection.ExecuteSql($"ALTER TABLE {tableName} ADD {columnName} {Common.Sql.Convert.ToDatabaseSpecificTypeName(column.DataType.ToDbType(), this.Configuration.DatabaseType, column.NumericPrecision, column.NumericScale)} {(column.AllowDBNull ? "NULL" : "NOT NULL")}", transaction, timeout);
                }
            }
        }

        /// <summary>
        /// Returns the columns of other that have no same-named column in collection, compared
        /// case-insensitively, or whose type differs. T and Nullable&lt;T&gt; count as the same
        /// type. For example, collection "Amount" int? against other "amount" int is unchanged, but
        /// "Price" double against "Price" decimal is returned.
        /// </summary>
        private static IEnumerable<Common.Sql.TableColumnSchema> GetChangedColumns(IEnumerable<Common.Sql.TableColumnSchema> collection, IEnumerable<Common.Sql.TableColumnSchema> other)
        {
            List<Common.Sql.TableColumnSchema> schema = collection?.ToList() ?? new List<Common.Sql.TableColumnSchema>();
            List<Common.Sql.TableColumnSchema> otherSchema = other?.ToList() ?? new List<Common.Sql.TableColumnSchema>();
            List<Common.Sql.TableColumnSchema> result = new List<Common.Sql.TableColumnSchema>();

            // Entries with blank names or null types are left out of the lookup, so a same-named
            // column in other is reported as changed. Two names that differ only in case make
            // ToDictionary throw.
            var schemaColumns = schema.Where(c => !string.IsNullOrWhiteSpace(c?.ColumnName) && c.DataType != null).ToDictionary(c => c?.ColumnName?.ToLower(), c => c);

            foreach (Common.Sql.TableColumnSchema column in otherSchema)
            {
                if (column?.ColumnName == null)
                {
                    continue;
                }

                if (!schemaColumns.TryGetValue(column.ColumnName.ToLower(), out Common.Sql.TableColumnSchema columnSchema))
                {
                    result.Add(column);
                    continue;
                }

                if (columnSchema?.DataType == column.DataType)
                {
                    continue;
                }

                // Nullable types are recognised by the generic type name and their first type
                // argument.
                if (columnSchema?.DataType?.Name == "Nullable`1" && columnSchema?.DataType?.GenericTypeArguments?.FirstOrDefault() == column.DataType)
                {
                    continue;
                }

                if (column?.DataType?.Name == "Nullable`1" && column?.DataType?.GenericTypeArguments?.FirstOrDefault() == columnSchema?.DataType)
                {
                    continue;
                }

                result.Add(column);
            }

            return result;
        }

        /// <summary>
        /// Throws when no database type is configured. Mappings without a DatabaseColumn are
        /// skipped. The statement takes the form CREATE TABLE name ( col type NULL, ... ), with one
        /// column per line.
        /// </summary>
        private void CreateTable(IDbConnection connection, IDbTransaction transaction, int? timeout, string tableName, bool addAnnotationColumn)
        {
            Common.Sql.Database? database = this.Configuration?.DatabaseType;
            if (database == null)
            {
                throw new InvalidOperationException("Database type not configured");
            }

            // The mappings are copied into a new list, so adding the annotation mapping leaves the
            // configuration unchanged.
            List<ColumnMapping> columns = this.Configuration?.Mappings?.ToList() ?? new List<ColumnMapping>();
            if (addAnnotationColumn)
            {
                Fenleno.ExcelIntegration.Core.DataTableColumn dataColumn = new Fenleno.ExcelIntegration.Core.DataTableColumn(this.Configuration?.AnnotationColumnName, typeof(string));
                DatabaseColumn dbColumn = new DatabaseColumn(this.Configuration?.AnnotationColumnName, DbType.String, true);
                columns.Add(new ColumnMapping(dataColumn, dbColumn));
            }

            IEnumerable<string> columnNamesAndDataTypes = columns
                .Select(m => m?.DatabaseColumn)
                .Where(m => m != null)
                .Select(m => m.Name.EscapeName() + " " + Common.Sql.Convert.ToDatabaseSpecificTypeName(m.Type, this.Configuration.DatabaseType, m.NumericPrecision, m.NumericScale) + (m.IsNullable ? " NULL" : " NOT NULL"));

            string query = $"CREATE TABLE {tableName} (\n  " + string.Join(",\n  ", columnNamesAndDataTypes) + "\n)";

            connection.ExecuteSql(query, transaction, timeout);
        }

        /// <summary>
        /// Returns false for null inputs or an index past the last row. It also returns false, with
        /// a warning, when building the values throws, and false, with a debug entry, when
        /// ContainsData reports nothing to insert. Insert skips the row in each of these cases.
        /// </summary>
        private static bool TryGetQueryParametersForInsert(DataTable data, DataColumn[] columns, int rowIdx, out Dictionary<string, object> parameters)
        {
            if (data == null || columns == null || data.Rows.Count <= rowIdx)
            {
                parameters = null;
                return false;
            }

            // The range strings start empty so the warning can still be logged when GetExcelRange
            // itself throws.
            string excelDataRangeType = string.Empty;
            string excelDataRange = string.Empty;
            try
            {
                (excelDataRangeType, excelDataRange) = GetExcelRange(columns, rowIdx);
                parameters = GetQueryParametersForInsert(data.Rows[rowIdx], columns);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error getting values for insertion from excel {ExcelDataRangeType} {ExcelDataRange}.", excelDataRangeType, excelDataRange);
                parameters = null;
                return false;
            }

            if (!parameters.ContainsData())
            {
                Logger.Debug("Skipping insertion of {ExcelDataRangeType} {ExcelDataRange} because it contains no data.", excelDataRangeType, excelDataRange);
                return false;
            }

            Logger.Debug("Got values for insertion from {ExcelDataRangeType} {ExcelDataRange}.", excelDataRangeType, excelDataRange);
            return true;
        }

        /// <summary>
        /// Values are matched to parameters by column position. Null and DBNull cells both become
        /// null, columns with blank parameter names are left out, and a repeated parameter name
        /// keeps the later column's value. A null row gives null for every parameter.
        /// </summary>
        private static Dictionary<string, object> GetQueryParametersForInsert(DataRow row, DataColumn[] columns)
        {
            var result = new Dictionary<string, object>();

            if (columns == null)
                return result;

            for (int columnIdx = 0; columnIdx < columns.Length; columnIdx++)
            {
                string parameterName = columns[columnIdx].ParameterName();
                object value = row?[columnIdx] != null && !(row[columnIdx] is DBNull) ? row[columnIdx] : null;
                if (!string.IsNullOrWhiteSpace(parameterName))
                    result[parameterName] = value;
            }

            return result;
        }

        /// <summary>
        /// Decides how a data-table row is described in log messages. When, for every column, the
        /// first and last data cells begin with the same character (for example B2 and B9), each
        /// data row is a sheet row. It is reported as "row" with its one-based position in the data
        /// table. Otherwise it is reported as "column", named by Aspose.Cells
        /// ColumnIndexToName(rowIdx + 1). An exception thrown here is caught by
        /// TryGetQueryParametersForInsert, which then skips the row.
        /// </summary>
        private static (string, string) GetExcelRange(DataColumn[] columns, int rowIdx)
        {
            if (columns == null)
                return (string.Empty, string.Empty);

            string excelDataRangeType;
            string excelDataRange;

            bool oneColumnPerRow = columns.All(c => c.GetFirstExcelDataCell()?[0] == c.GetLastExcelDataCell()?[0]);
            if (oneColumnPerRow)
            {
                excelDataRangeType = "row";
                excelDataRange = (rowIdx + 1).ToString();

            }
            else
            {
                excelDataRangeType = "column";
                excelDataRange = Aspose.Cells.CellsHelper.ColumnIndexToName(rowIdx + 1);
            }

            return (excelDataRangeType, excelDataRange);
        }

    }
}
