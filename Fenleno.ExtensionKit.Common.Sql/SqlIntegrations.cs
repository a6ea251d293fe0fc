/*
 * Runs configured SQL statements and stored procedures through Dapper, and in one path turns the
 * result into an M-Files property value. Parameter definitions are resolved either against a
 * source object version or statically, then turned into Dapper DynamicParameters by parsing each
 * type name as a DbType. Placeholder tokens in the query text are expanded from the source object,
 * with single quotes escaped. Each public entry point opens its own connection from
 * DatabaseConnectionFactory, picks the command type from the query type name, and logs the query
 * before and after it runs. ExecuteQueryAndSetProperty reads the target property definition first,
 * so the rows are fetched in a shape that fits its data type before they go to the typed value
 * integration.
 */
using Dapper;

using Microsoft.CSharp.RuntimeBinder;

using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;

using NLog;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Sql.Config;
using Fenleno.ExtensionKit.Common.TypedValueIntegrations;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.Sql
{
    /// <summary>
    /// The Sql integrations.
    /// </summary>
    public static class SqlIntegrations
    {
        /// <summary>
        /// Shared by every method for a trace record before each query and an info record after it;
        /// a query that throws leaves only the trace record.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The execute query.
        /// </summary>
        /// <param name="database">
        /// The database.
        /// </param>
        /// <param name="connectionString">
        /// The connection string.
        /// </param>
        /// <param name="query">
        /// The query.
        /// </param>
        /// <param name="dynamicParameters">
        /// The dynamic parameters.
        /// </param>
        /// <param name="queryType">
        /// The query type.
        /// </param>
        /// <param name="timeoutSeconds">
        /// The timeout seconds.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        public static void ExecuteQuery(Fenleno.ExtensionKit.Common.Sql.Config.Database database, string connectionString, string query, DynamicParameters dynamicParameters, Fenleno.ExtensionKit.Common.Sql.Config.QueryType queryType, int timeoutSeconds)
        {
            // Whitespace counts as missing as well as null, so a blank query or connection string
            // passed on by the overloads below is rejected here.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }

            if (string.IsNullOrWhiteSpace(query))
            {
                throw new ArgumentNullException("query");
            }

            // The command type comes from the lowercased enum name, so only a member named
            // StoredProcedure gives CommandType.StoredProcedure; every other query type runs as
            // plain text.
            var commandType = ((queryType.ToString().ToLower() == "storedprocedure") ? CommandType.StoredProcedure : CommandType.Text);
            using (var connection = DatabaseConnectionFactory.CreateConnection(database, connectionString))
            {
                // The factory's connection is opened only when it is closed, so one handed back
                // already open is used as it is.
                if (connection != null && connection.State == ConnectionState.Closed && connection != null)
                {
                    connection.Open();
                }
                // Any rows returned are discarded; this overload serves statements run for their
                // side effects.
                connection.Query(query, dynamicParameters, commandType: commandType, commandTimeout: timeoutSeconds);
            }
        }

        /// <summary>
        /// The execute query.
        /// </summary>
        /// <param name="database">
        /// The database.
        /// </param>
        /// <param name="connectionString">
        /// The connection string.
        /// </param>
        /// <param name="query">
        /// The query.
        /// </param>
        /// <param name="objVer">
        /// The obj ver.
        /// </param>
        /// <param name="vault">
        /// The vault.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        public static void ExecuteQuery(Fenleno.ExtensionKit.Common.Sql.Config.Database database, Fenleno.ExtensionKit.Common.Sql.Config.ConnectionString connectionString, Fenleno.ExtensionKit.Common.Sql.Config.SqlQueryConfiguration query, ObjVer objVer, Vault vault)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (objVer == null)
            {
                throw new ArgumentNullException("objVer");
            }

            if (vault == null)
            {
                throw new ArgumentNullException("vault");
            }

            // Parameters are resolved against the source object before the query runs; a null
            // Parameters list gives null, which is passed to Dapper as no parameters.
            var parameters = query.Parameters?.ToDynamicParameters(objVer, vault);
            // A null connection string becomes empty, which the inner overload then rejects with
            // ArgumentNullException.
            var connectionStringValue = connectionString.GetValue() ?? string.Empty;
            // A null query expands to an empty string instead of null, so it fails the blank check
            // in the inner overload rather than throwing here.
            var expandedQuery = ExpandQueryPlaceholders(new ObjVerEx(vault, objVer), query.Query)?.Trim();

            // Parameters are logged as name and value pairs read back from the DynamicParameters
            // bag.
            _logger.Trace("Executing {QueryType} {Query} on object {Obj}, version {ObjVer}, with parameters: {QueryParameters}.", query.QueryType, expandedQuery, objVer.TryGetObjIDString(), objVer.TryGetObjVerString(), parameters?.ParameterNames?.Select(p => new KeyValuePair<string, dynamic>(p, parameters.Get<dynamic>(p))));

            ExecuteQuery(database, connectionStringValue, expandedQuery, parameters, query.QueryType, query.TimeoutSeconds);

            _logger.Info("Executed {QueryType} {Query} on object {Obj}, version {ObjVer}, with parameters: {QueryParameters}.", query.QueryType, expandedQuery, objVer.TryGetObjIDString(), objVer.TryGetObjVerString(), parameters?.ParameterNames?.Select(p => new KeyValuePair<string, dynamic>(p, parameters.Get<dynamic>(p))));
        }

        /// <summary>
        /// Runs a configured query when there is no source object, so parameter values come only
        /// from their static settings.
        /// </summary>
        public static void ExecuteQueryWithoutSourceObj(Fenleno.ExtensionKit.Common.Sql.Config.Database database, Fenleno.ExtensionKit.Common.Sql.Config.ConnectionString connectionString, SqlQueryConfiguration query)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            var parameters = query.Parameters?.ToStaticParameters();
            var connectionStringValue = connectionString.GetValue() ?? string.Empty;

            // The query text is used verbatim: no placeholder expansion or trimming happens here,
            // so any %...% tokens reach the database unchanged.
            var expandedQuery = query.Query ?? string.Empty;

            _logger.Trace("Executing {QueryType} {Query} with parameters: {QueryParameters}, without source object.", query.QueryType, expandedQuery, parameters?.ParameterNames?.Select(p => new KeyValuePair<string, dynamic>(p, parameters.Get<dynamic>(p))));
            ExecuteQuery(database, connectionStringValue, expandedQuery, parameters, query.QueryType, query.TimeoutSeconds);
            _logger.Info("Executed {QueryType} {Query} with parameters: {QueryParameters}, without source object.", query.QueryType, expandedQuery, parameters?.ParameterNames?.Select(p => new KeyValuePair<string, dynamic>(p, parameters.Get<dynamic>(p))));
        }

        /// <summary>
        /// Runs the configured query for one property and converts its rows to a TypedValue for
        /// that property, or returns null when the query yields no usable result.
        /// </summary>
        public static TypedValue ExecuteQueryAndSetProperty(AutoPropertiesSqlSettings settings, MFIdentifier propertyDefID, ObjVer objVer, Vault vault)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (settings.ExecuteQuery == null)
            {
                throw new InvalidOperationException("Query not configured.");
            }

            if (objVer == null)
            {
                throw new ArgumentNullException(nameof(objVer));
            }

            if (vault == null)
            {
                throw new ArgumentNullException(nameof(vault));
            }

            var parameters = settings.ExecuteQuery.Parameters?.ToDynamicParameters(objVer, vault);
            var commandType = ((settings.ExecuteQuery.QueryType.ToString().ToLower() == "storedprocedure") ? CommandType.StoredProcedure : CommandType.Text);
            using (var connection = DatabaseConnectionFactory.CreateConnection(settings.ConnectionString.Database, settings.ConnectionString?.GetValue() ?? string.Empty))
            {
                if (connection != null && connection.State == ConnectionState.Closed && connection != null)
                {
                    connection.Open();
                }
                var expandedQuery = ExpandQueryPlaceholders(new ObjVerEx(vault, objVer), settings.ExecuteQuery.Query)?.Trim();
                // The property definition decides the result shape fetched below; a null
                // definition matches no data type case and ends in a null return.
                var propertyDef = ((IVault)vault).PropertyDefOperations?.GetPropertyDef((int)propertyDefID);

                _logger.Trace("Executing {QueryType} {Query} on object {Obj}, version {ObjVer}, with parameters: {QueryParameters}.", settings.ExecuteQuery.QueryType, expandedQuery, objVer.TryGetObjIDString(), objVer.TryGetObjVerString(), parameters?.ParameterNames?.Select(p => new KeyValuePair<string, dynamic>(p, parameters.Get<dynamic>(p))));
                // The configured timeout applies to every data type except lookups, whose helper
                // passes no timeout to Dapper.
                object result = ExecuteQueryAndGetResult(connection, commandType, expandedQuery, settings.ExecuteQuery.TimeoutSeconds, parameters, settings, propertyDef);
                _logger.Info("Executed {QueryType} {Query} on object {Obj}, version {ObjVer}, with parameters: {QueryParameters}.", settings.ExecuteQuery.QueryType, expandedQuery, objVer.TryGetObjIDString(), objVer.TryGetObjVerString(), parameters?.ParameterNames?.Select(p => new KeyValuePair<string, dynamic>(p, parameters.Get<dynamic>(p))));

                // A null result comes from no row for a numeric, date, time or boolean property,
                // or from a data type or result type with no case; no typed value is built then.
                if (result != null)
                {
                    // Lookup results arrive as IEnumerable<string> or IEnumerable<int> and keep
                    // one item per row; anything else becomes one item. A text query returning
                    // rows "a" and "b" gives the single item "a;b", and zero rows give one empty
                    // item.
                    var items =
                        result as IEnumerable<string> ??
                            (result as IEnumerable<int>)?.Select(i => i.ToString()) ??
                                new List<string> { result.ToString() };
                    // Result object type, class and property left unset are passed as -1, and
                    // owner and parent items are always -1.
                    var typedValueObjSettings = new TypedValueObjectSettings
                    {
                        OlResultType = settings.MapObjectLookupBy,
                        VlResultType = settings.MapValueListLookupBy,
                        Culture = null,
                        ResultType = settings.ResultType,
                        Items = items,
                        ItemFormat = null,
                        ResultObjectType = settings.ResultObjectType ?? ((MFIdentifier)(-1)),
                        ResultObjClass = settings.ResultObjectClass ?? ((MFIdentifier)(-1)),
                        ResultObjProperty = settings.ResultObjectProperty ?? ((MFIdentifier)(-1)),
                        ThrowIfAnyItemNotFound = settings.ThrowIfAnyItemNotFound,
                        ItemsSeparator = ";",
                        SearchTimeout = settings.SearchTimeout,
                        OwnerItem = -1,
                        ParentItem = -1,
                        CreateIfNotExist = settings.CreateIfNotExists,
                    };
                    return Fenleno.ExtensionKit.Common.TypedValueIntegrations.Integrations.CreateTypedValue(vault, typedValueObjSettings, propertyDef);
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches the rows in a shape matching the property's data type; callers rely on the
        /// shape, since lookups must come back as sequences of strings or ints.
        /// </summary>
        private static object ExecuteQueryAndGetResult(IDbConnection connection, CommandType commandType, string query, int timeout, DynamicParameters queryParameters, AutoPropertiesSqlSettings settings, PropertyDef propertyDef)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection), "Connection null.");
            }

            object result = null;
            // Text types join the first column of every row, scalar types take the first column of
            // the first row, and lookups keep one value per row.
            switch (propertyDef?.DataType)
            {
                case MFDataType.MFDatatypeText:
                    // Rows are joined with ";" and the whole string is trimmed, so rows " a" and
                    // "b " give "a;b"; the result is never null, even with zero rows.
                    result = string.Join(";", connection.Query<string>(query, queryParameters, commandType: commandType, commandTimeout: timeout) ?? new string[0]).Trim();
                    break;
                case MFDataType.MFDatatypeMultiLineText:
                    // Same as the text case but joined with line breaks, so each row becomes one
                    // line.
                    result = string.Join("\n", connection.Query<string>(query, queryParameters, commandType: commandType, commandTimeout: timeout) ?? new string[0]).Trim();
                    break;
                case MFDataType.MFDatatypeInteger:
                    // QueryFirstOrDefault with a nullable type gives null when there are no rows,
                    // which the caller treats as no value.
                    result = connection.QueryFirstOrDefault<int?>(query, queryParameters, commandType: commandType, commandTimeout: timeout);
                    break;
                case MFDataType.MFDatatypeInteger64:
                    result = connection.QueryFirstOrDefault<long?>(query, queryParameters, commandType: commandType, commandTimeout: timeout);
                    break;
                case MFDataType.MFDatatypeFloating:
                    result = connection.QueryFirstOrDefault<double?>(query, queryParameters, commandType: commandType, commandTimeout: timeout);
                    break;
                case MFDataType.MFDatatypeDate:
                case MFDataType.MFDatatypeTimestamp:
                    result = connection.QueryFirstOrDefault<DateTime?>(query, queryParameters, commandType: commandType, commandTimeout: timeout);
                    break;
                case MFDataType.MFDatatypeTime:
                    var time = connection.QueryFirstOrDefault<TimeSpan?>(query, queryParameters, commandType: commandType, commandTimeout: timeout);
                    // Only the time of day comes from the database and is placed on today's local
                    // date, so a stored 14:30:05 becomes today at 14:30:05.
                    result = time != null ? new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, time.Value.Hours, time.Value.Minutes, time.Value.Seconds, time.Value.Milliseconds) : (DateTime?)null;
                    break;
                case MFDataType.MFDatatypeBoolean:
                    result = connection.QueryFirstOrDefault<bool?>(query, queryParameters, commandType: commandType, commandTimeout: timeout);
                    break;
                case MFDataType.MFDatatypeLookup:
                case MFDataType.MFDatatypeMultiSelectLookup:
                    // result is still null here and is passed on as the fallback for result types
                    // the helper does not handle.
                    result = GetMultiSelectLookupResult(connection, commandType, query, queryParameters, settings, result);
                    break;
                // Any other data type leaves result null, so no property value is produced.
                default:
                    break;
            }
            return result;
        }

        private static object GetMultiSelectLookupResult(IDbConnection connection, CommandType commandType, string query, DynamicParameters queryParameters, AutoPropertiesSqlSettings settings, object result)
        {
            // A result type other than object or value-list lookup returns the passed-in result
            // unchanged, which from ExecuteQueryAndGetResult is null.
            switch (settings.ResultType)
            {
                case MFilesPropertyType.ObjectLookup:
                    if (settings.MapObjectLookupBy == ObjectLookupResultTypeExt.ObjectName ||
                        settings.MapObjectLookupBy == ObjectLookupResultTypeExt.ObjectName)
                    {
                        // Names are trimmed and blank or null ones dropped, so rows " Acme ", ""
                        // and null give only "Acme".
                        result =
                            connection.Query<string>(query, queryParameters, commandType: commandType)?
                            .Where(s => !string.IsNullOrWhiteSpace(s))
                            .Select(s => s.Trim());
                    }
                    else
                    {
                        // Any mapping other than by name reads integer IDs and skips null rows;
                        // the final Select to int is what lets the caller recognise the result as
                        // IEnumerable<int>.
                        result =
                            connection.Query<int?>(query, queryParameters, commandType: commandType)?
                            .Where(id => id.HasValue)
                            .Select(id => id.Value);
                    }
                    break;
                case MFilesPropertyType.ValueListLookup:
                    if (settings.MapValueListLookupBy == ValueListLookupResultType.ValueListItemName ||
                        settings.MapValueListLookupBy == ValueListLookupResultType.ValueListItemName)
                    {
                        result =
                            connection.Query<string>(query, queryParameters, commandType: commandType)?
                            .Where(s => !string.IsNullOrWhiteSpace(s))
                            .Select(s => s.Trim());
                    }
                    else
                    {
                        // Value-list items not mapped by name are read as IDs the same way, with
                        // null rows skipped.
                        result =
                            connection.Query<int?>(query, queryParameters, commandType: commandType)?
                            .Where(id => id.HasValue)
                            .Select(id => id.Value);
                    }
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// The resolve parameters.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="vault">
        /// The vault.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{T}"/>.
        /// </returns>
        public static IEnumerable<SqlQueryParameter> ResolveParameters(this IEnumerable<Fenleno.ExtensionKit.Common.Sql.Config.SqlQueryParameter> parameters, ObjVer host, Vault vault)
        {
            // A null list gives an empty result and null entries are skipped, so the output keeps
            // the configured order of the remaining parameters.
            var resolvedParameters = new List<SqlQueryParameter>();
            var hostEx = new ObjVerEx(vault, host);
            foreach (var parameter in parameters ?? new Fenleno.ExtensionKit.Common.Sql.Config.SqlQueryParameter[0])
            {
                if (parameter != null)
                {
                    // The value is read from the host object, and the ParameterType enum name
                    // becomes the type string that ToDynamicParameters later parses as a DbType.
                    resolvedParameters.Add(new SqlQueryParameter(parameter.Name, parameter.ParameterType.ToString(), parameter.GetValue(hostEx)));
                }
            }
            return resolvedParameters;
        }

        private static DynamicParameters ToDynamicParameters(this IEnumerable<Fenleno.ExtensionKit.Common.Sql.Config.SqlQueryParameter> parameters, ObjVer host, Vault vault)
        {
            // Chains resolution and conversion so callers get a DynamicParameters bag directly
            // from the configuration.
            return ResolveParameters(parameters, host, vault)?.ToList().ToDynamicParameters();
        }

        /// <summary>
        /// The to dynamic parameters.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <returns>
        /// The <see cref="DynamicParameters"/>.
        /// </returns>
        public static DynamicParameters ToDynamicParameters(this IEnumerable<SqlQueryParameter> parameters)
        {
            // A bag is returned even for null input, so callers can pass it straight to Dapper.
            var result = new DynamicParameters();
            if (parameters == null)
            {
                return result;
            }

            foreach (var parameter in parameters)
            {
                if (parameter != null)
                {
                    // Type names match DbType ignoring case, so "string" gives DbType.String; a
                    // parameter whose type name does not parse is left out of the bag and is not
                    // sent with the query.
                    if (Enum.TryParse(parameter.Type, true, out DbType dbType))
                    {
                        result.Add(parameter.Name, parameter.Value, dbType);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns Dapper's untyped Query result, one dynamic row per record, without converting it
        /// to a property value.
        /// </summary>
        public static object ExecuteQueryAndGetResult(SqlSettings settings, ObjVer objVer, Vault vault)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            if (settings.ExecuteQuery == null)
            {
                throw new InvalidOperationException("Query not configured.");
            }

            if (objVer == null)
            {
                throw new ArgumentNullException("objVer");
            }

            if (vault == null)
            {
                throw new ArgumentNullException("vault");
            }

            var commandType = ((settings.ExecuteQuery.QueryType.ToString().ToLower() == "storedprocedure") ? CommandType.StoredProcedure : CommandType.Text);
            var parameters = settings.ExecuteQuery.Parameters?.ToDynamicParameters(objVer, vault);

            object result = null;

            using (var connection = DatabaseConnectionFactory.CreateConnection(settings.ConnectionString.Database, settings.ConnectionString?.GetValue() ?? string.Empty))
            {
                if (connection != null && connection.State == ConnectionState.Closed && connection != null)
                {
                    connection.Open();
                }
                var expandedQuery = ExpandQueryPlaceholders(new ObjVerEx(vault, objVer), settings.ExecuteQuery.Query)?.Trim();

                _logger.Trace("Executing {QueryType} {Query} on object {Obj}, version {ObjVer}, with parameters: {QueryParameters}.", settings.ExecuteQuery.QueryType, expandedQuery, objVer.TryGetObjIDString(), objVer.TryGetObjVerString(), parameters?.ParameterNames?.Select(p => new KeyValuePair<string, dynamic>(p, parameters.Get<dynamic>(p))));

                // Dapper buffers rows by default, so the returned rows stay readable after the
                // connection is disposed at the end of this block.
                result = connection.Query(expandedQuery, parameters, commandType: commandType, commandTimeout: settings.ExecuteQuery.TimeoutSeconds);

                _logger.Info("Executed {QueryType} {Query} on object {Obj}, version {ObjVer}, with parameters: {QueryParameters}.", settings.ExecuteQuery.QueryType, expandedQuery, objVer.TryGetObjIDString(), objVer.TryGetObjVerString(), parameters?.ParameterNames?.Select(p => new KeyValuePair<string, dynamic>(p, parameters.Get<dynamic>(p))));
            }

            return result;
        }

        /// <summary>
        /// Works like ResolveParameters, but each value comes from GetStaticValue, with no object
        /// or vault involved.
        /// </summary>
        public static IEnumerable<SqlQueryParameter> ResolveStaticParameters(this IEnumerable<Fenleno.ExtensionKit.Common.Sql.Config.SqlQueryParameter> parameters)
        {
            var resolvedParameters = new List<SqlQueryParameter>();
            foreach (var parameter in parameters ?? new Fenleno.ExtensionKit.Common.Sql.Config.SqlQueryParameter[0])
            {
                if (parameter != null)
                {
                    resolvedParameters.Add(new SqlQueryParameter(parameter.Name, parameter.ParameterType.ToString(), parameter.GetStaticValue()));
                }
            }
            return resolvedParameters;
        }

        private static DynamicParameters ToStaticParameters(this IEnumerable<Fenleno.ExtensionKit.Common.Sql.Config.SqlQueryParameter> parameters)
        {
            return ResolveStaticParameters(parameters)?.ToList().ToDynamicParameters();
        }

        internal static string ExpandQueryPlaceholders(ObjVerEx objVerEx, string query)
        {
            // A token is % followed by a letter or underscore, then characters other than %,
            // whitespace or {, or whole {...} groups, up to the next %. So %PROPERTY_{PD.Name}%
            // matches, while '%5%' in a LIKE pattern does not, as it starts with a digit; '%abc%'
            // does match and is passed to expansion.
            return Regex.Replace(query ?? string.Empty, @"%[A-Za-z_](?:[^%\s{]|\{[^}]*\})*%", m =>
            {
                var expanded = objVerEx.ExpandPlaceholderText(m.Value);
                // An expansion equal to the token is kept as it is. Any other result has its
                // single quotes doubled so it can sit inside a SQL string literal, so O'Brien
                // becomes O''Brien, and a null expansion becomes empty.
                return expanded == m.Value ? expanded : (expanded ?? string.Empty).Replace("'", "''");
            });
        }
    }
}
