/*
 * Holds what a rule needs to run an SQL statement: where placeholder and dynamic parameter values
 * are taken from, where the connection comes from, the query to execute and an optional rollback
 * query. The connection is either an inline ConnectionString or an alias resolved through
 * environment settings, and the editor shows only the field that matches SqlConnectionSource. Both
 * queries are SqlQueryConfiguration instances, so each can be a plain query or a stored procedure
 * with its own parameters.
 */
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using SqlSettingsEnvironment = Fenleno.ExtensionKit.Common.Config.Environments.SqlSettingsEnvironment;

using Fenleno.ExtensionKit.Common.Helpers;
using MFCommon = MFiles.VAF.Common;
using SettingSource = Fenleno.ExtensionKit.Common.Config.SettingSource;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    [DataContract]
    public class SqlSettings : ISqlConnectionSourceSettings

    {
        /// <summary>
        /// Virtual, so a derived settings class can override this member.
        /// </summary>
        [DataMember(Order = 10, Name = "ValueFrom")]
        [JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = ValueFromExt.Source, HelpText = "Whether to resolve placeholder expressions and dynamic parameter values from trigger source, from vault search in this rule or from explicitly specified vault search from 'Set properties on' configuration.")]
        public virtual ValueFromExt ValueFrom { get; set; }

        /// <summary>
        /// Shares Order = 11 with the alias and the connection string, and members of equal order
        /// are serialized in alphabetical order of their data member names.
        /// </summary>
        [DataMember(Order = 11, Name = "SqlConnectionSource")]
        [JsonConfEditor(Label = "Connection string source", DefaultValue = SettingSource.FromRule)]
        public SettingSource SqlSettingsSource { get; set; }

        [DataMember(Order = 11, Name = "SqlSettingsAlias")]
        [JsonConfEditor(Label = "Connection string alias", IsRequired = false, TypeEditor = "options", Hidden = true, ShowWhen = ".parent._children{ .key == 'SqlConnectionSource' && .value == 'FromEnvironment' }")]
        [ValueOptions(typeof(SqlSettingsEnvironment.SqlSettingsOptions))]
        public string SqlSettingsAlias { get; set; }

        /// <summary>
        /// Both viewing and changing this connection string require vault administrator level,
        /// whereas the matching member in AutoPropertiesSqlSettings has no such attribute.
        /// </summary>
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin, ViewBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [DataMember(Order = 11, Name = "DatabaseConnectionString")]
        [JsonConfEditor(IsRequired = true, Label = "Connection string", HelpText = "Database connection string. \nExample: Data Source=[SERVER_NAME];Initial Catalog=[DATABASE_NAME];Persist Security Info=True;User ID=[USER];Password=[PASS]", Hidden = false, HideWhen = ".parent._children{ .key == 'SqlConnectionSource' && .value == 'FromEnvironment' }")]
        public ConnectionString ConnectionString { get; set; }

        [DataMember(Order = 12, Name = "ExecuteQuery")]
        [JsonConfEditor(IsRequired = false, Label = "Query", HelpText = "SQL query to be executed.")]
        public SqlQueryConfiguration ExecuteQuery { get; set; }

        /// <summary>
        /// A separate SqlQueryConfiguration from ExecuteQuery, so the rollback has its own query
        /// type, text, parameters and timeout.
        /// </summary>
        [DataMember(Order = 13, Name = "RollbackQuery")]
        [JsonConfEditor(IsRequired = false, Label = "Rollback query on transaction stop", HelpText = "Rollback SQL query to be executed in case of an error. NOTE: Rollback query will only be executed if ErrorHandlingBehaviour is set to Stop. \nNOTE: If configuring rollback for the first time, a vault restart is required for the rollback event handler to be registered.")]
        public SqlQueryConfiguration RollbackSqlQuery { get; set; }
    }
}
