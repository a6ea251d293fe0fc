using System;
using System.Security.Authentication;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Polly;
using Fenleno.ExtensionKit.Common.Email.Config;
using Microsoft.Identity.Client;

namespace Fenleno.ExtensionKit.Common.Email.MailServers
{
    /// <summary>
    /// Represents an outgoing mail server: SMTP or other delivery.
    /// </summary>
    public class OutgoingMailServer : MailServerBase
    {
        /// <summary>
        /// An address that will be used in HELO or EHLO.
        /// </summary>
        public string LocalDomain { get; set; }

        /// <summary>
        /// The address that appears on FROM-field of each delivered e-mail message.
        /// </summary>
        /// <remarks>
        /// If you are using Office365 OAuth you have to enter the email address.
        /// </remarks>
        public string From { get; set; }

        /// <summary>
        /// Get or setss the Azure App registration Client ID. 
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or setss the Azure App registration Client Secret. 
        /// </summary>
        public string ClientSecret { get; set; }

        /// <summary>
        /// Gets or sets the Azure App registration Tenant ID. 
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// Gets or sets the scope used for Azure OAuth2.0
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// Get o set the AuthenticationType
        /// </summary>
        public AuthenticationType AuthType { get; set; }

        /// <summary>
        /// Member variable for the NLog logger.
        /// </summary>
        private static readonly NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Initializes a new instance of the <see cref="OutgoingMailServer"/> class without configurations.
        /// </summary>
        public OutgoingMailServer() : base()
        {
            Host = null;
            Port = 0;
            UserName = null;
            From = null;
            ClientId = null;
            ClientSecret = null;
            TenantId = null;
            Scope = null;
            // A parameterless instance defaults to OAuth, so an unconfigured object takes the
            // token path and needs ClientId, ClientSecret, TenantId and Scope.
            AuthType = AuthenticationType.Office365OAuth;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutgoingMailServer"/> class.
        /// </summary>
        /// <param name="config">Outgoing mail server configuration.</param>
        public OutgoingMailServer(OutgoingMailServerConfig config)
        {
            // The configuration is copied field by field. Later changes to config do not affect
            // this instance.
            if (config == null) throw new ArgumentNullException(nameof(config), "Outgoing mail server not configured.");

            Host = config.Host;
            Port = config.Port;
            UserName = config.Username;
            Password = config.Password;
            Security = config.Security;
            LocalDomain = config.LocalDomain;
            From = config.From;
            ClientId = config.ClientId;
            ClientSecret = config.ClientSecret;
            Scope = config.Scope;
            AuthType = config.AuthType;
            TenantId = config.TenantId;
        }

        /// <summary>
        /// Sends HTML e-mail message with textual alternative.
        /// </summary>
        /// <param name="message">A message.</param>
        /// <param name="deliveryNotification">If set to <c>true</c> request delivery notification.</param>
        /// <returns>The Message-ID of the e-mail.</returns>
        public string Send(EmailMessage message, bool deliveryNotification = false)
        {
            try
            {
                //http://polly.readthedocs.io/en/latest/
                return Policy
                    .Handle<System.Security.Authentication.AuthenticationException>()
                    .WaitAndRetry(2, retryAttempt => TimeSpan.FromSeconds(10 * retryAttempt))
                    .Execute(() => SendRetry(message, deliveryNotification)
                    );
            }
            catch (Exception ex)
            {
                // Every failure is rewrapped with the subject for context; the original error is
                // kept as InnerException. A null message produces an empty subject here instead of
                // a second exception.
                throw new Exception("Error sending email '" + message?.Subject + "'.", ex);
            }
        }

        /// <summary>
        /// Sends HTML e-mail message with textual alternative.
        /// </summary>
        /// <param name="message">A message.</param>
        /// <param name="deliveryNotification">If set to <c>true</c> request delivery notification.</param>
        /// <returns>The Message-ID of the e-mail.</returns>
        private string SendRetry(EmailMessage message, bool deliveryNotification)
        {
            if (string.IsNullOrWhiteSpace(From))
            {
                // This is checked first so that a missing sender fails fast, but it still happens
                // inside the retry policy. The exception is not an AuthenticationException, so it
                // is not retried.
                throw new Exception("From field is empty");
            }

            var email = new MimeMessage();
            // From must parse as a mailbox; a malformed value makes MailboxAddress.Parse throw
            // here, ahead of any network work.
            email.Sender = MailboxAddress.Parse(From);

            // The same address is used for Sender, From and Return-Path, so replies and bounces
            // all go back to the configured From.
            email.From?.Add(email.Sender);

            // A null recipient set is treated as empty rather than failing. With no To, Cc or Bcc
            // at all, the failure is left to the SMTP client at send time.
            foreach (var addr in message.To ?? new System.Collections.Generic.HashSet<string>())
            {
                // The first invalid address aborts the whole message before any connection is
                // made.
                email.To.Add(ToEmailAddress(addr, nameof(message.To)));
            }

            foreach (var addr in message.CC ?? new System.Collections.Generic.HashSet<string>())
            {
                email.Cc.Add(ToEmailAddress(addr, nameof(message.CC)));
            }

            foreach (var addr in message.BCC ?? new System.Collections.Generic.HashSet<string>())
            {
                email.Bcc.Add(ToEmailAddress(addr, nameof(message.BCC)));
            }

            email.Subject = message.Subject;
            email.Body = message.EmailBody;
            if (this.AuthType == AuthenticationType.Office365OAuth) // OAuth authentication
            {
                // The async OAuth path is blocked on synchronously so that Send keeps one
                // signature for both sign-in modes. The Polly policy can then treat both paths
                // alike, and exceptions surface unwrapped through GetAwaiter().GetResult(). It runs
                // on the thread pool, so a caller's synchronization context cannot deadlock it.
                return Task.Run(() => this.SendRetryOauth(email, deliveryNotification)).GetAwaiter().GetResult();
            }
            else // U/P or no authentication
            {
                return this.SendRetryUserCredentials(email, deliveryNotification); // called for user name and password or no authentication 
            }

        }

        // Summary:
        //  Responsible for connection and authentication with username and password.
        //  Core method for sending e-mail.
        //
        // Parameters:
        //   email:
        //  Email MimeMessage. MIME is an internet standard that extends the format of email messages to 
        //  support text in character sets other than ASCII, as well as attachments of audio, video, images
        //  and application programs. Message bodies can have multiple parts and header information is 
        //  specified in non-ASCII character sets.
        //   deliveryNotification:
        //  If set to true request delivery notification.
        //
        // Returns:
        //     The Message-ID of the e-mail.
        private string SendRetryUserCredentials(MimeMessage email, bool deliveryNotification)
        {
            DSNSmtpClient smtpClient = new DSNSmtpClient(deliveryNotification);
            try
            {
                // LocalDomain is set before Connect, which sends the EHLO.
                if (!string.IsNullOrWhiteSpace(LocalDomain))
                {
                    smtpClient.LocalDomain = LocalDomain;
                }
                smtpClient.Connect(Host, Port, SecurityToSecureSocketOptions());

                // Authentication is skipped unless both UserName and Password are non-blank, so a
                // partly filled configuration sends without authenticating instead of failing.
                if (!string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password))
                {
                    smtpClient.Authenticate(UserName, Password);
                }

                // Return-Path is set immediately before sending; a value already present on the
                // header is overwritten.
                email.Headers[HeaderId.ReturnPath] = From;
                smtpClient.Send(email);
                smtpClient.Disconnect(quit: true);
                // MimeKit assigns the Message-ID when the message is built, so this value matches
                // what the server received.
                return email.MessageId;
            }
            finally
            {
                // The cast is needed because the client is disposed through its IDisposable
                // interface. The dispose runs on every path, so a connect or auth failure still
                // releases the socket before Polly retries.
                if (smtpClient != null)
                {
                    ((IDisposable)smtpClient).Dispose();
                }
            }
        }

