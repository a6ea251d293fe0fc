/*
 * Configures a SQL action, with a connection string, a main query and a rollback query that both
 * use SqlQueryConfiguration. ValueFrom selects where placeholder expressions and dynamic parameter
 * values are resolved from, and it defaults to the trigger source in the editor. The Security
 * attribute restricts both viewing and changing the connection string to vault administrators, so
 * other users cannot see credentials that are embedded in it.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    /// <summary>
    /// ValueFrom is virtual, so a derived settings class can override it, for example to give it
    /// different editor attributes or a different default. The other members are not virtual and
    /// cannot be overridden.
    /// </summary>
    [DataContract]
    public class SqlSettings
    {
        #region Common settings
        /// <summary>
        /// Value from.
        /// </summary>
        [DataMember(Order = 10, Name = "ValueFrom")]
        [JsonConfEditorAttribute(Label = "Value from", IsRequired = false, DefaultValue = Common.Config.Common.ValueFromExt.Trigger, HelpText = "Whether to resolve placeholder expressions and dynamic parameter values from trigger source, from vault search in this rule or from explicitly specified vault search from 'Set properties on' configuration.")]
        public virtual Common.Config.Common.ValueFromExt ValueFrom { get; set; }
        #endregion
        /// <summary>
        /// Connection string.
        /// </summary>
        [DataMember(Order = 11, Name = "DatabaseConnectionString")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin, ViewBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = true, Label = "Connection string", HelpText = "Database connection string. \nExample: Data Source=[SERVER_NAME];Initial Catalog=[DATABASE_NAME];Persist Security Info=True;User ID=[USER];Password=[PASS]")]
        public ConnectionString ConnectionString { get; set; }
        /// <summary>
        /// Execute sql query.
        /// </summary>
        [DataMember(Order = 12, Name = "ExecuteQuery")]
        [JsonConfEditor(IsRequired = false, Label = "Query", HelpText = "SQL query to be executed.")]
        public SqlQueryConfiguration ExecuteQuery { get; set; }
        /// <summary>
        /// Rollback sql query (executed in case of an error when the error handling behaviour is set to 'Stop').
        /// </summary>
        [DataMember(Order = 13, Name = "RollbackQuery")]
        [JsonConfEditor(IsRequired = false, Label = "Rollback query on transaction stop", HelpText = "Rollback SQL query to be executed in case of an error. NOTE: Rollback query will only be executed if ErrorHandlingBehaviour is set to Stop.")]
        public SqlQueryConfiguration RollbackSqlQuery { get; set; }
    }
}
