/*
 * Holds the database settings for an integration result property, adding a connection string and
 * an optional query to the inherited base members. The DataMember orders 11 and 12 fix where these
 * members appear when serialized. The JsonConfEditor attributes mark the connection string as
 * required and the query as optional.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    /// <summary>
    /// The base class is referenced by its full nested path because the Common namespace name is
    /// also a segment of this type's own namespace.
    /// </summary>
    [DataContract]
    public class AutoPropertiesSqlSettings : Common.Config.Common.IntegrationResultPropertyExt
    {
        /// <summary>
        /// Connection string.
        /// </summary>
        [DataMember(Order = 11, Name = "DatabaseConnectionString")]
        [JsonConfEditor(IsRequired = true, Label = "Connection string", HelpText = "Database connection string. \nExample: Data Source=[SERVER_NAME];Initial Catalog=[DATABASE_NAME];Persist Security Info=True;User ID=[USER];Password=[PASS]")]
        public ConnectionString ConnectionString { get; set; }
        /// <summary>
        /// Execute sql query.
        /// </summary>
        [DataMember(Order = 12, Name = "ExecuteQuery")]
        [JsonConfEditor(IsRequired = false, Label = "Query", HelpText = "SQL query to be executed.")]
        public SqlQueryConfiguration ExecuteQuery { get; set; }
    }
}