        // Summary:
        //  Responsible for connection and authentication with Azure client ID, client secret.
        //  Core method for sending e-mail.
        //
        // Parameters:
        //   email:
        //  Email MimeMessage. MIME is an internet standard that extends the format of email messages to 
        //  support text in character sets other than ASCII, as well as attachments of audio, video, images
        //  and application programs. Message bodies can have multiple parts and header information is 
        //  specified in non-ASCII character sets.
        //   deliveryNotification:
        //  If set to true request delivery notification.
        //
        // Returns:
        //     The Message-ID of the e-mail.
        // 
        private async Task<string> SendRetryOauth(MimeMessage email, bool deliveryNotification)
        {
            string text = null;
            // Client-credential flow: the token is requested as the application itself, so no user
            // password is involved. The authority is built from TenantId, and a null or empty
            // TenantId yields a malformed authority URL.
            IConfidentialClientApplication confidentialClientApplication = ConfidentialClientApplicationBuilder.Create(ClientId).WithAuthority("https://login.microsoftonline.com/" + TenantId + "/v2.0", validateAuthority: true).WithClientSecret(ClientSecret).Build();
            // Exactly one scope is requested; if Scope is null the array holds a null entry.
            string[] scopes = new string[1] { Scope };
            // A new token is fetched on every attempt, including Polly retries, because the
            // application object is rebuilt each call and keeps no cache. UserName is still passed
            // as the SASL user and must name the sending mailbox.
            SaslMechanismOAuth2 saslMechanismOAuth = new SaslMechanismOAuth2(UserName, (await confidentialClientApplication.AcquireTokenForClient(scopes).ExecuteAsync()).AccessToken);
            using (DSNSmtpClient smtpClient = new DSNSmtpClient(deliveryNotification))
            {
                await smtpClient.ConnectAsync(Host, Port, SecurityToSecureSocketOptions());
                await smtpClient.AuthenticateAsync(saslMechanismOAuth);
                email.Headers[HeaderId.ReturnPath] = From;
                await smtpClient.SendAsync(email);
                await smtpClient.DisconnectAsync(quit: true);
                text = email.MessageId;
            }

            return text;
        }

