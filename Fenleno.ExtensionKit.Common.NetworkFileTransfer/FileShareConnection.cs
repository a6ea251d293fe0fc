using System;
using NLog;

namespace Fenleno.ExtensionKit.Common.NetworkFileTransfer
{
    /// <summary>
    /// Connection to a network file system.
    /// </summary>
    public class FileShareConnection : IDisposable
    {
        //------------------------------------------------------------------------------
        // Public members

        /// <summary>
        /// Path to the network file share server.
        /// </summary>
        public readonly string Path;

        /// <summary>
        /// Domain name for authentication.
        /// </summary>
        public readonly string Domain;

        /// <summary>
        /// User name for authentication.
        /// </summary>
        public readonly string Username;

        /// <summary>
        /// User password for authentication.
        /// </summary>
        public readonly string Password;

        //------------------------------------------------------------------------------

        /// <summary>
        /// Creates a new authenticated network file share connection.
        /// </summary>
        /// <param name="path">Network file share path.</param>
        /// <param name="domain">Authentication domain.</param>
        /// <param name="username">Authentication username.</param>
        /// <param name="password">Authentication password.</param>
        public FileShareConnection(string path, string domain, string username, string password)
        {
            try
            {
                // The fields are set before the test connection, but if that connection fails the
                // constructor throws, so the caller never gets the instance.
                Path = path;
                Domain = domain;
                Username = username;
                Password = password;

                // This session only checks the credentials and is closed at once; each operation
                // later opens its own.
                using (NetworkShareAccesser.Access(path, domain, username, password))
                {
                    // Only the domain and user name are logged, never the password.
                    _logger.Info("Connected to network file system as user {FileSystemUser}", domain + "\\" + username);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error connecting to network file system as user {domain}\\{username}.", e);
            }
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Creates a new passwordless network file share connection.
        /// </summary>
        /// <param name="path">Network file share path.</param>
        public FileShareConnection(string path)
        {
            try
            {
                // Domain, Username and Password stay null, so later sessions pass a null user and
                // null password and sign in with the current process's credentials.
                Path = path;
            }
            catch (Exception e)
            {
                throw new Exception("Error connecting to network file system.", e);
            }
        }

        /// <summary>
        /// Nothing to release: every operation opens and closes its own share session.
        /// </summary>
        public void Dispose() { }

        //------------------------------------------------------------------------------
        // Private members

        /// <summary>
        /// Custom logger for the class FileShareConnection.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        //------------------------------------------------------------------------------
    }
}
