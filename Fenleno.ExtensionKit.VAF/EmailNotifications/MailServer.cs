/*
 * Delivers an EmailMessage over SMTP with MailKit, using connection and sign-in settings fixed at
 * construction. Send retries the whole delivery when authentication fails and wraps any final
 * error in an exception naming the subject. SendRetry builds a MimeMessage from the sender and the
 * three recipient lists, then opens a fresh connection for each attempt, signs in if credentials
 * are set, sends and disconnects.
 */
using MailKit.Net.Smtp;
using MimeKit;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using Fenleno.ExtensionKit.VAF.EmailNotifications.Config;
using Fenleno.ExtensionKit.Common.Email;

namespace Fenleno.ExtensionKit.VAF.EmailNotifications
{
    public class MailServer
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string LocalDomain { get; set; }

        public string UserName { get; set; }
        public string Password { get; set; }
        public string From { get; set; }

        public Security Security { get; set; }

        public MailServer(string host, int port, string username, string password, string localDomain, Security security, string from)
        {
            this.LocalDomain = localDomain;
            this.Password = password;
            this.Host = host;
            this.Security = security;
            this.From = from;
            this.UserName = username;
            this.Port = port;
        }

        public void Send(EmailMessage message)
        {
            try
            {
                // Only AuthenticationException is retried, at most twice, so a message gets up to
                // three attempts with about 30 seconds of waiting between them; every other error
                // goes straight to the catch below.
                Policy
                .Handle<AuthenticationException>()
                .WaitAndRetry(2, retryAttempt => TimeSpan.FromSeconds(10 * retryAttempt)) // 10s, 20s
                .Execute(() => this.SendRetry(message));
            }
            catch (Exception e)
            {
                throw new Exception($"Error sending email '{message?.Subject}'.", e);
            }
        }

        private void SendRetry(EmailMessage message)
        {

            // An empty sender is rejected before any connection is made.
            if (string.IsNullOrWhiteSpace(this.From))
            {
                throw new Exception("From field is empty");
            }

            var email = new MimeMessage();
            // The configured address is both Sender and the single From entry.
            email.Sender = MailboxAddress.Parse(this.From);
            email.From.Add(email.Sender);
            // Null recipient lists count as empty; one bad address throws and stops the message
            // from being sent at all.
            foreach (var addr in message.To ?? new HashSet<string>())
            {
                email.To.Add(ToEmailAddress(addr, nameof(message.To)));
            }
            foreach (var addr in message.CC ?? new HashSet<string>())
            {
                email.Cc.Add(ToEmailAddress(addr, nameof(message.CC)));
            }
            foreach (var addr in message.BCC ?? new HashSet<string>())
            {
                email.Bcc.Add(ToEmailAddress(addr, nameof(message.BCC)));
            }
            email.Subject = message.Subject;
            email.Body = message.EmailBody;

            using (var smtp = new SmtpClient())
            {
                // A blank LocalDomain leaves MailKit's own default for the name given in the SMTP
                // greeting.
                if (!String.IsNullOrWhiteSpace(this.LocalDomain))
                {
                    smtp.LocalDomain = this.LocalDomain;
                }

                switch (this.Security)
                {
                    case Security.Auto: // try to use StartTlsWhenAvailable, if not supported fall back to None
                        smtp.Connect(this.Host, this.Port, MailKit.Security.SecureSocketOptions.Auto);
                        break;
                    case Security.TLS: // use StartTLS
                        smtp.Connect(this.Host, this.Port, MailKit.Security.SecureSocketOptions.StartTls);
                        break;
                    case Security.SSL: // use root SSL
                        smtp.Connect(this.Host, this.Port, MailKit.Security.SecureSocketOptions.SslOnConnect);
                        break;
                    case Security.None: 
                        smtp.Connect(this.Host, this.Port, MailKit.Security.SecureSocketOptions.None);
                        break;
                }

                // Sign-in happens only when both user name and password are non-blank; otherwise
                // the message is sent without authenticating.
                if (!String.IsNullOrWhiteSpace(this.UserName))
                {
                    if (!String.IsNullOrWhiteSpace(this.Password))
                    {
                        smtp.Authenticate(this.UserName, this.Password);
                    }
                }

                smtp.Send(email);
                smtp.Disconnect(true);
            }
        }

        /// <summary>
        /// Rejects null, blank or @-less addresses with a message naming the field, e.g. "Invalid
        /// CC e-mail address: 'bob'."; anything else is left to MailboxAddress.Parse.
        /// </summary>
        private static MimeKit.MailboxAddress ToEmailAddress(string addr, string field)
        {
            if (string.IsNullOrWhiteSpace(addr) || !addr.Contains(@"@"))
            {
                throw new Exception("Invalid " + field + " e-mail address: '" + addr + "'.");
            }
            return MimeKit.MailboxAddress.Parse(addr);
        }
    }
}
