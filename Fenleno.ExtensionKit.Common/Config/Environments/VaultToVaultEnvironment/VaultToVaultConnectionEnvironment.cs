/*
 * Names a vault connection with a required alias; both fields must be filled in the configuration
 * editor, and they serialize under the names Alias and Connection.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.VaultToVault.Vault;

namespace Fenleno.ExtensionKit.Common.Config.Environments.VaultToVaultEnvironment
{
    [DataContract]
    public class VaultToVaultConnectionEnvironment
    {
        [DataMember(Order = 0, Name = "Alias")]
        [JsonConfEditor(Label = "Alias", IsRequired = true)]
        public string Alias { get; set; }

        [DataMember(Order = 1, Name = "Connection")]
        [JsonConfEditor(Label = "Vault connection", IsRequired = true)]
        public VaultConnection Connection { get; set; }
    }
}
