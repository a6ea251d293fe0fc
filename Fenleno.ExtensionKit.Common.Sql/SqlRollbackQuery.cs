/*
 * Pairs a rollback SQL string with the parameters to bind to it.
 */
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.Sql
{
    public class SqlRollbackQuery
    {
        /// <summary>
        /// Rollback query.
        /// </summary>
        public string Query { get; set; }
        /// <summary>
        /// Parameters for the rollback query.
        /// </summary>
        public IEnumerable<SqlQueryParameter> Parameters { get; set; }

        /// <summary>
        /// The parameterless constructor leaves both members null, for use with object
        /// initializers.
        /// </summary>
        public SqlRollbackQuery() { }

        /// <summary>
        /// Stores both arguments as given, including null.
        /// </summary>
        public SqlRollbackQuery(string query, IEnumerable<SqlQueryParameter> parameters)
        {
            Query = query;
            Parameters = parameters;
        }
    }
}
