/*
 * Names a database connection string with a required alias, and serializes both under fixed member
 * names.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Sql.Config;

namespace Fenleno.ExtensionKit.Common.Config.Environments.SqlSettingsEnvironment
{
    [DataContract]
    public class SqlSettingsEnvironment
    {
        [DataMember(Order = 0, Name = "Alias")]
        [JsonConfEditor(Label = "Alias", IsRequired = true)]
        public string Alias { get; set; }

        /// <summary>
        /// Only system administrators may change the connection string, while vault administrators
        /// may view it.
        /// </summary>
        [Security(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin, ViewBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [DataMember(Order = 1, Name = "DatabaseConnectionString")]
        [JsonConfEditor(Label = "Connection string", IsRequired = true)]
        public ConnectionString ConnectionString { get; set; }
    }
}
