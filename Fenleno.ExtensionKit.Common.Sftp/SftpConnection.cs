/*
 * Opens and owns one SftpClient, which FileOperations instances borrow. The connection is live as
 * soon as construction succeeds and closes on Dispose.
 */
using NLog;
using Renci.SshNet;
using System;

namespace Fenleno.ExtensionKit.Common.Sftp
{
    public class SftpConnection : IDisposable
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public readonly SftpClient Client;

        public SftpConnection(string host, int port, string username, string password)
        {
            try
            {
                Client = new SftpClient(host, port, username, password);

                // Connecting in the constructor means a bad host or bad credentials throw here.
                // The error is wrapped with the host and user but not the password.
                Client.Connect();

                _logger.Info("Connected to SFTP server {SftpServer} on port {SftpPort} as user {SftpUser}", host, port, username);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error connecting to SFTP server {host} as user {username}.", ex);
            }
        }

        public SftpClient GetClient() => Client;

        public void Dispose() => Client?.Dispose();
    }
}