        /// <summary>
        /// Tests the SMTP server connection and authenticates, if possible.
        /// </summary>
        /// <remarks>
        /// Exception, if failed.
        /// </remarks>
        private void TestConnection()
        {
            // This test uses a plain SmtpClient rather than DSNSmtpClient and never tries OAuth.
            // Under OAuth it checks only the connection, or user/password when both are set.
            using (var client = new SmtpClient())
            {
                if (!string.IsNullOrWhiteSpace(LocalDomain))
                {
                    client.LocalDomain = LocalDomain;
                }

                // NOTE! TLS support is expensive but don't settle for just SSL on port 587 as it's
                // a violation of the standard, using STARTTLS instead of TLS in that case.
                switch (Security)
                {
                    case Fenleno.ExtensionKit.Common.Email.MailServers.Security.Auto:
                        client.Connect(Host, Port, MailKit.Security.SecureSocketOptions.Auto);
                        break;

                    case Fenleno.ExtensionKit.Common.Email.MailServers.Security.TLS:
                        client.Connect(Host, Port, MailKit.Security.SecureSocketOptions.StartTls);
                        break;

                    case Fenleno.ExtensionKit.Common.Email.MailServers.Security.SSL:
                        client.Connect(Host, Port, MailKit.Security.SecureSocketOptions.SslOnConnect);
                        break;

                    case Fenleno.ExtensionKit.Common.Email.MailServers.Security.None:
                        client.Connect(Host, Port, MailKit.Security.SecureSocketOptions.None);
                        break;
                }

                if (!string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password))
                {
                    client.Authenticate(UserName, Password);
                }

                // A lack of DSN support is only logged; sending with deliveryNotification still
                // goes ahead.
                string message = client.Capabilities.HasFlag(SmtpCapabilities.Dsn) ?
                    "The SMTP server {Server} supports delivery notifications." :
                    "The SMTP server {Server} does not support delivery notifications.";
                s_logger.Info(message, Host);

                client.Disconnect(quit: true);
                s_logger.Info("Test connection to server {Server} was successful.", Host);
            }
        }

        /// <summary>
        /// Tries to test the SMTP server connection silently without throwing exception, if failed.
        /// </summary>
        public void TryTestConnection()
        {
            try
            {
                this.TestConnection();
            }
            catch (Exception ex)
            {
                // Only the message text is logged, without the stack or inner exceptions. The call
                // never throws.
                s_logger.Warn("Test connection to server " + this.Host + " failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Converts a string address to e-mail address. Expexts valid e-mail address.
        /// </summary>
        /// <param name="addr">The e-mail address.</param>
        /// <param name="field">The name of the field where address will be used, e.g. "To", "CC", "BCC".</param>
        /// <returns>The <see cref="MailboxAddress"/>.</returns>
        /// <exception cref="Exception">
        /// In case the address does not contain the @-sign.
        /// </exception>
        private static MailboxAddress ToEmailAddress(string addr, string field)
        {
            if (string.IsNullOrWhiteSpace(addr) ||
                !addr.Contains("@"))
            {
                throw new Exception("Invalid " + field + " e-mail address: '" + addr + "'.");
            }

            return MailboxAddress.Parse(addr);
        }
    }
}
