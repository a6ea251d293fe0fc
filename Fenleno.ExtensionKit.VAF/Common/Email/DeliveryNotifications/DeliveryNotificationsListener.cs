using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using MFilesAPI;
using Serilog;
using Fenleno.ExtensionKit.VAF.Common.Email.DeliveryNotifications.Handlers;
using Fenleno.ExtensionKit.VAF.Common.Email.MailServers;

namespace Fenleno.ExtensionKit.VAF.Common.Email.DeliveryNotifications
{
	public sealed class DeliveryNotificationsListener: IDisposable
	{
		private int _pastMessagedToCheckOnConnect;
		private string _emailAddress;
		private string _host;
		private int _port;
		private string _username;
		private string _password;
		private SecureSocketOptions _secureSocketOptions;
		private CancellationTokenSource _cancel;
		private MFilesAPI.Vault _vault;
		
		private List<IMessageSummary> _messages;
		private CancellationTokenSource _done;
		private bool _messageArrived;
		private bool _initialFetchDone;
		private ImapClient _imapClient;

		public int PastMessagedToCheckOnConnect
		{
			get => _pastMessagedToCheckOnConnect;
			set => _pastMessagedToCheckOnConnect = value;
		}

		public string EmailAddress
		{
			get => _emailAddress;
			set => _emailAddress = value;
		}

		public string Host
		{
			get => _host;
			set => _host = value;
		}

		public int Port
		{
			get => _port;
			set => _port = value;
		}

		public string UserName 
		{
			get => _username;
			set => _username = value;
		}

		public string Password
		{
			get => _password;
			set => _password = value;
		}

		public SecureSocketOptions SecureSocketOptions
		{
			get => _secureSocketOptions;
			set => _secureSocketOptions = value;
		}

		public DeliveryNotificationsListener(MFilesAPI.Vault vault, IncomingMailServer settings)
		{
			_vault = vault;

			PastMessagedToCheckOnConnect = settings.PastMessagedToCheckOnConnect;
			EmailAddress = settings.EmailAddress;
			Host = settings.Host;
			Port = settings.Port;
			UserName = settings.UserName;
			Password = settings.Password;
			SecureSocketOptions = settings.SecurityToSecureSocketOptions();

			_cancel = new CancellationTokenSource();
			_imapClient = new ImapClient();
			_messages = new List<IMessageSummary>();
		}

		public async Task ListenAsync()
		{
			try
			{
				await ReconnectAsync();
				await ProcessMessages();
			}
			catch (OperationCanceledException)
			{
				Log.Information("Listener for mailbox {EmailAddress} on server {MailServer} stopped.", EmailAddress, Host);
				await _imapClient.DisconnectAsync(true);
				return;
			}
			catch (SocketException e)
			{
				Log.Warning(e, "Unable to connect to mailbox {EmailAddress} on server {MailServer}.", EmailAddress, Host);
				await _imapClient.DisconnectAsync(true);
				return;
			}

			try
			{
				var inbox = _imapClient.Inbox;

				// Keep track of messages being expunged
				inbox.MessageExpunged += OnMessageExpunged;

				// Keep track of changes to the number of messages in the folder
				inbox.CountChanged += OnCountChanged;

				await IdleAsync();

				// These lines are reached only when IdleAsync ends normally after cancellation, so
				// a thrown exception leaves the handlers attached.
				inbox.CountChanged -= OnCountChanged;
				inbox.MessageExpunged -= OnMessageExpunged;
				inbox = null;
			}
			catch (OperationCanceledException)
			{
				await _imapClient.DisconnectAsync(true);
				Log.Information("Listener for mailbox {EmailAddress} on server {MailServer} stopped.", EmailAddress, Host);
			}
			catch (SocketException e)
			{
				Log.Warning(e, "Unable to connect to mailbox {EmailAddress} on server {MailServer}.", EmailAddress, Host);
				await _imapClient.DisconnectAsync(true);
			}
		}

		public void Stop()
		{
			if (_cancel == null)
				return;

			_cancel.Cancel();
		}

		public bool IsStopped()
		{
			try
			{
				// A disposed token source counts as stopped.
				return _cancel?.IsCancellationRequested ?? false;
			}
			catch (ObjectDisposedException)
			{
				return true;
			}
		}

