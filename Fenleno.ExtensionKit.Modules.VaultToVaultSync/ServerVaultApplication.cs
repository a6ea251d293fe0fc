using System;
using MFilesAPI;
using Vault = Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Vault;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync
{
    /// <summary>
    /// Login to a <see cref="MFilesServerApplication"/> and open a <see cref="Vault"/> on it.
    /// </summary>
    public class ServerVaultApplication
    {
        /// <summary>
        /// The <see cref="MFilesAPI.Vault"/> opened with this application.
        /// </summary>
        public MFilesAPI.Vault Vault { get; private set; }

        /// <summary>
        /// Initialize the <see cref="MFilesAPI.Vault"/> instanced with this class.
        /// </summary>
        /// <param name="loginType">The login type.</param>
        /// <param name="vaultName">The vault to login to.</param>
        /// <param name="username">The vault login username.</param>
        /// <param name="password">The vault password.</param>
        /// <param name="domain">The active directory domain, if using active directory user account login.</param>
        /// <param name="protocolSequence">The communication protocol sequence.</param>
        /// <param name="networkAddress">The hostname, or IP to the vault.</param>
        /// <param name="endpoint">The endpoint / port number.</param>
        /// <param name="encryptedConnection">True to use encrypted connection.</param>
        /// <param name="localComputerName">The local computer name.</param>
        /// <exception cref="Exception">
        /// An exception of type <see cref="Exception"/> gets thrown when;
        /// <list type="bullet">
        /// <item>Server does not exist with specified connection constraint.</item>
        /// <item>Unable to find vault by name <paramref name="vaultName"/>.</item>
        /// <item>Login credentials unable to login to vault.</item>
        /// </list>
        /// </exception>
        public ServerVaultApplication(Vault.LoginType loginType, string vaultName, string username, string password,
            string domain = null, string protocolSequence = "ncacn_ip_tcp", string networkAddress = "localhost",
            string endpoint = "2266", bool encryptedConnection = false, string localComputerName = "")
        {
            // Logs in at construction, so any failure to connect, find the vault or authenticate
            // is thrown here and no instance exists without a vault.
            Login(loginType, vaultName, username, password, domain, protocolSequence, networkAddress, endpoint,
                encryptedConnection, localComputerName);
        }

        /// <summary>
        /// Configuration based connection where the configuration utilize a <see cref="MFilesAPI.Vault"/> object.
        /// </summary>
        /// <param name="vault">The vault</param>
        /// <exception cref="ArgumentNullException"></exception>
        public ServerVaultApplication(MFilesAPI.Vault vault)
        {
            // A null vault is rejected so that Vault is never null after either constructor.
            Vault = vault ?? throw new ArgumentNullException(nameof(vault), "Vault not set.");
        }

        /// <summary>
        /// Login to <see cref="MFilesServerApplication"/> and open vault.
        /// </summary>
        /// <param name="loginType">The login type.</param>
        /// <param name="vaultName">The vault to login to.</param>
        /// <param name="username">The vault login username.</param>
        /// <param name="password">The vault password.</param>
        /// <param name="domain">The active directory domain, if using active directory user account login.</param>
        /// <param name="protocolSequence">The communication protocol sequence.</param>
        /// <param name="networkAddress">The hostname, or IP to the vault.</param>
        /// <param name="endpoint">The endpoint / port number.</param>
        /// <param name="encryptedConnection">True to use encrypted connection.</param>
        /// <param name="localComputerName">The local computer name.</param>
        /// <exception cref="Exception">
        /// An exception of type <see cref="Exception"/> gets thrown when;
        /// <list type="bullet">
        /// <item>Server does not exist with specified connection constraint.</item>
        /// <item>Unable to find vault by name <paramref name="vaultName"/>.</item>
        /// <item>Login credentials unable to login to vault.</item>
        /// </list>
        /// </exception>
        protected void Login(Vault.LoginType loginType, string vaultName, string username,
            string password, string domain, string protocolSequence, string networkAddress,
            string endpoint, bool encryptedConnection, string localComputerName)
        {
            // The auth type is resolved first because it decides how ConnectEx3 treats the
            // username, password and domain.
            var authType = GetAuthType(loginType, username);

            var serverApp = GetServerApp(username, password, domain, protocolSequence, networkAddress, endpoint,
                encryptedConnection, localComputerName, authType);

            // GetServerApp is virtual and may return null. In that case, or if the vault list is
            // null, this ends in the "not found" exception rather than a NullReferenceException.
            var vault = serverApp?.GetVaults()?.GetVaultByName(vaultName);
            if (vault == null)
            {
                throw new Exception($"Unable to find vault by name '{vaultName}'.");
            }

            // Vault is assigned only after LogIn succeeds, so a failed login leaves the property
            // unset.
            Vault = vault.LogIn();
        }
        /// <summary>
        /// Create connection to a <see cref="MFilesServerApplication"/>.
        /// </summary>
        /// <param name="username">The vault login username.</param>
        /// <param name="password">The vault password.</param>
        /// <param name="domain">The active directory domain, if using active directory user account login.</param>
        /// <param name="protocolSequence">The communication protocol sequence.</param>
        /// <param name="networkAddress">The hostname, or IP to the vault.</param>
        /// <param name="endpoint">The endpoint / port number.</param>
        /// <param name="encryptedConnection">True to use encrypted connection.</param>
        /// <param name="localComputerName">The local computer name.</param>
        /// <param name="authType">The authentication type.</param>
        /// <returns></returns>
        protected virtual MFilesServerApplication GetServerApp(string username, string password, string domain,
            string protocolSequence, string networkAddress, string endpoint, bool encryptedConnection,
            string localComputerName, MFAuthType authType)
        {
            var serverApp = new MFilesServerApplicationClass();
            // The arguments are positional and must keep this order. Type.Missing leaves that
            // parameter at the COM default.
            serverApp.ConnectEx3(
                null,
                authType,
                username,
                password,
                domain,
                Type.Missing,
                protocolSequence,
                networkAddress,
                endpoint,
                encryptedConnection,
                localComputerName
            );

            return serverApp;
        }

        /// <summary>
        /// Maps the configured login type to an M-Files auth type. Any login type other than
        /// Windows or MFiles stays MFAuthTypeUnknown; nothing is thrown here.
        /// </summary>
        private static MFAuthType GetAuthType(Vault.LoginType loginType, string username)
        {
            var authType = MFAuthType.MFAuthTypeUnknown;
            switch (loginType)
            {
                case Config.Vault.LoginType.Windows:
                    // A null username means the process's logged-on Windows account is used. Any
                    // non-null username selects a specific Windows user.
                    authType = username == null ? MFAuthType.MFAuthTypeLoggedOnWindowsUser : MFAuthType.MFAuthTypeSpecificWindowsUser;
                    break;
                case Config.Vault.LoginType.MFiles:
                    authType = MFAuthType.MFAuthTypeSpecificMFilesUser;
                    break;
            }
            return authType;
        }
    }
}
