/*
 * Runs a configured SQL query or stored procedure for a vault object version and, in one overload,
 * turns the rows into a typed value for a given property. Both ExecuteSQL overloads check their
 * arguments and build Dapper parameters from the configured parameter list, evaluated against the
 * object. They then pick the command type, open a connection from the configured string and expand
 * %…% placeholders in the query text. Expansion can add parameters to the same DynamicParameters
 * object, so the configured parameters are built first. The value-returning overload lets the
 * target property's data type decide how GetQueryResult reads rows, then hands any non-null result
 * to CreateTypedValue.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using MFiles.VAF.Common;
using MFilesAPI;
using Dapper;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Integrations.Common;
using Fenleno.ExtensionKit.VAF.Integrations.Common.Config;
using Fenleno.ExtensionKit.VAF.Integrations.Sql.Config;

namespace Fenleno.ExtensionKit.VAF.Integrations.Sql
{
    public static class SqlIntegrations
    {
        public static void ExecuteSQL(SqlSettings settings, ObjVer objVer, Vault vault)
        {
            if(settings == null)
                throw new ArgumentNullException(nameof(settings));
            if(objVer == null)
                throw new ArgumentNullException(nameof(objVer));
            if(vault == null)
                throw new ArgumentNullException(nameof(vault));

            var queryParameters = settings.StoredProcedureParameters.ToDynamicParameters(objVer, vault);
            // The enum text is compared lowercased, so only a value named StoredProcedure (in any
            // casing) runs as a stored procedure and every other value runs as plain text.
            var commandType = settings.QueryType.ToString()?.ToLower() == "storedprocedure"
                ? CommandType.StoredProcedure
                : CommandType.Text;

            // A missing connection string becomes an empty string rather than null before it
            // reaches SqlConnection.
            var connectionString = settings.ConnectionString?.GetValue() ?? string.Empty;

            using(var connection = new SqlConnection(connectionString))
            {
                var query = ExpandQueryPlaceholders(new ObjVerEx(vault, objVer), settings.Query, queryParameters)?
                    .Trim();

                // The returned rows are discarded; only the command's effects on the database
                // matter here.
                connection.Query(query, queryParameters, commandType: commandType);
            }
        }

        public static TypedValue ExecuteSQL(SqlSettings settings, MFIdentifier propertyDefID, ObjVer objVer, Vault vault)
        {
            if(settings == null)
                throw new ArgumentNullException(nameof(settings));
            if(objVer == null)
                throw new ArgumentNullException(nameof(objVer));
            if(vault == null)
                throw new ArgumentNullException(nameof(vault));

            var queryParameters = settings.StoredProcedureParameters.ToDynamicParameters(objVer, vault);
            var commandType = settings.QueryType.ToString()?.ToLower() == "storedprocedure"
                ? CommandType.StoredProcedure
                : CommandType.Text;

            var connectionString = settings.ConnectionString?.GetValue() ?? string.Empty;

            using(var connection = new SqlConnection(connectionString))
            {
                var query = ExpandQueryPlaceholders(new ObjVerEx(vault, objVer), settings.Query, queryParameters)?
                    .Trim();

                // The property's data type, not the query, decides whether rows are joined, read
                // as one scalar or read as a list.
                var propertyDef = vault.PropertyDefOperations.GetPropertyDef(propertyDefID);
                var result = GetQueryResult(connection, commandType, query, queryParameters, settings.ResultType, propertyDef);
                // A null result, from no scalar row or a lookup with an unhandled result type,
                // yields no typed value; unset result object type or class are passed as -1.
                if(result != null)
                    return Common.Integrations.CreateTypedValue(vault,
                        propertyDef,
                        result,
                        settings.ResultType,
                        settings.ResultObjectType?.ID ?? -1,
                        settings.ResultObjectClass?.ID ?? -1);
            }

            return null;
        }

        private static string ExpandQueryPlaceholders(ObjVerEx objVerEx, string query, DynamicParameters queryParameters)
        {
            // Matches a % token starting with a letter or underscore, with optional single quotes
            // around it; braces may hold spaces, so both %Title% and %P{a b}% match.
            return Regex.Replace(query ?? string.Empty, @"('?)(%[A-Za-z_](?:[^%\s{]|\{[^}]*\})*%)('?)", m =>
            {
                var expanded = objVerEx.ExpandPlaceholderText(m.Groups[2].Value);
                // Text that comes back unchanged is treated as an unknown placeholder and left as
                // written, quotes included.
                if(expanded == m.Groups[2].Value)
                    return m.Value;
                // With at most one adjacent quote, the value is inlined and its quotes doubled, so
                // O'Brien becomes O''Brien.
                if(m.Groups[1].Length == 0 || m.Groups[3].Length == 0)
                    return m.Groups[1].Value + (expanded ?? string.Empty).Replace("'", "''") + m.Groups[3].Value;

                // A placeholder that is a whole text literal goes to the command as a parameter.
                var name = "placeholder" + queryParameters.ParameterNames.Count();
                // The name comes from the current parameter count, e.g. with two configured
                // parameters the first placeholder becomes placeholder2 and the next placeholder3.
                queryParameters.Add(name, expanded ?? string.Empty, DbType.String);
                // The whole match, surrounding quotes included, is replaced by the parameter
                // reference.
                return "@" + name;
            });
        }

        /// <summary>
        /// A null parameter list gives an empty set, and every value is read from one ObjVerEx of
        /// the host version.
        /// </summary>
        private static DynamicParameters ToDynamicParameters(this IEnumerable<StoredProcedureParameter> parameters, ObjVer host, Vault vault)
        {
            var dynamicParameters = new DynamicParameters();
            var hostEx = new ObjVerEx(vault, host);

            foreach(var param in parameters ?? new StoredProcedureParameter[0])
                dynamicParameters.Add(param.Name, param.GetValue(hostEx), param.Type);

            return dynamicParameters;
        }

        /// <summary>
        /// Data types not listed below leave the result null.
        /// </summary>
        private static object GetQueryResult(SqlConnection connection, CommandType commandType, string query, DynamicParameters queryParameters, ResultType resultType, PropertyDef propertyDef)
        {
            object result = null;

            switch(propertyDef.DataType)
            {
                case MFDataType.MFDatatypeText:
                    // All rows are joined with semicolons, so rows a and b give "a;b" and zero
                    // rows give an empty string rather than null.
                    result = string.Join(";", connection.Query<string>(query, queryParameters, commandType: commandType));
                    break;
                
                case MFDataType.MFDatatypeMultiLineText:
                    result = string.Join("\n", connection.Query<string>(query, queryParameters, commandType: commandType));
                    break;

                case MFDataType.MFDatatypeInteger:
                    // Scalar types read only the first column of the first row, or null when there
                    // are no rows.
                    result = connection.QueryFirstOrDefault<int?>(query, queryParameters, commandType: commandType);
                    break;

                case MFDataType.MFDatatypeInteger64:
                    result = connection.QueryFirstOrDefault<long?>(query, queryParameters, commandType: commandType);
                    break;

                case MFDataType.MFDatatypeFloating:
                    result = connection.QueryFirstOrDefault<double?>(query, queryParameters, commandType: commandType);
                    break;

                case MFDataType.MFDatatypeTime:
                    var time = connection.QueryFirstOrDefault<TimeSpan?>(query, queryParameters, commandType: commandType);
                    // The time of day is put on today's local date, so 14:30 becomes today at
                    // 14:30; whole days in the TimeSpan are dropped.
                    result = time.HasValue
                        ? new DateTime(DateTime.Now.Year,
                            DateTime.Now.Month,
                            DateTime.Now.Day,
                            time.Value.Hours,
                            time.Value.Minutes,
                            time.Value.Seconds,
                            time.Value.Milliseconds)
                        : (DateTime?)null;
                    break;

                case MFDataType.MFDatatypeDate:
                case MFDataType.MFDatatypeTimestamp:
                    result = connection.QueryFirstOrDefault<DateTime?>(query, queryParameters, commandType: commandType);
                    break;

                case MFDataType.MFDatatypeBoolean:
                    result = connection.QueryFirstOrDefault<bool?>(query, queryParameters, commandType: commandType);
                    break;

                case MFDataType.MFDatatypeLookup:
                case MFDataType.MFDatatypeMultiSelectLookup:
                    switch(resultType)
                    {
                        case ResultType.ObjectName:
                        case ResultType.ValueListItemName:
                            // Blank names are filtered out, so a lookup never receives empty item
                            // names.
                            result = connection.Query<string>(query, queryParameters, commandType: commandType)?
                                .Where(s => !string.IsNullOrWhiteSpace(s));
                            break;

                        case ResultType.ObjectID:
                        case ResultType.ValueListItemID:
                            var ids = connection.Query<int?>(query, queryParameters, commandType: commandType);
                            // Null IDs are dropped and the rest unwrapped to plain ints.
                            result = ids?
                                .Where(id => id.HasValue)?
                                .Select(id => id.Value);
                            break;
                    }
                    break;
            }

            return result;
        }
    }
}
