/*
 * Sends an EmailMessage over SMTP with MailKit, using server settings copied from a
 * MailServerConfig or passed in directly. Send runs SendRetry under a Polly policy that retries
 * authentication failures. SendRetry builds a MIME message from the sender and recipient sets,
 * connects with the chosen Security mode, logs in when credentials are present, and sends. Every
 * error leaving Send is wrapped in an exception naming the message subject.
 */
using MimeKit;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.VAF.Config.Email;

namespace Fenleno.ExtensionKit.VAF.Common.Email
{
	/// <summary>
	/// SendRetry maps these to MailKit socket options: SSL to SslOnConnect, TLS to StartTls, None
	/// to no encryption.
	/// </summary>
	public enum Security
	{
		Auto,
		SSL,
		TLS,
		None
	}

	public class MailServer
	{
		public string Host { get; set; }
		public int Port { get; set; }
		public string LocalDomain { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public string From { get; set; }
		public Security Security { get; set; }

		/// <summary>
		/// A null config throws ArgumentNullException; blank values inside it are not checked here,
		/// though a blank From is rejected later in SendRetry.
		/// </summary>
		public MailServer(MailServerConfig config)
		{
			if(config == null)
				throw new ArgumentNullException("config", "Mail server not configured.");

			Host = config.Host;
			Port = config.Port;
			LocalDomain = config.LocalDomain;
			UserName = config.Username;
			Password = config.Password;
			From = config.From;
			Security = config.Security;
		}

		public MailServer(string host, int port, string username, string password, string localDomain, Security security, string from)
		{
			Host = host;
			Port = port;
			UserName = username;
			Password = password;
			LocalDomain = localDomain;
			Security = security;
			From = from;
		}

		public void Send(EmailMessage message)
		{
			try
			{
				// Retries up to two times, and only for AuthenticationException, waiting 10 s
				// before the second attempt and 20 s before the third; any other exception fails
				// at once.
				var policy = Polly.Policy
					.Handle<System.Security.Authentication.AuthenticationException>()
					.WaitAndRetry(2, (int retryAttempt) => TimeSpan.FromSeconds(10 * retryAttempt));

				policy.Execute(
					() => 
					{
						SendRetry(message);
					}
				);
			}
			catch (Exception ex)
			{
				// message?.Subject keeps a null message from throwing a second time while the
				// error is being wrapped.
				throw new Exception($"Error sending email '{message?.Subject}'.", ex);
			}
		}

		private void SendRetry(EmailMessage message)
		{
			// Ensure that from address is not empty
			if (String.IsNullOrWhiteSpace(this.From))
				throw new Exception("From field is empty");

			// Create an email message
			var smtpMessage = new MimeMessage();
			smtpMessage.Sender = new MailboxAddress(this.From);
			smtpMessage.From.Add(smtpMessage.Sender);

			// Add the To recipients
			foreach (var addr in message.To ?? new HashSet<string>())
				smtpMessage.To.Add(ToEmailAddress(addr, "To"));

			// Add the CC recipients
			foreach (var addr in message.CC ?? new HashSet<string>())
				smtpMessage.Cc.Add(ToEmailAddress(addr, "CC"));

			// Add the BCC recipients
			foreach (var addr in message.BCC ?? new HashSet<string>())
				smtpMessage.Bcc.Add(ToEmailAddress(addr, "BCC"));

			smtpMessage.Subject = message.Subject;

			// use body from email message
			smtpMessage.Body = message.EmailBody;

			// Send the e-mail using the specified server.
			using (var client = new MailKit.Net.Smtp.SmtpClient())
			{
				if (!String.IsNullOrWhiteSpace(this.LocalDomain))
					client.LocalDomain = this.LocalDomain;

				// Auto lets MailKit choose the socket options from the port; TLS requires the
				// server to offer STARTTLS.
				switch (this.Security)
				{
					case Security.Auto:
						client.Connect(this.Host, this.Port);
						break;
					case Security.TLS:
						client.Connect(this.Host, this.Port, MailKit.Security.SecureSocketOptions.StartTls);
						break;
					case Security.SSL:
						client.Connect(this.Host, this.Port, MailKit.Security.SecureSocketOptions.SslOnConnect);
						break;
					case Security.None:
						client.Connect(this.Host, this.Port, MailKit.Security.SecureSocketOptions.None);
						break;
				}

				// Authentication is skipped unless both user name and password are non-blank.
				if (!String.IsNullOrWhiteSpace(this.UserName) && !String.IsNullOrWhiteSpace(Password))
					client.Authenticate(this.UserName, Password);

				client.Send(smtpMessage);
				// Disconnect(true) sends QUIT before closing; the using block disposes the client
				// even if an earlier step throws.
				client.Disconnect(true);
			}
		}

		static MailboxAddress ToEmailAddress(string addr, string field)
		{
			// Only checks for a non-blank value containing '@', so 'a@b' passes while 'ab' throws
			// "Invalid CC e-mail address: 'ab'." when field is "CC".
			if (!String.IsNullOrWhiteSpace(addr) && addr.Contains("@"))
				return new MailboxAddress(addr);

			throw new Exception("Invalid " + field + " e-mail address: '" + addr + "'.");
		}
	}
}
