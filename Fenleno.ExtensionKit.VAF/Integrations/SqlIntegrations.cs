using Dapper;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.VAF.Config.Integrations;
using Fenleno.ExtensionKit.VAF.Config.Sql;

namespace Fenleno.ExtensionKit.VAF.Integrations
{
    /// <summary>
    /// Represents the Sql related integrations.
    /// </summary>
    public static class SqlIntegrations
    {
        /// <summary>
        /// Executes a query against the specified SQL server.
        /// </summary>
        /// <param name="settings">The Sql settings, query, server connection, etc.</param>
        /// <param name="objVer">The object to run the query against.</param>
        /// <param name="vault">The vault.</param>
        public static void ExecuteSQL(SqlSettings settings, ObjVer objVer, Vault vault)
        {
            if(settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (objVer == null)
            {
                throw new ArgumentNullException(nameof(objVer));
            }

            if (vault == null)
            {
                throw new ArgumentNullException(nameof(vault));
            }

            DynamicParameters values = settings.StoredProcedureParameters.ToDynamicParameters(objVer, vault);
            CommandType commandType = settings.QueryType.ToString()?.ToLower() == "storedprocedure" ? CommandType.StoredProcedure : CommandType.Text;

            string connectionString = settings.ConnectionString?.GetValue();
            connectionString = connectionString ?? string.Empty;  

            using(var conn = new SqlConnection(connectionString))
            {
                string query = ExpandQueryPlaceholders(new ObjVerEx(vault, objVer), settings.Query, values)?.Trim();
                conn.Query(query, values, commandType: commandType);
            }
        }

        /// <summary>
        /// Executes a query and uses the resulting data to create a TypedValue.
        /// </summary>
        /// <param name="settings">The Sql settings, query, server connection, etc.</param>
        /// <param name="propertyDefID">The property for which the final TypedValue must have a valid datatype and lookup.</param>
        /// <param name="objVer">The object to run the query against.</param>
        /// <param name="vault">The vault.</param>
        /// <returns>A valid TypedValue made up of data resulting from the query.</returns>
        public static TypedValue ExecuteSQL(SqlSettings settings, MFIdentifier propertyDefID, ObjVer objVer, Vault vault)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (objVer == null)
            {
                throw new ArgumentNullException(nameof(objVer));
            }

            if (vault == null)
            {
                throw new ArgumentNullException(nameof(vault));
            }

            DynamicParameters values = settings.StoredProcedureParameters.ToDynamicParameters(objVer, vault);
            CommandType commandType = settings.QueryType.ToString()?.ToLower() == "storedprocedure" ? CommandType.StoredProcedure : CommandType.Text;

            string connectionString = settings.ConnectionString?.GetValue();
            connectionString = connectionString ?? string.Empty;

            using (var conn = new SqlConnection(connectionString))
            {
                string query = ExpandQueryPlaceholders(new ObjVerEx(vault, objVer), settings.Query, values)?.Trim();

                PropertyDef propertyDef = vault.PropertyDefOperations.GetPropertyDef(propertyDefID);
                var result = GetQueryResult(conn, commandType, query, values, settings.ResultType, propertyDef);

                if(result != null)
                {
                    var data = result as IEnumerable<string> ?? (result as IEnumerable<int>)?.Select(i => i.ToString());
                    if(data == null)
                    {
                        data = new List<string>();
                        (data as List<string>).Add(result.ToString());
                    }

                    return Integrations.CreateTypedValue
                    (
                        vault,
                        propertyDef,
                        data,
                        null,
                        null,
                        settings.ResultType,
                        settings.ResultObjectType?.ID ?? -1,
                        settings.ResultObjectClass?.ID ?? -1,
                        settings.CreateIfNotExists,
                        settings.SearchTimeout,
                        ";",
                        -1,
                        -1
                    );
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a StoredProcedureParameter collection into a DynamicParameters object.
        /// </summary>
        /// <param name="parameters">The collection of parameters to be converted.</param>
        /// <param name="host">The ObjVer that has happened and to which the query is applied</param>
        /// <param name="vault">The vault.</param>
        /// <returns>A valid DynamicParameters object containing all the specified parameters.</returns>
        private static DynamicParameters ToDynamicParameters(this IEnumerable<StoredProcedureParameter> parameters, ObjVer host, Vault vault)
        {
            var result = new DynamicParameters();
            var context = new ObjVerEx(vault, host);

            foreach (var parameter in parameters ?? new StoredProcedureParameter[0])
            {
                result.Add(parameter.Name, parameter.GetValue(context), parameter.ParameterType);
            }

            return result;
        }

        /// <summary>
        /// Determines the programmatic data comparitive type and runs the appropriate query against the server.
        /// </summary>
        /// <param name="connection">The connection to the server.</param>
        /// <param name="commandType">The command type to be run.</param>
        /// <param name="query">The query to be run.</param>
        /// <param name="queryParameters">Any parameters relating to the query.</param>
        /// <param name="resultType">The integration result type associated with the query.</param>
        /// <param name="propertyDef">The property associated with the query and its final TypedValue.</param>
        /// <returns>The data queried from the server.</returns>
        private static object GetQueryResult(SqlConnection connection, CommandType commandType, string query, DynamicParameters queryParameters, MFilesResultType resultType, PropertyDef propertyDef)
        {            
            var dataType = propertyDef.DataType;

            object result = null;

            switch (dataType)
            {
                case MFDataType.MFDatatypeText:
                    result = string.Join(";", connection.Query<string>(query, queryParameters, commandType: commandType)).Trim();
                    break;
                case MFDataType.MFDatatypeMultiLineText:
                    result = string.Join("\n", connection.Query<string>(query, queryParameters, commandType: commandType)).Trim();
                    break;
                case MFDataType.MFDatatypeInteger:
                    result = connection.QueryFirstOrDefault<int?>(query, queryParameters, commandType: commandType);
                    break;
                case MFDataType.MFDatatypeInteger64:
                    result = connection.QueryFirstOrDefault<long?>(query, queryParameters, commandType: commandType);
                    break;
                case MFDataType.MFDatatypeTime:
                    var time = connection.QueryFirstOrDefault<TimeSpan?>(query, queryParameters, commandType: commandType);
                    result = time.HasValue
                        ? new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, time.Value.Hours, time.Value.Minutes, time.Value.Seconds, time.Value.Milliseconds)
                        : (DateTime?)null;
                    break;
                case MFDataType.MFDatatypeFloating:
                    result = connection.QueryFirstOrDefault<double?>(query, queryParameters, commandType: commandType);
                    break;
                case MFDataType.MFDatatypeTimestamp:
                case MFDataType.MFDatatypeDate:
                    result = connection.QueryFirstOrDefault<DateTime?>(query, queryParameters, commandType: commandType);
                    break;
                case MFDataType.MFDatatypeBoolean:
                    result = connection.QueryFirstOrDefault<bool?>(query, queryParameters, commandType: commandType);
                    break;
                case MFDataType.MFDatatypeLookup:
                case MFDataType.MFDatatypeMultiSelectLookup:
                    switch (resultType)
                    {
                        case MFilesResultType.ObjectName:
                        case MFilesResultType.ValueListItemName:
                            var objectStringNames = connection
                                .Query<string>(query, queryParameters, commandType: commandType);

                            result =  objectStringNames?.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim());

                            break;
                        case MFilesResultType.ObjectID:
                        case MFilesResultType.ValueListItemID:
                            var objectIntNames = connection
                                .Query<int?>(query, queryParameters, commandType: commandType);

                            result = objectIntNames == null ? null : objectIntNames.Where(id => id.HasValue).Select(id => id.Value);
                            break;
                    }
                    break;
            }

            return result;
        }

        private static string ExpandQueryPlaceholders(ObjVerEx objVerEx, string query, DynamicParameters values)
        {
            return Regex.Replace(query ?? string.Empty, @"('?)(%[A-Za-z_](?:[^%\s{]|\{[^}]*\})*%)('?)", m =>
            {
                var expanded = objVerEx.ExpandPlaceholderText(m.Groups[2].Value);
                if (expanded == m.Groups[2].Value)
                {
                    return m.Value;
                }

                if (m.Groups[1].Length == 0 || m.Groups[3].Length == 0)
                {
                    return m.Groups[1].Value + (expanded ?? string.Empty).Replace("'", "''") + m.Groups[3].Value;
                }

                // A placeholder that is a whole text literal goes to the command as a parameter.
                var name = "placeholder" + values.ParameterNames.Count();
                values.Add(name, expanded ?? string.Empty, DbType.String);
                return "@" + name;
            });
        }
    }
}
