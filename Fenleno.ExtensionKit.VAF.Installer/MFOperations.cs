namespace Fenleno.ExtensionKit.VAF.Installer
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using Fenleno.ExtensionKit.VAF.Installer.Models;
    using MFilesAPI;

    /// <summary>
    /// The installer's calls to the M-Files server, run by the form's background workers.
    /// </summary>
    public static class MFOperations
    {
        /// <summary>
        /// The Extension Kit application's guid (the same as AdditionalApplications.ExtensionKitGuid in Fenleno.ExtensionKit.Common).
        /// </summary>
        public const string ExtensionKitGuid = "0c5ecf2d-7f21-4009-8270-bd5f3e3c8d51";

        /// <summary>
        /// Connects to the server with an administrative connection; throws when the connection fails.
        /// </summary>
        public static MFilesServerApplication Connect(ServerConnInfo info, BackgroundWorker worker, DoWorkEventArgs e)
        {
            var server = new MFilesServerApplication();
            server.ConnectAdministrativeEx(
                null, info.AuthType, info.UserName, info.Password, info.Domain, null,
                info.Protocol, info.ServerName, info.Port, info.EncryptedConnection, "");
            return server;
        }

        /// <summary>
        /// The Extension Kit application installed in the vault, or null when none is.
        /// </summary>
        public static CustomApplication GetApplication(VaultConnInfo info, BackgroundWorker worker, DoWorkEventArgs e)
        {
            var server = Connect(info, worker, e);
            if (worker?.CancellationPending == true)
            {
                e.Cancel = true;
                return null;
            }

            return FindApplication(server, info.VaultName);
        }

        /// <summary>
        /// Installs the application file into the vault and returns the Extension Kit application then installed.
        /// </summary>
        public static CustomApplication InstallApplication(AppInstallInfo info, BackgroundWorker worker, DoWorkEventArgs e)
        {
            var server = Connect(info, worker, e);
            if (worker?.CancellationPending == true)
            {
                e.Cancel = true;
                return null;
            }

            var vault = server.GetOnlineVaults().GetVaultByName(info.VaultName);
            server.GetCustomApplicationManagementOperations(vault.GUID).InstallCustomApplication(info.AppPath);
            return FindApplication(server, info.VaultName);
        }

        private static CustomApplication FindApplication(MFilesServerApplication server, string vaultName)
        {
            var vault = server.GetOnlineVaults().GetVaultByName(vaultName);
            return server.GetCustomApplicationManagementOperations(vault.GUID)
                .GetCustomApplications()
                .Cast<CustomApplication>()
                .FirstOrDefault(a => string.Equals(a.ID.Trim('{', '}'), ExtensionKitGuid, StringComparison.OrdinalIgnoreCase));
        }
    }
}
