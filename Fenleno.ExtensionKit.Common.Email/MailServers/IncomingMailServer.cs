/*
 * Holds the settings for watching one mailbox for delivery notifications and owns at most one
 * DeliveryNotificationsListener at a time. The constructor copies host, port and security from the
 * listener section of the mail server config. It takes each credential from either the SMTP-level
 * fields or the listener's own fields, depending on UseCredentialsFromSmtpServer. Start builds a
 * listener from the vault and this object and awaits its ListenAsync, while Stop and Dispose
 * forward to whichever listener exists. The status queries report false while no listener has been
 * created.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using MFiles.VAF.AppTasks;
using MFilesAPI;
using NLog;
using MailKit.Security;
using Fenleno.ExtensionKit.Common.Email.DeliveryNotifications;
using Fenleno.ExtensionKit.Common.Email.Config;

namespace Fenleno.ExtensionKit.Common.Email.MailServers
{
    /// <summary>
    /// Represents an incoming mail server (inbox).
    /// </summary>
    public sealed class IncomingMailServer : MailServerBase, IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null until the first Start, and replaced by a new instance whenever Start runs after the
        /// previous listener has stopped.
        /// </summary>
        private DeliveryNotificationsListener _deliveryNotificationsListener;
        private readonly TaskManager _taskManager;

        public TaskManager TaskManager
        {
            get { return _taskManager; }
        }

        /// <summary>
        /// Number of past messages to check upon establishing a connection.
        /// </summary>
        public int PastMessagedToCheckOnConnect { get; set; }

        public string EmailAddress { get; set; }

        public readonly string NvsNamespace;

        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string TenantId { get; set; }
        public string Scope { get; set; }
        public AuthenticationType AuthType { get; set; }
        public IncomingMailServer(TaskManager taskManager, MailServerConfig config, String nvsNamespace)
        {
            _taskManager = taskManager;
            Host = config.DeliveryNotificationsListener.Host;
            Port = config.DeliveryNotificationsListener.Port;
            // Casts the configured value straight to the Security enum; a value outside its
            // members is not rejected here, but SecurityToSecureSocketOptions later throws
            // ArgumentOutOfRangeException for it.
            Security = (Security)config.DeliveryNotificationsListener.Security;

            PastMessagedToCheckOnConnect = config.DeliveryNotificationsListener.PastMessagedToCheckOnConnect;
            EmailAddress = config.From;
            NvsNamespace = nvsNamespace;

            // One flag picks the source for all seven credential values together, so the inbox
            // never mixes SMTP credentials with listener credentials.
            UserName = config.DeliveryNotificationsListener.UseCredentialsFromSmtpServer
                    ? config.Username
                    : config.DeliveryNotificationsListener.Username;
            Password = config.DeliveryNotificationsListener.UseCredentialsFromSmtpServer
                    ? config.Password
                    : config.DeliveryNotificationsListener.Password;
            ClientId = config.DeliveryNotificationsListener.UseCredentialsFromSmtpServer
                    ? config.ClientId
                    : config.DeliveryNotificationsListener.ClientId;
            ClientSecret = config.DeliveryNotificationsListener.UseCredentialsFromSmtpServer
                    ? config.ClientSecret
                    : config.DeliveryNotificationsListener.ClientSecret;
            TenantId = config.DeliveryNotificationsListener.UseCredentialsFromSmtpServer
                    ? config.TenantId
                    : config.DeliveryNotificationsListener.TenantId;
            Scope = config.DeliveryNotificationsListener.UseCredentialsFromSmtpServer
                    ? config.Scope
                    : config.DeliveryNotificationsListener.Scope;
            AuthType = config.DeliveryNotificationsListener.UseCredentialsFromSmtpServer
                    ? config.AuthType
                    : config.DeliveryNotificationsListener.AuthType;
        }

        public bool IsConnected()
        {
            return _deliveryNotificationsListener?.IsConnected() ?? false;
        }

        public bool IsAuthenticated()
        {
            return _deliveryNotificationsListener?.IsAuthenticated() ?? false;
        }

        public bool IsStopped()
        {
            // Before any Start this returns false even though nothing is running, which is why
            // Start and Stop also test for null.
            return _deliveryNotificationsListener?.IsStopped() ?? false;
        }

        public async Task Start(Vault vault)
        {
            // For example, a second Start while the first listener is still running does nothing,
            // but a Start after Stop creates a fresh listener.
            if (_deliveryNotificationsListener == null || _deliveryNotificationsListener.IsStopped())
            {
                _logger.Info("Connecting to inbox {EmailAddress} on server {Host}.",
                    EmailAddress, Host);

                // The field is set before awaiting, so IsConnected, Stop and Dispose can reach the
                // listener while ListenAsync is still in progress.
                _deliveryNotificationsListener = new DeliveryNotificationsListener(vault, this);
                await _deliveryNotificationsListener.ListenAsync();
            }
        }

        public void Stop()
        {
            // Returns silently when the listener was never started or has already stopped, so
            // repeated calls log only once.
            if (_deliveryNotificationsListener == null || _deliveryNotificationsListener.IsStopped())
            {
                return;
            }

            _logger.Info("Disconnecting from inbox {EmailAddress} on server {Host}.",
                EmailAddress, Host);

            _deliveryNotificationsListener.Stop();
        }

        public void Dispose()
        {
            // Before the first Start there is nothing to release.
            if (_deliveryNotificationsListener == null)
            {
                return;
            }

            _deliveryNotificationsListener.Dispose();
        }
    }
}
