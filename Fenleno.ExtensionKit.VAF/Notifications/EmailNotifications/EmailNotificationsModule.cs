/*
 * Sends e-mail notifications for matching rules and manages the mail servers behind them. Send
 * builds an EmailMessage from the object or the vault-search result, adds recipients, and either
 * sends it once or sends one copy per recipient through SendEmail. SendEmail uses the outgoing
 * server and, when delivery notifications are requested, makes sure the incoming listener is
 * running and records the returned message ID in Named Value Storage. The constructor and
 * OnConfigUpdate both pass through UpdateMailServerConnections, which compares the old and new
 * configuration to decide whether to start, stop or restart both servers. The incoming server is
 * shared through a locked property and runs inside a named background operation.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using Newtonsoft.Json;
using Serilog;
using Serilog.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Common.Email;
using Fenleno.ExtensionKit.VAF.Common.Email.MailServers;
using Fenleno.ExtensionKit.VAF.Common.NamedValueStorage;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.VAF.Config.Email;
using Fenleno.VAF.Helpers.Extensions;
using EmailMessage = Fenleno.ExtensionKit.VAF.Common.Email.EmailMessage;

namespace Fenleno.ExtensionKit.VAF.Notifications.EmailNotifications
{
    public class EmailNotificationsModule : NotificationsModule<Config.Email.Configuration, EmailNotificationRule, EmailNotification, AdvancedModuleSettings>
    {
        /// <summary>
        /// Static, so every instance of this module shares one lock around the incoming server.
        /// </summary>
        private static readonly object _lock = new object();
        private OutgoingMailServer _outgoingMailServer;
        private IncomingMailServer _incomingMailServer;
        private BackgroundOperationManager _bgOpsManager;

        private readonly CustomDomainCommand TestConnectionCommand;

        public const string IncomingMailServerListenerBgOp = "Incoming mail server listener";
        public const string NvsNamespace = "Fenleno.ExtensionKit.VAF.EmailNotifications";
        private readonly Vault _vault;

        public override ushort EventId => 8090;
        public override string Key => "EmailNotifications";
        public override string Name => "Extended e-mail notifications";
        public override string Description => "Define rules for sending advanced e-mail notifications.";

        /// <summary>
        /// Replacing the instance stops the previous one under the lock, so the old listener is
        /// stopped before the field changes.
        /// </summary>
        public IncomingMailServer IncomingMailServer
        {
            get { lock (_lock) return _incomingMailServer; }
            set
            {
                lock (_lock)
                {
                    if (_incomingMailServer != null)
                        _incomingMailServer.Stop();

                    _incomingMailServer = value;
                }
            }
        }

        /// <summary>
        /// Created lazily: when the field is null and Config.MailServer is set, the getter builds a
        /// server from it. After StopOutgoingEmailServer clears the field, the next read rebuilds
        /// it from the current Config.MailServer.
        /// </summary>
        public OutgoingMailServer OutgoingMailServer
        {
            get
            {
                if (_outgoingMailServer is null && Config?.MailServer != null)
                {
                    Log.Verbose("Initializing e-mail server.");

                    _outgoingMailServer = new OutgoingMailServer(Config.MailServer);
                }

                return _outgoingMailServer;
            }

            private set
            {
                _outgoingMailServer = value;
            }
        }

        public BackgroundOperationManager BgOpsManager
        {
            get => _bgOpsManager;
            // Only the first non-null assignment is kept; any later assignment is ignored.
            private set { if (_bgOpsManager is null) _bgOpsManager = value; }
        }

        public EmailNotificationsModule(IApplicationLicense license, Fenleno.ExtensionKit.VAF.Config.Configuration configuration, Vault vault, BackgroundOperationManager bgOpsManager) : base(license, configuration)
        {
            // These log properties apply only inside the using blocks, so they tag the messages
            // written during construction.
            using (LogContext.PushProperty("ModuleKey", Key))
            using (LogContext.PushProperty("ModuleName", Name))
            using (LogContext.PushProperty("EventId", EventId))
            {
                BgOpsManager = bgOpsManager;
                _vault = vault;

                TestConnectionCommand = new CustomDomainCommand
                {
                    ID = "TestConnection",
                    Blocking = true,
                    DisplayName = "Test conn.",
                    HelpText = "Test connection",
                    Execute = TestConnection,
                };
                Commands?.Add(TestConnectionCommand);
                // The old configuration is passed as null, so a non-null email configuration
                // always leads to Start, whatever its Enabled flag.
                UpdateMailServerConnections(vault, null, GetConfigFromAppConfig(configuration));
            }
        }

        public sealed override Config.Email.Configuration GetConfigFromAppConfig(Fenleno.ExtensionKit.VAF.Config.Configuration appConfig)
        {
            return appConfig?.EmailNotifications;
        }

        /// <summary>
        /// Returns true without sending when the module or the rule is disabled, so those cases
        /// count as handled rather than failed.
        /// </summary>
        protected override bool Send(EmailNotificationRule rule, ObjVerEx obj, ObjVerEx vaultSearchResult, bool comRetry = false)
        {
            if (!Enabled || rule is null || !rule.Enabled)
                return true;

            // With ValueFrom set to VaultSearch, the message and the editor lookup use the search
            // result instead of the triggering object.
            if (rule.Notification?.ValueFrom == Fenleno.ExtensionKit.VAF.Config.Common.ValueFrom.VaultSearch)
                obj = vaultSearchResult;

            // A null message is reported as a failure.
            var message = CreateEmailMessage(obj, rule, comRetry);

            if (message is null)
            {
                return false;
            }

            // Recipients taken from every editor in the object's history are added to To, on top
            // of any configured recipients.
            if (rule.NotifyEveryone)
            {
                foreach (var email in FetchEmailsFromAllObjectEditors(obj))
                {
                    message.To?.Add(email);
                }
            }

            if (rule.EmailSendType == EmailSendType.Standard)
            {
                return SendEmail(message, rule, obj);
            }
            else if (rule.EmailSendType == EmailSendType.SeparateEmails)
            {
                bool anyFailed = true;
                
                // The list is copied because the loop clears and refills message.To for each
                // recipient. Example: To = a, b, c and CC = x. The first message goes to a with CC
                // x. If it succeeds, CC is cleared, so b and c each get a message with no CC. If
                // it fails, x stays on the next attempt.
                foreach (var to in new List<string>(message.To))
                {
                    message.To.Clear();
                    message.To.Add(to);

                    // SendEmail is evaluated before the &&, so every recipient is attempted even
                    // after a failure. The result stays true only if every send returned true.
                    // CC and BCC recipients get only the first message that goes out.
                    var sent = SendEmail(message, rule, obj);
                    if (sent)
                    {
                        message.CC?.Clear();
                        message.BCC?.Clear();
                    }

                    anyFailed = sent && anyFailed;
                }

                return anyFailed;
            }
            else
            {
                // An unknown send type is logged and falls through to return false.
                Log.Warning("Unrecognized email send type {SendType}.", rule?.EmailSendType.ToString());
            }

            return false;
        }

        /// <summary>
        /// Does nothing while the module is disabled. A null outgoing server is skipped without
        /// error.
        /// </summary>
        protected override void TestConnection()
        {
            if (!Enabled)
                return;

            using (LogContext.PushProperty("ModuleKey", Key))
            using (LogContext.PushProperty("ModuleName", Name))
            using (LogContext.PushProperty("EventId", EventId))
            {
                OutgoingMailServer?.TryTestConnection();
            }
        }

        /// <summary>
        /// With retry set, construction runs inside the base Retry helper keyed by the object ID.
        /// Otherwise it runs once directly. In both paths editors are added when NotifyEveryone is
        /// set.
        /// </summary>
        private EmailMessage CreateEmailMessage(ObjVerEx src, EmailNotificationRule rule, bool retry)
        {
            EmailMessage message = null;

            if (retry)
            {
                Retry(src.ObjID, () =>
                    {
                        message = new EmailMessage(src, rule.Notification);
                        if (rule.NotifyEveryone)
                        {
                            foreach (var email in FetchEmailsFromAllObjectEditors(src))
                            {
                                message.To.Add(email);
                            }
                        }
                    });
            }
            else
            {
                message = new EmailMessage(src, rule.Notification);
                if (rule.NotifyEveryone)
                {
                    foreach (var email in FetchEmailsFromAllObjectEditors(src))
                    {
                        message.To.Add(email);
                    }
                }
            }
            return message;
        }

        /// <summary>
        /// Walks every version in the history and reads its Last Modified By lookup. Missing IDs
        /// and IDs at or below zero are skipped, as are users without an e-mail address. The
        /// HashSet removes duplicates. Example: versions modified by users 5, 5 and 7 give at most
        /// two addresses.
        /// </summary>
        private HashSet<string> FetchEmailsFromAllObjectEditors(ObjVerEx obj)
        {
           HashSet<string> retVal = new HashSet<string>();
            foreach (var version in obj.History)
            {
                int? lastModifiedUserId = null;

                var userProperty = version.GetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModifiedBy);
                lastModifiedUserId = userProperty?.Value?.GetValueAsLookup()?.Item;
                if (lastModifiedUserId is null)
                {
                    Log.Verbose("Trying to fetch user that last modified {Obj} from history failed because Last Modified property not found on object.", obj?.UniqueObjectID());
                }

                if (lastModifiedUserId == null || lastModifiedUserId <= 0)
                    continue;

                var email = obj.Vault.UserOperations.GetLoginAccountOfUser((int)lastModifiedUserId)?.EmailAddress;
                if (string.IsNullOrEmpty(email))
                    continue;

                retVal.Add(email);
            }
            return retVal;
        }

        /// <summary>
        /// Returns false instead of throwing. Any exception, including a missing server, is logged
        /// as a warning.
        /// </summary>
        private bool SendEmail(EmailMessage message, EmailNotificationRule rule, ObjVerEx obj)
        {
            try
            {
                Log.Verbose("Sending e-mail message {Email} for object {Obj}.", message, obj?.UniqueObjectID());

                if (OutgoingMailServer is null)
                    throw new Exception("Server is not configured");

                // A delivery notification is requested only when both the server configuration and
                // the rule enable it.
                var requestDeliveryNotification = Config?.MailServer?.DeliveryNotificationEnabled == true && rule?.RequestDeliveryNotification == true;

                if (requestDeliveryNotification)
                {
                    // Before sending, the listener is rebuilt when it is missing, disconnected or
                    // unauthenticated, and started again when it is only stopped.
                    if (IncomingMailServer is null || !IncomingMailServer.IsConnected() || !IncomingMailServer.IsAuthenticated())
                    {
                        RestartIncomingEmailServer();
                    }
                    else if (IncomingMailServer.IsStopped())
                    {
                        StartIncomingEmailServer(Config?.MailServer);
                    }
                }

                // The message ID returned by the server is the key under which the delivery
                // notification settings are stored.
                var messageId = OutgoingMailServer?.Send(message, requestDeliveryNotification);

                Log.Information("Sent e-mail message {Email} for object {Obj}.", message, obj?.UniqueObjectID());

                // The settings are saved only after a send that did not throw.
                if (requestDeliveryNotification)
                {
                    SaveDeliveryNotificationSettingsToNvs(rule.DeliveryNotificationSettings, obj, messageId);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error sending e-mail message {Email} for object {Obj}.", message, obj?.UniqueObjectID());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the object version and the save-as-file flag as JSON under the message ID in this
        /// module's NVS namespace. Returns false for null settings, a null object or a blank
        /// message ID. Storage errors are logged and never thrown.
        /// </summary>
        private static bool SaveDeliveryNotificationSettingsToNvs(DeliveryNotificationSettings settings, ObjVerEx obj, string messageId)
        {
            if (settings is null || obj is null || string.IsNullOrWhiteSpace(messageId))
                return false;

            try
            {
                var valueToSave = new EmailNotificationNvs
                {
                    ObjVerID = MFUtils.ObjVerString(obj.ObjVer),
                    SaveDeliveryNotification = settings.SaveAsFileToObject
                };

                NamedValueStorageOperations.TrySetValueToNVS(obj.Vault, messageId, JsonConvert.SerializeObject(valueToSave), NvsNamespace, MFNamedValueType.MFNamedValueTypeText);
                Log.Verbose("Set message {MessageId} NVS key to object {Obj}.", messageId, obj?.UniqueObjectID());
                return true;
            }
            catch (Exception)
            {
                Log.Warning("Unable to save e-mail info to Named Value Storage.");
                return false;
            }
        }

        /// <summary>
        /// Rules with NotifyEveryone are skipped because their recipients come from the object's
        /// editors. Only a null To is reported; an empty To passes.
        /// </summary>
        public override IEnumerable<ValidationFinding> Validate(Config.Email.Configuration config)
        {
            var findings = base.Validate(config)?.ToList() ?? new List<ValidationFinding>();

            foreach (var rule in config?.Rules ?? new List<EmailNotificationRule>())
            {
                if (rule is null || rule.NotifyEveryone)
                    continue;

                if (rule.Notification?.To is null)
                {
                    findings.Add(new ValidationFinding(ValidationFindingType.Error, rule.Name, "Email To property must contain at least one value."));
                }
            }

            return findings;
        }

        public override void OnConfigUpdate(Vault vault, Config.Email.Configuration oldConfig, Config.Email.Configuration newConfig)
        {
            // The base update runs first, then the mail server connections are adjusted to the new
            // configuration.
            base.OnConfigUpdate(vault, oldConfig, newConfig);
            UpdateMailServerConnections(vault, oldConfig, newConfig);
        }

        /// <summary>
        /// The checks are ordered from coarse to fine: null configurations, then Enabled, then
        /// MailServer, then equality. Example: old and new are both enabled with server settings
        /// that Equals reports as different, so every earlier test fails and Restart runs. Equal
        /// settings leave both servers untouched.
        /// </summary>
        private bool UpdateMailServerConnections(Vault vault, Config.Email.Configuration oldConfig, Config.Email.Configuration newConfig)
        {
            if (newConfig is null && oldConfig is null)
                return false;

            if (newConfig is null)
                return Stop();

            if (oldConfig is null)
                return Start(newConfig);

            if (!oldConfig.Enabled && !newConfig.Enabled)
                return false;

            if (!oldConfig.Enabled)
                return Start(newConfig);

            if (!newConfig.Enabled)
                return Stop();

            if (oldConfig.MailServer is null && newConfig.MailServer is null)
                return false;

            if (oldConfig.MailServer is null)
                return Start(newConfig);

            if (newConfig.MailServer is null)
                return Stop();

            if (oldConfig.MailServer.Equals(newConfig.MailServer))
                return false;

            return Restart(newConfig);
        }

        /// <summary>
        /// Builds a new outgoing server and explicitly stops the current listener before starting a
        /// fresh one.
        /// </summary>
        private bool Restart(Config.Email.Configuration configuration)
        {
            StartOutgoingEmailServer(configuration?.MailServer);

            RestartIncomingEmailServer(configuration?.MailServer);

            return true;
        }

        /// <summary>
        /// Uses the module's current configuration. SendEmail calls this when the listener is
        /// unusable.
        /// </summary>
        private void RestartIncomingEmailServer()
        {
            RestartIncomingEmailServer(Config?.MailServer);
        }

        private void RestartIncomingEmailServer(MailServerConfig config)
        {
            IncomingMailServer?.Stop();

            StartIncomingEmailServer(config);
        }

        /// <summary>
        /// The outgoing server is replaced without being stopped. The previous incoming server is
        /// stopped by the property setter when a new one is assigned.
        /// </summary>
        private bool Start(Config.Email.Configuration configuration)
        {
            StartOutgoingEmailServer(configuration?.MailServer);

            StartIncomingEmailServer(configuration?.MailServer);

            return true;
        }

        /// <summary>
        /// A failing constructor leaves the previous outgoing server in place and only logs a
        /// warning.
        /// </summary>
        private void StartOutgoingEmailServer(MailServerConfig config)
        {
            try
            {
                OutgoingMailServer = new OutgoingMailServer(config);

                Log.Verbose("Initialized outgoing e-mail server.");
            }
            catch (Exception e)
            {
                Log.Warning(e, "Invalid outgoing e-mail server configuration.");
            }
        }

        private void StartIncomingEmailServer(MailServerConfig config)
        {
            // Listener operations with this name that are still active are cancelled first, even
            // when no new listener is going to start.
            var bgOperations = BgOpsManager?.GetBackgroundOperations()?.Where(op => op?.Name == IncomingMailServerListenerBgOp && !op.Cancelled);

            foreach (var op in bgOperations ?? new List<BackgroundOperation>())
            {
                op?.Cancel(false);
            }

            // Without listener settings, the method returns after cancelling the background
            // operations and creates no server.
            if (config?.DeliveryNotificationsListener == null)
                return;

            if (config.DeliveryNotificationEnabled)
            {
                // A new instance is built from the given settings; the setter stops any previous one.
                IncomingMailServer = new IncomingMailServer(config);

                // The background operation reads the property when it runs, so it starts whichever
                // instance is current at that moment. It blocks on the asynchronous Start call
                // with the current vault.
                BgOpsManager?.RunOnce(IncomingMailServerListenerBgOp, () =>
                {
                    var incomingMailServer = IncomingMailServer;
                    if (incomingMailServer is null)
                        return;

                    incomingMailServer.Start(_vault).ConfigureAwait(false).GetAwaiter().GetResult();
                });
            }
        }
        /// <summary>
        /// Always returns true. The outgoing server is only dropped from the field.
        /// </summary>
        private bool Stop()
        {
            StopOutgoingEmailServer();
            // Stopping the listener leaves the instance in place until a later start replaces it.
            StopIncomingEmailServer();
            return true;
        }

        /// <summary>
        /// A missing listener is left as it is.
        /// </summary>
        private void StopIncomingEmailServer()
        {
            if (IncomingMailServer is null)
                return;

            IncomingMailServer.Stop();
        }

        private void StopOutgoingEmailServer()
        {
            OutgoingMailServer = null;
        }

        /// <summary>
        /// Handler for the dashboard command. It runs the connection test, then refreshes the
        /// dashboard when client operations are provided.
        /// </summary>
        private void TestConnection(IConfigurationRequestContext c, ClientOperations o)
        {
            TestConnection();

            if (o != null)
                o.RefreshDashboard(null);
        }
    }
}
