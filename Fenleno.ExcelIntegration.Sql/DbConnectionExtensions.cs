/*
 * Runs SQL through Dapper on an IDbConnection, with and without a parameter dictionary, and logs
 * each query and its affected row count through NLog. TryExecuteSql wraps the parameterised
 * overload, so that a failure comes back as an out exception and a null result instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using NLog;

namespace Fenleno.ExcelIntegration.Sql
{
  public static class DbConnectionExtensions
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// On success, error is null and the row count is returned. On any exception, the return value
    /// is null and error wraps the original exception with the query and formatted parameters in
    /// its message.
    /// </summary>
    public static int? TryExecuteSql(this IDbConnection connection, string query, Dictionary<string, object> parameters, IDbTransaction transaction, int? timeout,  out Exception error)
    {
      try
      {
        error = null;
        return ExecuteSql(connection, query, parameters, transaction, timeout);
      }
      catch (Exception ex)
      {
        error = new Exception($"Error executing SQL query '{query}' with parameters {parameters.ToPrettyString()}", ex);
        Logger.Warn(ex, "Error executing SQL query {SqlQuery} with parameters {SqlQueryParameters}", query, parameters.ToPrettyString());
        return null;
      }
    }

    public static int ExecuteSql(this IDbConnection connection, string query, IDbTransaction transaction, int? timeout)
    {
      // The doubled braces leave {SqlQuery} as a literal placeholder, which NLog then fills from
      // the arguments that follow.
      Logger.Debug($"Executing SQL query {{SqlQuery}} without parameters", query);

      // A closed connection is opened here and is not closed again by these methods, so the caller
      // owns its lifetime.
      if (connection != null && connection.State == ConnectionState.Closed)
        connection.Open();

      // Execute can return -1 when the provider reports no row count, for example for DDL
      // statements, so this clamps the result to 0.
      var modified =  Math.Max(0, connection.Execute(query, null, transaction, timeout));

      Logger.Debug($"SQL query {{SqlQuery}} modified {{SqlRowsModified}} rows", query, modified);
      return modified;
    }

    public static int? ExecuteSql(this IDbConnection connection, string query, Dictionary<string, object> parameters, IDbTransaction transaction, int? timeout)
    {
      Logger.Debug($"Executing SQL query {{SqlQuery}} with parameters {{SqlQueryParameters}}", query, parameters.ToPrettyString());

      if (connection != null && connection.State == ConnectionState.Closed)
        connection.Open();

      // The dictionary is wrapped in DynamicParameters, so each key becomes a named query
      // parameter.
      var modified =  Math.Max(0, connection.Execute(query, new DynamicParameters(parameters), transaction, timeout));

      Logger.Debug($"SQL query {{SqlQuery}} with parameters {{SqlQueryParameters}} modified {{SqlRowsModified}} rows", query, parameters.ToPrettyString(), modified);
      return modified;
    }
  }
}
