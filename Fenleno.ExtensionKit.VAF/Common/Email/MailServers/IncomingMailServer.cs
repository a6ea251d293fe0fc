using MFilesAPI;
using Serilog;
using Fenleno.ExtensionKit.VAF.Common.Email.DeliveryNotifications;
using System;
using System.Threading.Tasks;
using Config = Fenleno.ExtensionKit.VAF.Config;

namespace Fenleno.ExtensionKit.VAF.Common.Email.MailServers
{
    /// <summary>
    /// Represents an Incoming Mail Server that can connect to any installed mailbox
    /// </summary>
    public sealed class IncomingMailServer : MailServerBase, IDisposable
    {
        #region Private fields
        private DeliveryNotificationsListener _deliveryNotificationsListener;
        #endregion

        #region Public properties
        /// <summary>
        /// The number of past messages to check for unread notifications each time the server connects to the mail server
        /// </summary>
        public int PastMessagedToCheckOnConnect { get; set; }

        /// <summary>
        /// The email address of the mailbox being checked
        /// </summary>
        public string EmailAddress { get; set; }
        #endregion

        #region Constructors
        public IncomingMailServer(Config.Email.MailServerConfig config)
        {
            // Host, port and security always come from the listener settings, while the
            // credentials can be shared with the SMTP server.
            Host = config.DeliveryNotificationsListener.Host;
            Port = config.DeliveryNotificationsListener.Port;
            UserName = config.DeliveryNotificationsListener.UseCredentialsFromSmtpServer ? config.Username : config.DeliveryNotificationsListener.Username;
            Password = config.DeliveryNotificationsListener.UseCredentialsFromSmtpServer ? config.Password : config.DeliveryNotificationsListener.Password;
            // The mailbox address is the sender address, because delivery notifications are
            // returned to the address that sent the message.
            EmailAddress = config.From;
            PastMessagedToCheckOnConnect = config.DeliveryNotificationsListener.PastMessagedToCheckOnConnect;
            Security = config.DeliveryNotificationsListener.Security;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Checks whether the <see cref="DeliveryNotificationsListener" /> is connected to the Mail Server
        /// </summary>
        /// <returns>True if connected to the server</returns>
        public bool IsConnected()
        {
            // Before Start has been called, the server reports itself as not connected.
            return _deliveryNotificationsListener?.IsConnected() ?? false;
        }

        /// <summary>
        /// Checks whether the <see cref="DeliveryNotificationsListener" /> is authenticated to the Mail Server
        /// </summary>
        /// <returns>True if authenticated on the server</returns>
        public bool IsAuthenticated()
        {
            return _deliveryNotificationsListener?.IsAuthenticated() ?? false;
        }

        /// <summary>
        /// Checks whether the <see cref="DeliveryNotificationsListener" /> stopped connecting to the Mail Server
        /// </summary>
        /// <returns>True if is disconnected from the server</returns>
        public bool IsStopped()
        {
            // With no listener yet created, this returns false, so a server that was never started
            // does not report itself as stopped.
            return _deliveryNotificationsListener?.IsStopped() ?? false;
        }

        /// <summary>
        /// Triggers the Delivery Notifications Listener to connect, and listen for notification messages.
        /// </summary>
        /// <param name="vault">Vault instance required to persist message sent data</param>
        /// <returns>Task that can be awaited</returns>
        public async Task Start(Vault vault)
        {
            // A listener that exists and is running is left alone, so calling Start again does not
            // open a second connection. A null or stopped listener is replaced.
            if (_deliveryNotificationsListener?.IsStopped() == false)
                return;

            Log.Information("Connecting to inbox {EmailAddress} on server {Host}.", EmailAddress, Host);
            
            // A fresh listener is created on each start, so any earlier stopped listener is simply
            // replaced here.
            _deliveryNotificationsListener = new DeliveryNotificationsListener(vault, this);
            // The returned task lasts as long as the listener keeps listening, so awaiting it can
            // block until the listener stops.
            await _deliveryNotificationsListener.ListenAsync();
        }

        /// <summary>
        /// Stops the connection to the Mail Server cleanly
        /// </summary>
        public void Stop()
        {
            // This returns when there is no listener or it is already stopped, so Stop can be
            // called safely before Start or more than once.
            if (_deliveryNotificationsListener?.IsStopped() != false)
                return;
                
            Log.Information("Disconnecting from inbox {EmailAddress} on server {Host}.", EmailAddress, Host);
            _deliveryNotificationsListener.Stop();
        }

        /// <summary>
        /// Cleanly disposes of all resources
        /// </summary>
        public void Dispose()
        {
            // A server that was never started has no listener, so Dispose does nothing in that
            // case.
            _deliveryNotificationsListener?.Dispose();
        }
        #endregion
    }
}
