/*
 * Watches an IMAP inbox for delivery status notifications and turns each one into a task in a
 * vault task queue. ListenAsync connects and authenticates with either user name and password or
 * client-credential OAuth, then fetches the existing messages and queues the newest few. After
 * that it idles, or polls when IDLE is unsupported, until Stop is called. Folder count-change
 * events set a flag and cut the idle short, so new messages are fetched from the index just past
 * those already recorded. _messagesList mirrors the inbox order: its count is where the next fetch
 * starts, and expunge events remove entries by index. Each message whose body is a delivery-status
 * report is written out as .eml, base64-encoded and added as a task carrying its Action field.
 */
namespace Fenleno.ExtensionKit.Common.Email.DeliveryNotifications
{
	using MailKit;
	using MailKit.Net.Imap;
	using MailKit.Security;
	using Microsoft.Identity.Client;
	using MimeKit;
	using MFiles.VAF.AppTasks;
	using MFilesAPI;
	using NLog;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net.Sockets;
	using System.Threading;
	using System.Threading.Tasks;
	using Fenleno.ExtensionKit.Common.Email.Config;
	using Fenleno.ExtensionKit.Common.Email.MailServers;
    public sealed class DeliveryNotificationsListener : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// These two constants are passed to every AddTask call in this class.
        /// </summary>
        public const string TaskQueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.EmailNotifications.MailboxListener";
        public const string TaskType = "ProcessDeliveryNotificationTaskType";

