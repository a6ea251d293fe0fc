/*
 * Configures an SQL query whose result set is used to fill object properties, adding a connection
 * source and a query to the settings of IntegrationResultPropertyExt. The connection is given
 * either as an inline connection string or as an alias chosen from environment settings. The
 * editor switches between those two fields by the SqlConnectionSource value, so exactly one of
 * them is visible at a time.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using SqlSettingsEnvironment = Fenleno.ExtensionKit.Common.Config.Environments.SqlSettingsEnvironment;

using Fenleno.ExtensionKit.Common.Helpers;
using SettingSource = Fenleno.ExtensionKit.Common.Config.SettingSource;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    [DataContract]
    public class AutoPropertiesSqlSettings : IntegrationResultPropertyExt, ISqlConnectionSourceSettings

    {
        /// <summary>
        /// Three members share Order = 11, and DataContract serialization writes members of equal
        /// order in alphabetical order of their data member names.
        /// </summary>
        [DataMember(Order = 11, Name = "SqlConnectionSource")]
        [JsonConfEditor(Label = "Connection string source", DefaultValue = SettingSource.FromRule)]
        public SettingSource SqlSettingsSource { get; set; }

        /// <summary>
        /// Shown only when the source is FromEnvironment. The choices come from
        /// SqlSettingsEnvironment.SqlSettingsOptions, and the selection is kept as a plain string.
        /// </summary>
        [DataMember(Order = 11, Name = "SqlSettingsAlias")]
        [JsonConfEditor(Label = "Connection string alias", IsRequired = false, TypeEditor = "options", Hidden = true, ShowWhen = ".parent._children{ .key == 'SqlConnectionSource' && .value == 'FromEnvironment' }")]
        [ValueOptions(typeof(SqlSettingsEnvironment.SqlSettingsOptions))]
        public string SqlSettingsAlias { get; set; }

        /// <summary>
        /// Hidden exactly when the alias field is shown, so the two ways of giving a connection
        /// never appear together in the editor.
        /// </summary>
        [DataMember(Order = 11, Name = "DatabaseConnectionString")]
        [JsonConfEditor(IsRequired = true, Label = "Connection string", HelpText = "Database connection string. \nExample: Data Source=[SERVER_NAME];Initial Catalog=[DATABASE_NAME];Persist Security Info=True;User ID=[USER];Password=[PASS]", Hidden = false, HideWhen = ".parent._children{ .key == 'SqlConnectionSource' && .value == 'FromEnvironment' }")]
        public ConnectionString ConnectionString { get; set; }

        /// <summary>
        /// Optional, so this may be null in a saved configuration.
        /// </summary>
        [DataMember(Order = 12, Name = "ExecuteQuery")]
        [JsonConfEditor(IsRequired = false, Label = "Query", HelpText = "SQL query to be executed.")]
        public SqlQueryConfiguration ExecuteQuery { get; set; }
    }
}
