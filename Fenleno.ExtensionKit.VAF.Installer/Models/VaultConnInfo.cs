namespace Fenleno.ExtensionKit.VAF.Installer.Models
{
    using MFilesAPI;

    /// <summary>
    /// The connection settings and the name of the chosen vault.
    /// </summary>
    public class VaultConnInfo : ServerConnInfo
    {
        public VaultConnInfo(MFAuthType authType, string userName, string password, string domain,
            string protocol, string serverName, string port, bool encryptedConnection, string vaultName)
            : base(authType, userName, password, domain, protocol, serverName, port, encryptedConnection)
        {
            this.VaultName = vaultName;
        }

        public string VaultName { get; }
    }
}
