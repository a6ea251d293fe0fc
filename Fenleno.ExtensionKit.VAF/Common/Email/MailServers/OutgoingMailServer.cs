/*
 * Sends email over SMTP with MailKit, using settings copied from a config object, and can test the
 * configured connection. Send wraps SendRetry in a Polly policy that retries authentication
 * failures and wraps any final failure in an exception naming the subject. SendRetry builds a
 * MimeMessage from the EmailMessage, opens a new client for each attempt, connects with the base
 * class mapping of Security, authenticates when both credentials are present, sends, and returns
 * the message id. TryTestConnection repeats the connect and authenticate steps, logs whether the
 * server advertises delivery status notifications, and turns any failure into a warning instead of
 * throwing.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using Polly;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using Fenleno.ExtensionKit.VAF.Common.Extensions;
using Fenleno.ExtensionKit.VAF.Config.Email;
using MailKit;
using MimeKit;
using MimeKit.Utils;

namespace Fenleno.ExtensionKit.VAF.Common.Email.MailServers
{
    public class OutgoingMailServer : MailServerBase
    {

        /// <summary>
        /// Hostname used in the HELLO command when connecting to the server.
        /// </summary>
        private string _localDomain;
        public string LocalDomain
        {
            get { return _localDomain; }
            set { _localDomain = value; }
        }

        private string _from;
        public string From
        {
            get { return _from; }
            set { _from = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutgoingMailServer"/> class.
        /// </summary>
        /// <param name="config">The mail server settings.</param>
        public OutgoingMailServer( OutgoingMailServerConfig config )
        {
            // The check runs before any property is set, so a missing config fails at construction
            // rather than at the first send.
            if( config == null )
            {
                throw new ArgumentNullException( "config", "Outgoing mail server not configured." );
            }

            Host = config.Host;
            From = config.From;
            UserName = config.Username;
            LocalDomain = config.LocalDomain;
            Security = config.Security;
            Password = config.Password;
            Port = config.Port;
        }

        /// <summary>
        /// Send email message.
        /// </summary>
        /// <param name="message">The message to be sent.</param>
        /// <param name="deliveryNotification">True if you want delivery notificaiton.</param>
        /// <returns>The message Id.</returns>
        public string Send( EmailMessage message, bool deliveryNotification = false )
        {
            try
            {
                // Only MailKit's AuthenticationException is retried; the fully qualified name
                // keeps it apart from the imported System.Security.Authentication type. Two
                // retries give at most three attempts, waiting 10 seconds after the first failure
                // and 20 after the second. Any other exception fails on the first attempt.
                return Policy
                    .Handle<MailKit.Security.AuthenticationException>()
                    .WaitAndRetry( 2, retryAttempt => TimeSpan.FromSeconds( 10 * retryAttempt ) )
                    .Execute( () => SendRetry( message, deliveryNotification ) );
            }
            catch( Exception ex )
            {
                // The final authentication failure and every other error end up here. The
                // null-conditional keeps building this message from throwing when message is null.
                throw new Exception( $"Error sending email '{message?.Subject}'.", ex );
            }
        }

        /// <summary>
        /// Send email message.
        /// </summary>
        /// <param name="message">The message to be sent.</param>
        /// <param name="deliveryNotification">True if you want delivery notificaiton.</param>
        /// <returns>The message Id.</returns>
        private string SendRetry( EmailMessage message, bool deliveryNotification )
        {
            // Checked on every attempt, before any address parsing or network work.
            if( string.IsNullOrWhiteSpace( From ) )
            {
                throw new Exception( $"From field is empty" );
            }

            string messageId;

            // MailboxAddress.Parse throws if From cannot be parsed. The same mailbox is then added
            // to the From list.
            var emailMessage = new MimeMessage
            {
                Sender = MailboxAddress.Parse( From )
            };
            emailMessage.From?.Add( emailMessage.Sender );
            // A null To, CC or BCC set counts as empty. ToEmailAddress validates each address, so
            // a single bad address stops the whole send before any connection is made.
            var toAddresses = message.To ?? new HashSet<string>();
            foreach( var addr in toAddresses )
            {
                emailMessage.To.Add( ToEmailAddress( addr, "To" ) );
            }

            var ccAddresses = message.CC ?? new HashSet<string>();
            foreach( var addr in ccAddresses )
            {
                emailMessage.Cc.Add( ToEmailAddress( addr, "CC" ) );
            }

            var bccAddresses = message.BCC ?? new HashSet<string>();
            foreach( var addr in bccAddresses )
            {
                emailMessage.Bcc.Add( ToEmailAddress( addr, "BCC" ) );
            }

            emailMessage.Subject = message.Subject;
            emailMessage.Body = message.EmailBody;

            // Each attempt gets its own client, disposed by the using block even when an exception
            // is thrown, so a retry reconnects from scratch.
            using( var sender = new DSNSmtpClient( deliveryNotification ) )
            {
                if( !string.IsNullOrWhiteSpace( LocalDomain ) )
                {
                    sender.LocalDomain = LocalDomain;
                }
                // An unrecognized Security value makes the mapping throw
                // ArgumentOutOfRangeException before any connection is attempted.
                sender.Connect( Host, Port, SecurityToSecureSocketOptions() );

                // Authentication happens only when both UserName and Password are non-blank.
                // Otherwise the message is sent without authenticating.
                if( !string.IsNullOrWhiteSpace( UserName ) )
                {
                    if( !string.IsNullOrWhiteSpace( Password ) )
                    {
                        sender.Authenticate( UserName, Password );
                    }
                }

                emailMessage.Headers[HeaderId.Sender] = From;
                sender.Send( emailMessage );
                // The id is read from the message object after sending, and it is the value Send
                // returns.
                messageId = emailMessage.MessageId;
                sender.Disconnect( true );
            }
            return messageId;
        }

        private void TestConnection()
        {
            using( var client = new SmtpClient() )
            {
                if( !string.IsNullOrWhiteSpace( LocalDomain ) )
                {
                    client.LocalDomain = LocalDomain;
                }

                // The cases mirror SecurityToSecureSocketOptions, except that an unrecognized
                // value skips Connect instead of throwing.
                switch( Security )
                {
                    case Security.Auto:
                        client.Connect( Host, Port, SecureSocketOptions.Auto );
                        break;
                    case Security.TLS:
                        client.Connect( Host, Port, SecureSocketOptions.StartTls );
                        break;
                    case Security.SSL:
                        client.Connect( Host, Port, SecureSocketOptions.SslOnConnect );
                        break;
                    case Security.None:
                        client.Connect( Host, Port, SecureSocketOptions.None );
                        break;
                    default:
                        break;
                }

                if( !string.IsNullOrWhiteSpace( UserName ) )
                {
                    if( !string.IsNullOrWhiteSpace( Password ) )
                    {
                        client.Authenticate( UserName, Password );
                    }
                }

                // Capabilities are only known after connecting. The Dsn flag chooses which of the
                // two messages is logged.
                Log.Information(
                    client.Capabilities.HasFlag( SmtpCapabilities.Dsn ) ?
                        "The SMTP server {Server} supports delivery notifications." :
                        "The SMTP server {Server} does not support delivery notifications.",
                        Host );
                client.Disconnect( true );
                Log.Information( "Test connection to server {Server} was successful.", Host );
            }
        }

        /// <summary>
        /// Test the SMTP connection to the configured server.
        /// If it throws an exception look into the OS error number to
        /// see what happened.
        /// </summary>
        public void TryTestConnection()
        {
            try
            {
                TestConnection();
            }
            catch( Exception ex )
            {
                // Only the exception message is logged. The caller is never told that the test
                // failed.
                Log.Warning( "Test connection to server " + Host + " failed. " + ex.Message );
            }
        }

        private static MailboxAddress ToEmailAddress( string addr, string field )
        {
            // This check only rejects blank input or input without an '@'. MailboxAddress.Parse
            // can still throw on other malformed input. For example, "bob" in the CC set gives
            // "Invalid CC e-mail address: 'bob'."
            if( string.IsNullOrWhiteSpace( addr ) || !addr.Contains( "@" ) )
            {
                throw new Exception( $"Invalid {field} e-mail address: '{addr}'." );
            }

            return MailboxAddress.Parse( addr );
        }
    }
}
