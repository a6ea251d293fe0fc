/*
 * Carries what one installation needs. The server login and the chosen vault pass up through
 * VaultConnInfo and ServerConnInfo, and the application file's path, file name and version are
 * added here; all are fixed at construction.
 */
namespace Fenleno.ExtensionKit.VAF.Installer.Models
{
    using MFilesAPI;

    /// <summary>
    /// The chosen vault and the application file to install into it.
    /// </summary>
    public class AppInstallInfo : VaultConnInfo
    {
        public AppInstallInfo(MFAuthType authType, string userName, string password, string domain,
            string protocol, string serverName, string port, bool encryptedConnection, string vaultName,
            string appPath, string appFileName, string appVersion)
            : base(authType, userName, password, domain, protocol, serverName, port, encryptedConnection, vaultName)
        {
            this.AppPath = appPath;
            this.AppFileName = appFileName;
            this.AppVersion = appVersion;
        }

        /// <summary>
        /// InstallApplication connects with the inherited settings, finds the vault by VaultName
        /// and passes this path to the server's custom application install call.
        /// </summary>
        public string AppPath { get; }
        public string AppFileName { get; }
        public string AppVersion { get; }
    }
}