        /// <summary>
        /// The number of newest messages from the first fetch that get queued. With 100 messages
        /// and a value of 10, only indices 90 to 99 are queued. Zero queues none, and a value above
        /// the message count queues all. A negative value also queues none, because the skip count
        /// then exceeds the count.
        /// </summary>
        public int PastMessagedToCheckOnConnect { get; set; }
        public string EmailAddress { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Used only when AuthType is not Office365OAuth.
        /// </summary>
        public string Password { get; set; }
        public SecureSocketOptions SecureSocketOptions { get; set; }
        /// <summary>
        /// ClientId, ClientSecret, TenantId and Scope are read only on the Office365OAuth path of
        /// ReconnectAsync.
        /// </summary>
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string TenantId { get; set; }
        public string Scope { get; set; }
        public AuthenticationType AuthType { get; set; }

        /// <summary>
        /// Created once and cancelled by Stop. Once cancelled it stays cancelled, so a later
        /// ListenAsync on this instance ends at its first call that observes the token.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly Vault _permanentVault;
        private readonly TaskManager _taskManager;
        /// <summary>
        /// Summaries in inbox order. Its Count is the sequence index where the next fetch starts,
        /// so it must stay aligned with the folder positions.
        /// </summary>
        private List<IMessageSummary> _messagesList;
        /// <summary>
        /// Non-null only while an IDLE wait is running; OnCountChanged cancels it to end that wait
        /// early.
        /// </summary>
        private CancellationTokenSource _ctsIdle;
        /// <summary>
        /// Set by OnCountChanged and cleared by IdleAsync after the new messages have been fetched.
        /// </summary>
        private bool _messagesArrived;
        /// <summary>
        /// Stays false until a fetch returns a non-null list; it decides whether only the newest
        /// messages are queued or all of them.
        /// </summary>
        private bool _initialFetchDone;
        private ImapClient _client;
        /// <summary>
        /// Passed unchanged into every task directive.
        /// </summary>
        private readonly string _emailNotificationsNvsNamespace;

        /// <summary>
        /// Copies the settings and creates an unconnected client; nothing touches the network until
        /// ListenAsync.
        /// </summary>
        public DeliveryNotificationsListener(Vault permanentVault, IncomingMailServer settings)
        {
            _permanentVault = permanentVault;
            PastMessagedToCheckOnConnect = settings.PastMessagedToCheckOnConnect;
            EmailAddress = settings.EmailAddress;
            Host = settings.Host;
            Port = settings.Port;
            UserName = settings.UserName;
            Password = settings.Password;
            SecureSocketOptions = settings.SecurityToSecureSocketOptions();
            _cancellationTokenSource = new CancellationTokenSource();
            ClientId = settings.ClientId;
            ClientSecret = settings.ClientSecret;
            _client = new ImapClient();
            _taskManager = settings.TaskManager;
            TenantId = settings.TenantId;
            _messagesList = new List<IMessageSummary>();
            AuthType = settings.AuthType;
            Scope = settings.Scope;
            _emailNotificationsNvsNamespace = settings.NvsNamespace;
        }

        /// <summary>
        /// Task-based asynchronous operation of mailbox listening.
        /// </summary>
        public async Task ListenAsync()
        {
            // Listening starts only if the initial connect and fetch succeeded. Exceptions other
            // than cancellation and socket errors, such as authentication failures, reach the
            // caller.
            if (await TryGetInitialMessages())
            {
                await TryListen();
            }
        }

        /// <summary>
        /// Tries to open the mailbox and gets the initial list of messages.
        /// </summary>
        /// <returns>True if connection managed to open and get the initial list of messages, otherwise false.</returns>
        private async Task<bool> TryGetInitialMessages()
        {
            try
            {
                // The order matters: ReconnectAsync opens the inbox that ProcessMessages fetches
                // from.
                await ReconnectAsync();
                await ProcessMessages();
                return true;
            }
            catch (OperationCanceledException)
            {
                Logger.Info("Listener for mailbox {EmailAddress} on server {MailServer} stopped.", EmailAddress, Host);
                // Passing true sends LOGOUT before the connection closes.
                await _client.DisconnectAsync(true);
                return false;
            }
            catch (SocketException exc)
            {
                Logger.Warn(exc, "Unable to connect to mailbox {EmailAddress} on server {MailServer}.", EmailAddress, Host);
                await _client.DisconnectAsync(true);
                return false;
            }
        }

        /// <summary>
        /// Tries to listen for incoming messages.
        /// </summary>
        private async Task TryListen()
        {
            try
            {
                IMailFolder folder = null;
                folder = _client.Inbox;
                // The handlers are attached before idling so that count changes reported during
                // IDLE or NOOP are seen.
                folder.CountChanged += OnCountChanged;
                folder.MessageExpunged += OnMessageExpunged;
                await IdleAsync();
                // Reached when IdleAsync returns normally. On a socket error these lines are
                // skipped and the handlers stay attached.
                folder.MessageExpunged -= OnMessageExpunged;
                folder.CountChanged -= OnCountChanged;
                folder = null;
            }
            catch (OperationCanceledException)
            {
                await _client.DisconnectAsync(true);
                Logger.Info("Listener for mailbox {EmailAddress} on server {MailServer} stopped.", EmailAddress, Host);
            }
            catch (SocketException exc)
            {
                Logger.Warn(exc, "Unable to connect to mailbox {EmailAddress} on server {MailServer}.", EmailAddress, Host);
                await _client.DisconnectAsync(true);
            }
        }

        /// <summary>
        /// Stops the listening.
        /// </summary>
        public void Stop()
        {
            if (_cancellationTokenSource == null)
            {
                return;
            }
            // Cancels every connect, authenticate, fetch, idle, delay and NOOP call that uses this
            // token. Calling it after Dispose throws ObjectDisposedException.
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Determines wether listening has been stopped.
        /// </summary>
        /// <returns>True if listening has been stopped, otherwise false.</returns>
        public bool IsStopped()
        {
            try
            {
                // A missing source counts as running, and a disposed one counts as stopped.
                return _cancellationTokenSource?.IsCancellationRequested ?? false;
            }
            catch (ObjectDisposedException)
            {
                return true;
            }
        }

        /// <summary>
        /// Determines wether mailbox is still connected.
        /// </summary>
        /// <returns>True if there is a connection to the mailbox, otherwise false.</returns>
        public bool IsConnected()
        {
            try
            {
                // Any exception is reported as false, so callers can poll this without handling
                // errors.
                return _client?.IsConnected ?? false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Determines wether mailbox is still authenticated.
        /// </summary>
        /// <returns>True if mailbox is authenticated, otherwise false.</returns>
        public bool IsAuthenticated()
        {
            try
            {
                return _client?.IsAuthenticated ?? false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reconnects to the mailbox.
        /// </summary>
        private async Task ReconnectAsync()
        {
            Logger.Trace("Reconnecting to mailbox {EmailAddress} on server {MailServer}.", EmailAddress, Host);
            // The null fallback recreates the client if it is missing.
            _client = _client ?? new ImapClient();
            // Connecting and authenticating are checked separately, so a client that is connected
            // but not authenticated only re-authenticates.
            if (_client.IsConnected == false)
            {
                await _client.ConnectAsync(Host, Port, SecureSocketOptions, _cancellationTokenSource.Token);
            }
            if (_client.IsAuthenticated == false)
            {
                if (AuthType == AuthenticationType.Office365OAuth)
                {
                    // Client-credentials flow. A new application object is built and a token is
                    // requested on every re-authentication, with the configured Scope as the only
                    // scope.
                    var app = ConfidentialClientApplicationBuilder.Create(ClientId)
                                                                  .WithAuthority($"https://login.microsoftonline.com/{TenantId}/v2.0", true)
                                                                  .WithClientSecret(ClientSecret)
                                                                  .Build();

                    var scopes = new[] { Scope };
                    var tokenResult = await app.AcquireTokenForClient(scopes).ExecuteAsync();

                    // SASL XOAUTH2 uses UserName as the mailbox user together with the app-only
                    // access token.
                    var oauth2 = new SaslMechanismOAuth2(UserName, tokenResult.AccessToken);

                    await _client.AuthenticateAsync(oauth2, _cancellationTokenSource.Token);
                }
                else
                {
                    await _client.AuthenticateAsync(UserName, Password, _cancellationTokenSource.Token);
                }
                // The inbox is opened only after a fresh authentication. Read-only access means
                // fetching bodies does not mark messages as seen.
                await _client.Inbox.OpenAsync(FolderAccess.ReadOnly, _cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Attempts to get existing messages in the mailbox and queue them for processing.
        /// </summary>
        private async Task ProcessMessages()
        {
            IList<IMessageSummary> messages;
            // Protocol and I/O errors reconnect and retry without limit. Cancellation and socket
            // errors pass out to the caller.
            while (true)
            {
                try
                {
                    // The fetch starts at the count of recorded messages and -1 means up to the
                    // end. With 40 recorded and 43 in the inbox, indices 40 to 42 are fetched. On
                    // the first call the list is empty, so everything is fetched.
                    int folderCount = (_messagesList?.Count) ?? 0;
                    messages = _client?.Inbox?.Fetch(folderCount, -1, MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.Flags | MessageSummaryItems.InternalDate | MessageSummaryItems.Size | MessageSummaryItems.Body, _cancellationTokenSource.Token);
                    break;
                }
                catch (MailKit.Net.Imap.ImapProtocolException)
                {
                    await ReconnectAsync();
                }
                catch (System.IO.IOException)
                {
                    await ReconnectAsync();
                }
            }

            // A null result, from a missing client or inbox, or an empty result queues nothing.
            if (messages != null && messages.Any())
            {
                _messagesList ??= new List<IMessageSummary>();
                // Until a fetch has completed, this is the first fetch after connecting: every
                // message is recorded, but only the newest PastMessagedToCheckOnConnect are queued.
                if (!_initialFetchDone)
                {
                    foreach (var message in messages)
                    {
                        _messagesList.Add(message);
                    }
                    Logger.Info("Fetched existing messages in mailbox {EmailAddress} on server {MailServer}.", EmailAddress, Host);
                    // Queues only the tail. With 25 messages and PastMessagedToCheckOnConnect set
                    // to 10, it skips 15 and queues the last 10.
                    foreach (var messageSummary in _messagesList.Skip(Math.Max(0, _messagesList.Count - PastMessagedToCheckOnConnect)))
                    {
                        await QueueDeliveryStatusNotificationProcessing(messageSummary);
                    }
                    Logger.Info("All existing messages in mailbox {EmailAddress} on server {MailServer} have been queued for processing. Now listening for new messages...", EmailAddress, Host);
                }
                else
                {
                    // After the first fetch every newly fetched message is queued, then recorded
                    // so the next fetch starts after it.
                    foreach (var messageSummary in messages)
                    {
                        await QueueDeliveryStatusNotificationProcessing(messageSummary);
                        _messagesList?.Add(messageSummary);
                    }
                    Logger.Trace("All received messages in mailbox {EmailAddress} on server {MailServer} have been queued for processing.", EmailAddress, Host);
                }
            }

            // The flag is set even when the fetch returned no messages, so with an empty mailbox
            // at connect time every later message is queued.
            if (messages != null)
                _initialFetchDone = true;
        }

        /// <summary>
        /// Waits for new messages and processes them until the listening is stopped.
        /// </summary>
        private async Task IdleAsync()
        {
            // Each pass waits once, then fetches only if OnCountChanged reported growth.
            do
            {
                try
                {
                    await WaitForNewMessagesAsync();
                    if (_messagesArrived)
                    {
                        await ProcessMessages();
                        _messagesArrived = false;
                    }
                }
                catch (OperationCanceledException)
                {
                    Logger.Info("Listener for mailbox {EmailAddress} on server {MailServer} stopped.", EmailAddress, Host);
                    break;
                }
            }
            while (_cancellationTokenSource.IsCancellationRequested == false);
            // Also reached when the loop condition sees cancellation without an exception being
            // thrown.
            Logger.Info("Listener for mailbox {EmailAddress} on server {MailServer} stopped.", EmailAddress, Host);
        }

        /// <summary>
        /// Asynchronously waits for new messages in the mailbox.
        /// </summary>
        private async Task WaitForNewMessagesAsync()
        {
            while (true)
            {
                try
                {
                    // With IDLE, the wait lasts up to two minutes. The done token then ends the
                    // idle without throwing, and IdleAsync runs another pass.
                    if (_client.Capabilities.HasFlag(ImapCapabilities.Idle))
                    {
                        _ctsIdle = new CancellationTokenSource(new TimeSpan(0, 2, 0));
                        try
                        {
                            // The first token ends IDLE normally; the second, from Stop, makes it
                            // throw OperationCanceledException.
                            await _client.IdleAsync(_ctsIdle.Token, _cancellationTokenSource.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            Logger.Info("Listener for mailbox {EmailAddress} on server {MailServer} stopped.", EmailAddress, Host);
                            throw;
                        }
                        finally
                        {
                            // Disposed and cleared in every case, so OnCountChanged only cancels a
                            // live idle source.
                            _ctsIdle.Dispose();
                            _ctsIdle = null;
                        }
                    }
                    else
                    {
                        // Without IDLE, it waits one minute and sends NOOP so the server can
                        // report new messages, which raises CountChanged.
                        await Task.Delay(new TimeSpan(0, 1, 0), _cancellationTokenSource.Token);
                        await _client.NoOpAsync(_cancellationTokenSource.Token);
                    }
                    // Returns after a single wait either way; the caller decides whether to fetch.
                    return;
                }
                catch (MailKit.Net.Imap.ImapProtocolException)
                {
                    // A protocol or I/O error reconnects and retries the wait.
                    await ReconnectAsync();
                }
                catch (System.IO.IOException)
                {
                    await ReconnectAsync();
                }
            }
        }


        /// <summary>
        /// Event delegate invoked when new messages arrive in the mailbox.
        /// </summary>
        /// <param name="sender">Event parameter.</param>
        /// <param name="e">Event parameter.</param>
        private void OnCountChanged(object sender, EventArgs e)
        {
            var folder = (ImapFolder)sender;

            // Compares the server count with the recorded count. With 40 recorded and a count of
            // 43, three messages arrived. The handler only logs and sets flags; fetching is left
            // to IdleAsync.
            if (folder.Count > _messagesList.Count)
            {
                var arrived = folder.Count - _messagesList.Count;
                if (arrived > 1)
                {
                    Logger.Trace("{MessageCnt} new messages have arrived.", arrived);
                }
                else
                {
                    Logger.Trace("{MessageCnt} new message has arrived.", 1);
                }
                _messagesArrived = true;

                // Ending IDLE here lets IdleAsync fetch at once instead of after the two-minute
                // timeout.
                if (_ctsIdle != null)
                {
                    _ctsIdle.Cancel();
                }
            }
        }

        /// <summary>
        /// Event delegate invoked when message has been expunged from the mailbox.
        /// </summary>
        /// <param name="sender">Event parameter.</param>
        /// <param name="e">Event parameter.</param>
        private void OnMessageExpunged(object sender, MessageEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            if (_messagesList == null)
            {
                return;
            }
            var folder = (ImapFolder)sender;
            // Removing by index keeps the list aligned with sequence numbers. With 43 recorded and
            // index 5 expunged, 42 remain, and the next fetch starts at 42.
            if (e.Index < _messagesList.Count)
            {
                var message = _messagesList[e.Index];
                Logger.Trace("{MailFolder}: message #{MessageIdx} has been expunged: {2}", folder, e.Index, message?.Envelope?.Subject);
                _messagesList.RemoveAt(e.Index);
            }
            else
            {
                // An index beyond the recorded list leaves it unchanged.
                Logger.Trace("{MailFolder}: message #{MessageIdx} has been expunged.", folder, e.Index);
            }
        }

        /// <summary>
        /// Handles the disposal of the disposable resources of the current object.
        /// </summary>
        public void Dispose()
        {
            // Disposes the client and token source without cancelling them first.
            _client?.Dispose();
            _cancellationTokenSource?.Dispose();
        }

        #region Queue processing

        /// <summary>
        /// Queues processing of the specific message summary.
        /// </summary>
        /// <param name="messageSummary">The message summary.</param>
        private async Task QueueDeliveryStatusNotificationProcessing(IMessageSummary messageSummary)
        {
            // Summaries without a UID, or calls made while the inbox is unavailable, are ignored.
            if (messageSummary == null || messageSummary.UniqueId == null || (_client?.Inbox == null))
            {
                return;
            }
            try
            {
                // The full message is downloaded by UID. Any failure here or while queuing is
                // logged and swallowed, so one bad message does not stop the rest of the batch.
                var message = await GetMessageAsync(messageSummary.UniqueId);
                QueueDeliveryStatusNotificationProcessing(message);
            }
            catch (Exception exc)
            {
                Logger.Warn(exc, "Error queuing delivery status notification for processing.");
            }
        }

        /// <summary>
        /// Gets the email message.
        /// </summary>
        /// <param name="uniqueId">The unique identifier of the message.</param>
        /// <returns>The email message.</returns>
        public async Task<MimeMessage> GetMessageAsync(UniqueId uniqueId)
        {
            // No cancellation token is passed, so Stop does not interrupt a download in progress.
            return await _client.Inbox.GetMessageAsync(uniqueId);
        }

        /// <summary>
        /// Queues the delivery status notification processing.
        /// </summary>
        /// <param name="message">The message.</param>
        private void QueueDeliveryStatusNotificationProcessing(MimeMessage message)
        {
            // Only a multipart/report body whose report-type is delivery-status, compared
            // case-insensitively, is processed.
            if (!(message?.Body is MultipartReport report)
             || report.ReportType == null
             || !report.ReportType.Equals("delivery-status", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            foreach (var deliveryStatus in report.OfType<MessageDeliveryStatus>())
            {
                if (deliveryStatus.StatusGroups == null)
                {
                    continue;
                }
                if (deliveryStatus.StatusGroups.Count < 1)
                {
                    continue;
                }
                // The index starts at 1 to skip group 0, the per-message fields; the later groups
                // describe one recipient each. With a single group the loop does not run.
                for (int recipientGroupIndex = 1; recipientGroupIndex < deliveryStatus.StatusGroups.Count; recipientGroupIndex++)
                {
                    // Original-Recipient is preferred, with Final-Recipient as the fallback. The
                    // value only filters out groups that name no recipient.
                    string deliveryStatusInfo = deliveryStatus.StatusGroups[recipientGroupIndex]?["Original-Recipient"]
                        ?? deliveryStatus.StatusGroups[recipientGroupIndex]?["Final-Recipient"];

                    if (String.IsNullOrWhiteSpace(deliveryStatusInfo))
                    {
                        continue;
                    }
                    // The Action field of this recipient group becomes DeliveryResult and may be
                    // null.
                    string action = deliveryStatus.StatusGroups[recipientGroupIndex]?["Action"];

                    Logger.Info("Delivery notification {DeliveryNotification} ({DeliveryNotificationId}) received in reply to {InReplyTo}.",
                        message.Subject,
                        message.MessageId,
                        message.InReplyTo);

                    // The message is serialized inside the loop, so a report with three recipient
                    // groups produces three tasks, each carrying the full message.
                    var messageBodyBase64 = Convert.ToBase64String(DownloadMessage(message));

                    // AddTask returns an id that is used only for the trace log.
                    var taskId = _taskManager.AddTask(_permanentVault, TaskQueueId, TaskType, new DeliveryNotificationTaskDirective
                    {
                        MessageId = message.MessageId,
                        MessageBodyBase64 = messageBodyBase64,
                        MessageSubject = message.Subject,
                        InReplyTo = message.InReplyTo,
                        DeliveryResult = action,
                        EmailNotificationsNvsNamespace = _emailNotificationsNvsNamespace
                    });

                    Logger.Trace("Queued {TaskType} task {TaskID} for processing of delivery notification {DeliveryNotificationId} in queue {TaskQueueId}.",
                        TaskType,
                        taskId,
                        message.MessageId,
                        TaskQueueId);
                }
            }
        }

        /// <summary>
        /// Downloads the e-mail message in the ".eml" format to file.
        /// </summary>
        /// <param name="message">Message to download.</param>
        /// <returns>Contents of the message file.</returns>
        private static byte[] DownloadMessage(MimeMessage message)
        {
            byte[] content;
            // The temporary directory is cleaned when this block ends, so the file is read back
            // before then. If it has no directory, DownloadMessageToFile throws and the caller's
            // catch logs the error.
            using (var fileDownloadLocation = new MFilesAPI.Extensions.FileDownloadLocation { CleanDirectoryOnDisposal = true })
            {
                var messageFilePath = DownloadMessageToFile(message, fileDownloadLocation.Directory?.FullName);
                content = File.ReadAllBytes(messageFilePath);
                Logger.Trace("Downloaded message to file {MessageFilePath}.", messageFilePath);
            }
            return content;
        }

        /// <summary>
        /// Downloads the e-mail message in the ".eml" format to file.
        /// </summary>
        /// <param name="message">Message to download.</param>
        /// <param name="folder">Folder to download message to.</param>
        /// <returns>The path to the downloaded file.</returns>
        private static string DownloadMessageToFile(MimeMessage message, string folder)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message", "E-mail message was null.");
            }

            if (String.IsNullOrWhiteSpace(folder))
            {
                throw new ArgumentNullException("folder", "Folder for e-mail download not set.");
            }
           
            // A GUID file name keeps concurrent downloads into the same folder from overwriting
            // each other.
            var messageFilePath = Path.Combine(folder, $"{Guid.NewGuid():D}.eml");
            using (var stream = new FileStream(messageFilePath, FileMode.Create))
            {
                message.WriteTo(stream);
            }
            return messageFilePath;
        }

        #endregion
    }
}
