/*
 * Holds the login and server address that Connect passes to ConnectAdministrativeEx. Every value
 * is set once in the constructor and is read-only afterwards; VaultConnInfo and AppInstallInfo
 * extend it.
 */
namespace Fenleno.ExtensionKit.VAF.Installer.Models
{
    using MFilesAPI;

    /// <summary>
    /// The connection settings from the form: login and server address.
    /// </summary>
    public class ServerConnInfo
    {
        public ServerConnInfo(MFAuthType authType, string userName, string password, string domain,
            string protocol, string serverName, string port, bool encryptedConnection)
        {
            this.AuthType = authType;
            this.UserName = userName;
            this.Password = password;
            this.Domain = domain;
            this.Protocol = protocol;
            this.ServerName = serverName;
            this.Port = port;
            this.EncryptedConnection = encryptedConnection;
        }

        public MFAuthType AuthType { get; }
        public string UserName { get; }
        public string Password { get; }
        public string Domain { get; }
        public string Protocol { get; }
        public string ServerName { get; }
        /// <summary>
        /// The port stays a string because Connect passes it to ConnectAdministrativeEx as it is,
        /// together with Protocol and ServerName.
        /// </summary>
        public string Port { get; }
        public bool EncryptedConnection { get; }
    }
}