		public bool IsConnected()
		{
			try
			{
				return _imapClient?.IsConnected ?? false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool IsAuthenticated()
		{
			try
			{
				return _imapClient?.IsAuthenticated ?? false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private async Task ReconnectAsync()
		{
			Log.Verbose("Reconnecting to mailbox {EmailAddress} on server {MailServer}.", EmailAddress, Host);
			// The client is reused across reconnects, and each step is skipped if already done, so
			// a half-dropped session resumes where it stopped.
			_imapClient = _imapClient ?? new ImapClient();

			if (!_imapClient.IsConnected)
			{
				await _imapClient.ConnectAsync(Host, Port, SecureSocketOptions, _cancel.Token);
			}

			if (!_imapClient.IsAuthenticated)
			{
				await _imapClient.AuthenticateAsync(UserName, Password, _cancel.Token);
			}

			// The inbox is opened read-only, so reading reports never changes their flags.
			await _imapClient.Inbox.OpenAsync(FolderAccess.ReadOnly, _cancel.Token);
		}

		private async Task ProcessMessages()
		{
			IList<IMessageSummary> items;

			while (true)
			{
				try
				{
					int count = _messages?.Count ?? 0;
					// Fetching from index _messages.Count to the end (-1) returns only messages
					// past those already tracked, so this depends on _messages staying in step
					// with the folder through OnMessageExpunged.
					items = _imapClient?.Inbox?.Fetch(count, -1, MessageSummaryItems.Full | MessageSummaryItems.UniqueId, _cancel.Token);
					break;
				}
				catch (ImapProtocolException)
				{
					// Protocol exceptions often result in the client getting disconnected.
					await ReconnectAsync();
				}
				catch (IOException)
				{
					// A reconnect is necessary.
					await ReconnectAsync();
				}
			}

			if (items != null && items.Any())
			{
				_messages = _messages ?? new List<IMessageSummary>();

				// Until a first fetch has completed, this is the first fetch, which takes the whole
				// folder; later fetches hold only new arrivals and all of them are processed.
				if (!_initialFetchDone)
				{
					foreach (var message in items)
					{
						_messages.Add(message);
					}

					Log.Information("Fetched existing messages for mailbox {EmailAddress} on server {MailServer}.", EmailAddress, Host);

					// Only the newest PastMessagedToCheckOnConnect messages are processed on first
					// connect. With 50 messages and a setting of 10, Skip(40) handles the last 10;
					// a setting of zero or below skips all, and Math.Max keeps the skip count from
					// going negative when the setting exceeds the count.
					IEnumerable<IMessageSummary> pastMessagedToCheck = _messages.Skip(Math.Max(0, _messages.Count - PastMessagedToCheckOnConnect));

					foreach (IMessageSummary message in pastMessagedToCheck)
					{
						await ProcessDeliveryStatusNotification(message);
					}
					Log.Information("Processed existing messages for mailbox {EmailAddress} on server {MailServer}. Now listening for new messages...", EmailAddress, Host);
				}
				else
				{
					foreach (var message in items)
					{
						await ProcessDeliveryStatusNotification(message);
						// A message is added only after it has been processed; a dropped
						// connection during download is reconnected and retried in the async
						// overload.
						_messages?.Add(message);
					}

					Log.Information("Processed received messages for mailbox {EmailAddress} on server {MailServer}.", EmailAddress, Host);
				}
			}

			if (items != null)
				_initialFetchDone = true;
		}

		private async Task IdleAsync()
		{
			do
			{
				try
				{
					await WaitForNewMessagesAsync();

					if (_messageArrived)
					{
						await ProcessMessages();
						_messageArrived = false;
					}
				}
				catch (OperationCanceledException)
				{
					Log.Information("Listener for mailbox {EmailAddress} on server {MailServer} stopped.", EmailAddress, Host);
					break;
				}
			} while (!_cancel.IsCancellationRequested);

			Log.Information("Listener for mailbox {EmailAddress} on server {MailServer} stopped.", EmailAddress, Host);
		}

		private async Task WaitForNewMessagesAsync()
		{
			while (true)
			{
				try
				{
					// Wait for new messages to arrive. In our CountChanged event handler, we will notify the task via a CancellationTokenSource
					// which will cancel the IdleAsync() in order to break out of it so that we can process the new message(s).
					//
					// Note that we set a timeout to periodically break out and re-IDLE. We do this because we can't be sure that the remote
					// host hasn't dropped us after a certain. From the IMAP IDLE RFC:
					//
					//    The server MAY consider a client inactive if it has an IDLE command
					//    running, and if such a server has an inactivity timeout it MAY log
					//    the client off implicitly at the end of its timeout period.  Because
					//    of that, clients using IDLE are advised to terminate the IDLE and
					//    re-issue it at least every 29 minutes to avoid being logged off.
					//    This still allows a client to receive immediate mailbox updates even
					//    though it need only "poll" at half hour intervals.

					if (!_imapClient.Capabilities.HasFlag(ImapCapabilities.Idle))
					{
						// Without IDLE support the server is polled once a minute with NOOP, which
						// also lets count and expunge events arrive.
						await Task.Delay(TimeSpan.FromMinutes(1), _cancel.Token);
						await _imapClient.NoOpAsync(_cancel.Token);
					}
					else
					{
						try
						{
							// The two-minute timeout re-issues IDLE well inside the 29-minute
							// limit quoted above.
							_done = new CancellationTokenSource(new TimeSpan(0, 2, 0));
							await _imapClient.IdleAsync(_done.Token, _cancel.Token);
						}
						catch (OperationCanceledException)
						{
							Log.Information("Listener for mailbox {EmailAddress} on server {MailServer} stopped.", EmailAddress, Host);
							throw;
						}
						finally
						{
							// Cleared in finally so OnCountChanged never cancels a disposed
							// source.
							_done.Dispose();
							_done = null;
						}
					}

					return;
				}
				catch (ImapProtocolException)
				{
					// Protocol exceptions often result in the client getting disconnected
					await ReconnectAsync();
				}
				catch (IOException)
				{
					// I/O exceptions always result in the client getting disconnected
					await ReconnectAsync();
				}
			}
		}

		private void OnCountChanged(object sender, EventArgs e)
		{
			var folder = (ImapFolder) sender;

			// Arrival is judged against the tracked count, so expunges must already have been
			// removed from _messages for this difference to be right.
			if (folder.Count > _messages.Count)
			{
				var arrived = folder.Count - _messages.Count;

				if (arrived > 1)
					Log.Verbose("{MessageCnt} new messages have arrived.", arrived);
				else
					Log.Verbose("{MessageCnt} new message has arrived.", 1);

				_messageArrived = true;

				// Cancelling _done ends the current IDLE early so IdleAsync can fetch the new
				// messages; it is null outside an IDLE, when the flag alone is picked up after the
				// next wait.
				if (_done != null)
					_done.Cancel();
			}
		}

		private void OnMessageExpunged(object sender, MessageEventArgs e)
		{
			if (e == null || _messages == null)
				return;

			var folder = (ImapFolder) sender;

			// Indexes beyond the tracked list belong to messages not yet fetched, so there is
			// nothing to remove for them.
			if (e.Index < _messages.Count)
			{
				var message = _messages[e.Index];

				Log.Verbose("{MailFolder}: message #{MessageIdx} has been expunged: {2}",
					folder, e.Index, message?.Envelope?.Subject);

				_messages.RemoveAt(e.Index);
			}
			else
			{
				Log.Verbose("{MailFolder}: message #{MessageIdx} has been expunged.", folder, e.Index);
			}
		}

		public void Dispose()
		{
			_imapClient?.Dispose();
			_cancel?.Dispose();
		}

		private async Task ProcessDeliveryStatusNotification(IMessageSummary messageSummary)
		{
			// Without a UniqueId the message cannot be downloaded, so it is skipped.
			if (messageSummary == null || messageSummary.UniqueId == null)
				return;
			
			if (_imapClient?.Inbox == null)
				return;

			MimeMessage message;

			while (true)
			{
				try
				{
					message = await _imapClient.Inbox.GetMessageAsync(messageSummary.UniqueId);
					break;
				}
				catch (ImapProtocolException)
				{
					// Protocol exceptions often result in the client getting disconnected.
					await ReconnectAsync();
				}
				catch (IOException)
				{
					// A reconnect is necessary.
					await ReconnectAsync();
				}
				catch (Exception e)
				{
					Log.Error(e, "Unable to download message {UniqueId} from mailbox {EmailAddress} on server {MailServer}.", messageSummary.UniqueId, EmailAddress, Host);
					return;
				}
			}

			try
			{
				ProcessDeliveryStatusNotification(message);
			}
			catch (Exception e)
			{
				Log.Error(e, "Unable to handle message {UniqueId} from mailbox {EmailAddress} on server {MailServer}.", messageSummary.UniqueId, EmailAddress, Host);
			}
		}

		private void ProcessDeliveryStatusNotification(MimeMessage message)
		{
			var multipart = message?.Body as MultipartReport;
			// Only multipart/report messages of type delivery-status are handled; other mail in
			// the inbox is ignored.
			if (multipart == null || multipart.ReportType == null || !multipart.ReportType.Equals("delivery-status", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			foreach (var deliveryStatus in multipart.OfType<MessageDeliveryStatus>())
			{
				if (deliveryStatus.StatusGroups == null || deliveryStatus.StatusGroups.Count < 1)
					continue;

				// Group 0 of a delivery-status part holds the per-message fields, so recipient
				// groups start at index 1; a part with only that group yields no handler calls.
				for (int i = 1; i < deliveryStatus.StatusGroups.Count; i++)
				{
					// Original-Recipient is preferred when present because it is the address as
					// first submitted; Final-Recipient is the fallback, and a group with neither
					// is skipped.
					string originalRecipient = deliveryStatus.StatusGroups[i]?["Original-Recipient"] ??
					                           deliveryStatus.StatusGroups[i]?["Final-Recipient"];

					if (string.IsNullOrWhiteSpace(originalRecipient))
					{
						continue;
					}

					var deliveryStatusNotificationAction = deliveryStatus.StatusGroups[i]?["Action"];

					Log.Information("Delivery notification {DeliveryNotification} received.", message.Subject);

					// The handler is called once per recipient group, so a report covering several
					// recipients records the same message several times, each with that
					// recipient's Action value (which may be null).
					DeliveryNotificationHandlersFactory.Execute(_vault, message, deliveryStatusNotificationAction);
				}
			}
		}
	}
}
