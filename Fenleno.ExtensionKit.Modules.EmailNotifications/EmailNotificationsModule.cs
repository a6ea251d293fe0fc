/*
 * Sends e-mail notifications for rules handled by the notifications base class, and manages the
 * outgoing and incoming mail server connections they use. The base class calls Send for one object
 * and SendDigestInSingleMail for a list of objects. Each builds an EmailMessage from the rule's
 * notification, then sends either one message or one per To recipient. When both the server config
 * and the rule ask for delivery notifications, the incoming listener is started or rebuilt before
 * sending, and single-object sends record the returned message ID in named value storage. Servers
 * are set up at construction and reconciled on every configuration update; the remaining overrides
 * turn the rule's property mappings into property updates.
 */
using Fenleno.ExtensionKit.Common;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using Fenleno.ExtensionKit.Common.Email.Config;
using Fenleno.ExtensionKit.Common.Email.EmailExceptions;
using Fenleno.ExtensionKit.Common.Email.MailServers;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Exceptions;
using Fenleno.ExtensionKit.Common.Email;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Modules;
using Fenleno.ExtensionKit.Modules.EmailNotifications.Exceptions;
using Fenleno.ExtensionKit.Modules.Notifications.Config;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using Fenleno.ExtensionKit.Modules.Notifications;
using Fenleno.ExtensionKit.Modules.EmailNotifications.Config;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using EmailMessage = Fenleno.ExtensionKit.Common.Email.EmailMessage;
using AdvancedModuleSettings = Fenleno.ExtensionKit.Common.Email.Config.AdvancedModuleSettings;

namespace Fenleno.ExtensionKit.Modules.EmailNotifications
{
  public class EmailNotificationsModule : Modules.Notifications.NotificationsModule<Config.Configuration, EmailNotificationRuleGroup, EmailNotificationRule, EmailNotification, AdvancedModuleSettings>
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Static, so this lock object is shared by every instance of this module in the process.
		/// </summary>
		private static readonly object SyncRoot = new object();

    /// <summary>
    /// Created lazily by the OutgoingMailServer getter or replaced by StartOutgoingEmailServer;
    /// null means no server until the next read rebuilds it.
    /// </summary>
    private OutgoingMailServer _outgoingMailServer;
    /// <summary>
    /// Delivery-notification listener; read and written only through the IncomingMailServer
    /// property, under SyncRoot.
    /// </summary>
    private IncomingMailServer _incomingMailServer;
    /// <summary>
    /// Vault handed to the incoming listener each time it is started.
    /// </summary>
    private readonly Vault _vault;
    /// <summary>
    /// Named value storage namespace for message records; also passed to each new incoming
    /// listener.
    /// </summary>
    private const string ModuleGuid = "Fenleno.ExtensionKit.VAF.EmailNotifications";

		/// <summary>
		/// EventID of the module.
		/// </summary>
		public override ushort EventId { get { return 8090; } }

		/// <summary>
		/// Unique key of the module.
		/// </summary>
		public override string Key { get { return "EmailNotifications"; } }

    public override string Name { get { return "E-mail Notifications"; } }

    public override string Description { get { return "Define rules for sending advanced e-mail notifications."; } }

    /// <summary>
    /// Handler for the dashboard Test connection command; the request context is ignored, and the
    /// dashboard is refreshed afterwards when client operations are supplied.
    /// </summary>
    private void TestConnection(IConfigurationRequestContext context, ClientOperations clientOperations)
    {
      TestConnection();
      clientOperations?.RefreshDashboard();
    }

    public IncomingMailServer IncomingMailServer
    {
      get { lock ( SyncRoot ) { return _incomingMailServer; } }
      // Inside the lock, the instance being replaced is stopped before the new value is stored;
      // assigning null therefore just stops and clears the listener.
      set
      {
        lock (SyncRoot)
        {
          _incomingMailServer?.Stop();
          _incomingMailServer = value;
        }
      }
    }

    public OutgoingMailServer OutgoingMailServer
    {
      // On first read after the field is cleared, a server is built from Config.MailServer if that
      // is set, so sends after StopOutgoingEmailServer get a fresh server while a mail server
      // config remains.
      get
      {
        if (_outgoingMailServer == null && Config?.MailServer != null)
        {
          Logger.Trace("Initializing e-mail server.");
          _outgoingMailServer = new OutgoingMailServer(Config.MailServer);
        }
        return _outgoingMailServer;
      }
      private set => _outgoingMailServer = value;
    }

		/// <summary>
		/// Registers the blocking Test connection command, then passes a null old configuration to
		/// UpdateMailServerConnections, which either stops on a null configuration or goes straight
		/// to Start.
		/// </summary>
		public EmailNotificationsModule(IApplicationLicense license, Config.Configuration configuration, EnvironmentsConfiguration env, Vault permanentVault, string vaultApplicationClassName, TaskManager taskManager) : 
		 base(license, configuration, env, vaultApplicationClassName, permanentVault, taskManager)
		{
      _vault = permanentVault;

      CustomDomainCommand testConnectionCommand = new CustomDomainCommand()
      {
        ID = "TestConnection",
        Blocking = true,
        DisplayName = "Test connection",
        HelpText = "Test connection",
        Execute = TestConnection
      };
      // If Commands is null the command is simply not registered.
      Commands?.Add(testConnectionCommand);

			UpdateMailServerConnections(null, configuration);
		}

    /// <summary>
    /// Returns the base run-once filter with event-triggered e-mail rules removed; rules of other
    /// types pass through unchanged. A null config, null rule list or null filter result gives null
    /// rather than an empty sequence.
    /// </summary>
    public override IEnumerable<TriggerBasedRule> GetRunOnceRules()
    {
      if (Config == null) return null;

      var rules = Config.Rules;
      if (rules == null) return null;

      var emailNotificationRules = rules.FilterRunOnceRules();
      if (emailNotificationRules == null) return null;

      return emailNotificationRules.Where(r => !(r is EmailNotificationRule erule) || erule.NotificationType != NotificationType.EventTriggered);
    }

    /// <summary>
    /// Only the outgoing server is tested; the logging scope tags entries with the module key, name
    /// and event ID.
    /// </summary>
    protected override void TestConnection()
    {
      if (!Enabled) return;

      using (ScopeContext.PushProperty("ModuleKey", Key))
      using (ScopeContext.PushProperty("ModuleName", Name))
      using (ScopeContext.PushProperty("EventId", EventId))
      {
        OutgoingMailServer?.TryTestConnection();
      }
    }

    /// <summary>
    /// Returns true when the module is disabled or the rule is missing or disabled, so these count
    /// as handled rather than failed. The source is the vault search result when the notification's
    /// ValueFrom is VaultSearch, otherwise the triggering object.
    /// </summary>
    protected override bool Send(EmailNotificationRule rule, ObjVerEx obj, ObjVerEx vaultSearchResult, bool comRetry = false)
    {
      if (!Enabled) return true;
      if (rule == null || !rule.Enabled) return true;
      var source = rule.Notification?.ValueFrom == ValueFromExt.VaultSearch ? vaultSearchResult : obj;

      EmailMessage message = CreateEmailMessage(source, rule, comRetry);
      if (message == null) return false;

      // Ensures To exists so the recipient loops below can add to it and copy it.
      message.To ??= new HashSet<string>();

      if (rule.NotifyEveryone)
      {
        // Adds the addresses of users who last modified any version of the source; the set drops
        // any already added when the message was created.
        foreach (string item in FetchEmailsAddresses(source))
        {
          message.To.Add(item);
        }
      }

      if (rule.EmailSendType == EmailSendToType.SingleEmail)
      {
        return SendEmail(message, rule, source);
      }
      else if (rule.EmailSendType == EmailSendToType.SeparateEmails)
      {
        // Reuses one message object and sends it to each recipient in turn. The list copy is
        // needed because To is cleared and refilled inside the loop. Returns true if at least one
        // send succeeded. Example: To {a, b, c} where only b fails gives three sends, one warning
        // for b, and true.
        bool isSent = false;
        foreach (string item in new List<string>(message.To))
        {
          message.To?.Clear();
          message.To?.Add(item);
          if (SendEmail(message, rule, source))
          {
            isSent = true;
            // CC and BCC recipients get only the first message that goes out.
            message.CC?.Clear();
            message.BCC?.Clear();
            continue;
          }

          // At this point To holds only the recipient whose send failed.
          Logger.Warn("E-mail message {Email} for object {Obj}, version {ObjVer} to recipient {Recipient} wasn't sent.", message, obj?.TryGetObjIDString(), obj.TryGetObjVerString(), message.To);
        }
        return isSent;
      }
      else
      {
        // Any other send type is logged and reported as a failure.
        Logger.Warn("Unrecognized email send type {SendType}.", rule.EmailSendType.ToString());
        return false;
      }
    }

    /// <summary>
    /// Digest counterpart of Send for a list of objects: same enable checks, but NotifyEveryone
    /// addresses are not added and, in separate mode, every recipient must succeed for true.
    /// </summary>
    protected override bool SendDigestInSingleMail(EmailNotificationRule rule, List<ObjVerEx> objs)
    {
      if (!Enabled) return true;
      if (rule == null || !rule.Enabled) return true;

      EmailMessage message = CreateDigestEmailMessage(objs, rule);
      if (message == null) return false;

      message.To ??= new HashSet<string>();

      if (rule.EmailSendType == EmailSendToType.SingleEmail)
      {
        return SendInSingleEmail(message, rule, objs);
      }
      else if (rule.EmailSendType == EmailSendToType.SeparateEmails)
      {
        // Starts true, so an empty To set yields true; one failed recipient makes the result false
        // for the rest of the loop.
        bool isAppDigestSent = true;


        foreach (string item in new List<string>(message.To))
        {
          message.To?.Clear();
          message.To?.Add(item);

          // SendInSingleEmail is called before the && so that a failure for an earlier recipient
          // does not skip the rest. CC and BCC recipients get only the first digest that goes out.
          bool isSent = SendInSingleEmail(message, rule, objs);
          if (isSent)
          {
            message.CC?.Clear();
            message.BCC?.Clear();
          }

          isAppDigestSent = isSent && isAppDigestSent;
        }

        return isAppDigestSent;
      }
      else
      {
        Logger.Warn("Unrecognized email send type {SendType}.", rule.EmailSendType.ToString());

        return false;
      }
    }

    /// <summary>
    /// Without retry the message is built once and exceptions reach the caller. With retry the
    /// build runs inside the base Retry helper keyed on the object ID, and the result is whatever
    /// the last run of the delegate assigned, or null if it never ran, which Send reports as a
    /// failure.
    /// </summary>
    private EmailMessage CreateEmailMessage(ObjVerEx src, EmailNotificationRule rule, bool retry)
    {
      EmailMessage message = null;

      if (!retry)
      {
        message = new EmailMessage(src, rule.Notification);

        if (rule.NotifyEveryone)
        {
          foreach (string item in FetchEmailsAddresses(src))
          {
            message.To.Add(item);
          }
        }

        return message;
      }

      Retry(src.ObjID, () =>
      {
        message = new EmailMessage(src, rule.Notification);

        if (rule.NotifyEveryone)
        {
          foreach (string item in FetchEmailsAddresses(src))
          {
            message.To.Add(item);
          }
        }
      });

      return message;
    }

    private EmailMessage CreateDigestEmailMessage(List<ObjVerEx> srcs, EmailNotificationRule rule)
    {
      // The digest message is built from all objects at once; NotifyEveryone addresses are not
      // added here.
      return new EmailMessage(srcs, rule.Notification);
    }

    /// <summary>
    /// Collects the e-mail addresses of the users recorded as Last Modified By on each version in
    /// the object's history. Versions without the property, with a missing or non-positive user ID,
    /// or whose login account has no address are skipped. The set keeps each address once, so a
    /// user who edited five versions appears once.
    /// </summary>
    private static HashSet<string> FetchEmailsAddresses(ObjVerEx obj)
    {
      HashSet<string> userEmails = new HashSet<string>();
      foreach (ObjVerEx historyItem in obj.History)
      {
        PropertyValue lastModifiedBy = historyItem.GetProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModifiedBy);
        if (lastModifiedBy == null) continue;

        int? userId = lastModifiedBy.Value?.GetValueAsLookup()?.Item;
        // A missing ID is only traced here; the pattern below then skips both missing and
        // zero-or-negative IDs.
        if (!userId.HasValue)
        {
          Logger.Trace("Trying to fetch user that last modified {Obj}, version {ObjVer}, failed because Last Modified property was not found on object.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
        }
        if (userId is null or <= 0) continue;

        // One login account lookup per history version, repeated for the same user on each version
        // they modified.
        LoginAccount user = obj.Vault.UserOperations.GetLoginAccountOfUser(userId.Value);
        string email = user?.EmailAddress;

        if (string.IsNullOrEmpty(email)) continue;

        userEmails.Add(email);
      }

      return userEmails;
    }

		#region DeliveryNotifications

		/// <summary>
		/// Sends one message and returns false on any exception after logging it, so callers decide
		/// per recipient. When delivery notifications are needed, the listener is rebuilt if it is
		/// missing, disconnected or unauthenticated, or just started if it is stopped, before the
		/// message goes out.
		/// </summary>
		private bool SendEmail(EmailMessage message, EmailNotificationRule rule, ObjVerEx obj)
    {
      try
      {
        Logger.Trace("Sending e-mail message {Email} for object {Obj}, version {ObjVer}.", message, obj?.TryGetObjIDString(), obj.TryGetObjVerString());

        if (OutgoingMailServer == null) { throw new Exception("Server is not configured"); }
        // Both the mail server setting and the rule must ask for delivery notifications; a null
        // rule counts as not asking.
        bool notificationsRequired = Config?.MailServer?.DeliveryNotificationEnabled == true && (rule?.RequestDeliveryNotification ?? false);

        string messageId;
        if (notificationsRequired)
        {
          if (IncomingMailServer == null
            || !IncomingMailServer.IsConnected()
            || !IncomingMailServer.IsAuthenticated())
          {
            RestartIncomingEmailServer();
          }
          else if (IncomingMailServer.IsStopped())
          {
            StartIncomingEmailServer(Config?.MailServer);
          }
        }

        // The returned ID becomes the key of the named value storage record written below.
        messageId = OutgoingMailServer?.Send(message, notificationsRequired);

        Logger.Info("Sent e-mail message {Email} for object {Obj}, version {ObjVer}.", message, obj?.TryGetObjIDString(), obj.TryGetObjVerString());

        if (notificationsRequired)
        {
          // The record holds the number of distinct addresses across To, CC and BCC; an address
          // listed in both To and CC counts once.
          HashSet<string> recipients = new HashSet<string>();
          foreach (string toEmail in message.To)
          {
            recipients.Add(toEmail);
          }

          foreach (string ccEmail in message.CC)
          {
            recipients.Add(ccEmail);
          }

          foreach (string bccEmail in message.BCC)
          {
            recipients.Add(bccEmail);
          }

          // The save result is not checked, and the save catches its own errors, so a storage
          // problem does not turn a sent message into a failure.
          SaveDeliveryNotificationSettingsToNvs(rule.DeliveryNotificationSettings, recipients.Count, obj, messageId);
        }
      }
      catch (Exception ex)
      {
        Logger.Warn(ex, "Error sending e-mail message {Email} for object {Obj}, version {ObjVer}.", message, obj?.TryGetObjIDString(), obj.TryGetObjVerString());

        return false;
      }

      return true;
    }

    /// <summary>
    /// Same flow as SendEmail for a digest, but a missing server raises EmailException, the message
    /// ID is not kept, and nothing is written to named value storage.
    /// </summary>
    private bool SendInSingleEmail(EmailMessage message, EmailNotificationRule rule, List<ObjVerEx> objs)
    {
      try
      {
        Logger.Trace("Sending e-mail message {Email} for {ObjsCount} objects.", message, objs?.Count());

        if (OutgoingMailServer == null) throw new EmailException("Server is not configured");

        bool notificationsRequired = Config?.MailServer?.DeliveryNotificationEnabled == true && (rule?.RequestDeliveryNotification ?? false);

        if (notificationsRequired)
        {
          if (IncomingMailServer == null
            || !IncomingMailServer.IsConnected()
            || !IncomingMailServer.IsAuthenticated())
          {
            RestartIncomingEmailServer();
          }
          else if (IncomingMailServer.IsStopped())
          {
            StartIncomingEmailServer(Config?.MailServer);
          }
        }

        OutgoingMailServer?.Send(message, notificationsRequired);

        Logger.Info("Sent e-mail message {Email} for {ObjsCount} objects.", message, objs?.Count());

        if (notificationsRequired)
        {
          HashSet<string> recipients = new HashSet<string>();

          foreach (string toEmail in message.To)
          {
            recipients.Add(toEmail);
          }

          foreach (string ccEmail in message.CC)
          {
            recipients.Add(ccEmail);
          }

          foreach (string bccEmail in message.BCC)
          {
            recipients.Add(bccEmail);
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Warn(ex, "Error sending e-mail message {Email} for {ObjsCount} objects.", message, objs?.Count());

        return false;
      }

      return true;
    }

    /// <summary>
    /// Stores a JSON record under the message ID in this module's named value storage namespace.
    /// Returns false without writing when settings or object are null or the message ID is blank,
    /// and false when writing throws.
    /// </summary>
    private static bool SaveDeliveryNotificationSettingsToNvs(DeliveryNotificationSettings settings, int totalRecipients, ObjVerEx obj, string messageId)
    {
      if (settings is null || obj is null || string.IsNullOrWhiteSpace(messageId)) return false;

      try
      {
        // The record holds the object version string, the expected recipient count and the setting
        // for saving a received notification as a file to the object.
        EmailNotificationNvs emailNotificationInfo = new EmailNotificationNvs()
        {
          ObjVerID = MFUtils.ObjVerString(obj.ObjVer),
          TotalNotifications = totalRecipients,
          SaveDeliveryNotification = settings.SaveAsFileToObject
        };

        NamedValueStorageOperations.TrySetValueToNVS(obj.Vault, messageId, JsonConvert.SerializeObject(emailNotificationInfo), ModuleGuid, MFNamedValueType.MFNotDefinedType);

        Logger.Trace("Set message {MessageId} NVS key to object {Obj}, version {ObjVer}.", messageId, obj?.TryGetObjIDString(), obj.TryGetObjVerString());

        return true;
      }
      catch (Exception)
      {
        Logger.Warn("Unable to save e-mail info to Named Value Storage.");

        return false;
      }
    }
    #endregion DeliveryNotifications

    /// <summary>
    /// Adds, to the base findings, an error for each rule that neither notifies everyone nor has a
    /// To value. A null base result or null rule list is treated as empty, and null rules are
    /// skipped.
    /// </summary>
    public override IEnumerable<ValidationFinding> Validate(Config.Configuration config)
    {
      List<ValidationFinding> validationFindings = base.Validate(config)?.ToList() ?? new List<ValidationFinding>();

      IEnumerable<EmailNotificationRule> emailNotificationRules = config?.Rules ?? new List<EmailNotificationRule>();
      foreach (EmailNotificationRule emailNotificationRule in emailNotificationRules)
      {
        if (emailNotificationRule != null && !emailNotificationRule.NotifyEveryone && emailNotificationRule.Notification?.To == null)
        {
          validationFindings.Add(new ValidationFinding(ValidationFindingType.Error, emailNotificationRule.Name, "Email To property must contain at least one value."));
        }
      }

      return validationFindings;
    }

    /// <summary>
    /// Base handling runs first, then the mail server connections are brought in line with the
    /// change.
    /// </summary>
    public override void OnConfigUpdate(Vault vault, Config.Configuration oldConfig, Config.Configuration newConfig, EnvironmentsConfiguration env)
    {
      using (ScopeContext.PushProperty("ModuleKey", Key))
      using (ScopeContext.PushProperty("ModuleName", Name))
      {
        base.OnConfigUpdate(vault, oldConfig, newConfig, env);
        UpdateMailServerConnections(oldConfig, newConfig);
      }
    }

    /// <summary>
    /// Picks start, stop, restart or nothing from the old and new configuration, checking cases in
    /// order and returning at the first match; true means an action ran. Example: both enabled with
    /// old server A and new server B not equal gives Restart, while equal servers give false and
    /// keep the current connections. Going from disabled to enabled always starts, even with the
    /// same server.
    /// </summary>
    private bool UpdateMailServerConnections(Config.Configuration oldConfig, Config.Configuration newConfig)
    {
      using (ScopeContext.PushProperty("ModuleKey", Key))
      using (ScopeContext.PushProperty("ModuleName", Name))
      using (ScopeContext.PushProperty("EventId", EventId))
      {
        // new configuration is invalid
        if (newConfig == null)
        {
          return oldConfig == null ? false : Stop();
        }

        // no previous configuration, so start the connection
        if (oldConfig == null)
        {
          return Start(newConfig);
        }

        // nothing to do
        if (!oldConfig.Enabled && !newConfig.Enabled)
        {
          return false;
        }

        // new config enables the connection
        if (!oldConfig.Enabled)
        {
          return Start(newConfig);
        }

        // new config is to disable connection that was running
        if (!newConfig.Enabled)
        {
          return Stop();
        }

        // neither config has connection configuration
        if (oldConfig.MailServer == null)
        {
          if (newConfig.MailServer == null)
          {
            return false;
          }
        }

        // connection wasn't running, so start it
        if (oldConfig.MailServer == null)
        {
          return Start(newConfig);
        }

        // disable connection
        if (newConfig.MailServer == null)
        {
          return Stop();
        }

        // if server hasn't change, we don't need to do anything more
        if (oldConfig.MailServer.Equals(newConfig.MailServer))
        {
          return false;
        }

        // server has changed, restart
        return Restart(newConfig);
      }
    }

    /// <summary>
    /// Replaces the outgoing server and rebuilds the incoming listener from the new settings;
    /// always returns true.
    /// </summary>
    private bool Restart(Config.Configuration configuration)
    {
      StartOutgoingEmailServer(configuration?.MailServer);

      RestartIncomingEmailServer(configuration?.MailServer);

      return true;
    }

    private void RestartIncomingEmailServer()
    {
      // Uses the module's current configuration.
      RestartIncomingEmailServer(Config?.MailServer);
    }

    private void RestartIncomingEmailServer(MailServerConfig config)
    {
      // The old listener is cleared first, so a new one is built from the given settings. The
      // IncomingMailServer setter stops whatever instance it replaces.
      IncomingMailServer = null;

      StartIncomingEmailServer(config);
    }

    /// <summary>
    /// Unlike Restart, an existing listener is not cleared, so StartIncomingEmailServer reuses it
    /// if one is stored.
    /// </summary>
    private bool Start(Config.Configuration configuration)
    {
      StartOutgoingEmailServer(configuration?.MailServer);

      StartIncomingEmailServer(configuration?.MailServer);

      return true;
    }

    private void StartOutgoingEmailServer(MailServerConfig config)
    {
      // A null config leaves the current outgoing server in place; a constructor exception is
      // logged and also leaves it in place.
      if (config == null)
      {
        Logger.Trace("Outgoing e-mail server is not configured.");

        return;
      }

      try
      {
        OutgoingMailServer = new OutgoingMailServer(config);

        Logger.Trace("Initialized outgoing e-mail server.");
      }
      catch (Exception ex)
      {
        Logger.Warn(ex, "Invalid outgoing e-mail server configuration.");
      }
    }

    private void StartIncomingEmailServer(MailServerConfig config)
    {
      // Nothing happens unless a listener is configured and delivery notifications are enabled.
      if (config?.DeliveryNotificationsListener == null || !config.DeliveryNotificationEnabled)
      {
        return;
      }

      // An existing listener is reused; otherwise a new one is created and stored.
      IncomingMailServer = IncomingMailServer ?? new IncomingMailServer(TaskManager, config, ModuleGuid);

      // The listener's Start is awaited synchronously on a dedicated long-running task, so the
      // caller returns without waiting for it.
      new Task(() =>
      {
        using (ScopeContext.PushProperty("ModuleKey", Key))
        using (ScopeContext.PushProperty("ModuleName", Name))
        {
          // Reads the property again inside the task, so a listener replaced or cleared in the
          // meantime is the one started, or nothing runs.
          IncomingMailServer server = IncomingMailServer;
          if (server == null) return;

          server.Start(_vault).ConfigureAwait(false).GetAwaiter().GetResult();
        }
      }, TaskCreationOptions.LongRunning).Start();
    }

    /// <summary>
    /// Always returns true, so UpdateMailServerConnections reports a stop as an action.
    /// </summary>
    private bool Stop()
    {
      StopOutgoingEmailServer();

      StopIncomingEmailServer();

      return true;
    }

    private void StopIncomingEmailServer()
    {
      if (IncomingMailServer == null)
      {
        return;
      }

      // The listener is stopped but kept stored, so a later send that needs delivery notifications
      // starts it again or rebuilds it.
      IncomingMailServer.Stop();
    }

    private void StopOutgoingEmailServer()
    {
      // After clearing, the getter builds a new server from Config.MailServer on its next read if
      // that config is set.
      OutgoingMailServer = null;
    }

    /// <summary>
    /// Wraps the mapped property values for the source object into an UncommittedModification.
    /// </summary>
    protected override UncommittedModification SetProperties(EmailNotificationRule rule, ObjVerEx source, ObjVerEx vaultSearch)
    {
      return GetUncommittedModification(rule, source, vaultSearch);
    }

    protected override List<PropertyValue> GetProperties(EmailNotificationRule rule, ObjVerEx source, ObjVerEx vaultSearch)
    {
      // The source is passed as both host and target, so mappings read from and write to the same
      // object.
      IEnumerable<PropertyValue> updatedValues = GetUpdatedTargetProperties(source, source, vaultSearch, rule);

      return updatedValues?.ToList();
    }

    private UncommittedModification GetUncommittedModification(EmailNotificationRule rule, ObjVerEx source, ObjVerEx vaultSearch)
    {
      UncommittedModification uncommittedModification = new UncommittedModification();
      
      IEnumerable<PropertyValue> updatedValues = GetUpdatedTargetProperties(source, source, vaultSearch, rule);

      List<PropertyValue> propertiesUpdate = updatedValues?.ToList();
      if (propertiesUpdate == null)
      { 
        return uncommittedModification;
      }

      // No update entry is added when no mapping produced a value, leaving the modification empty.
      if (propertiesUpdate.Any())
      {
        uncommittedModification.ObjectsForUpdate?.Add(new ObjectForUpdate(source.TryGetObjIDString(), propertiesUpdate));
      }
      return uncommittedModification;
    }

    /// <summary>
    /// Each mapping gets objects through its ValueFrom from the host and the vault search result,
    /// builds a value for the target, and keeps it only when ShouldUpdateProperty agrees. A mapping
    /// that throws is logged and skipped when the rule's property error handling is Continue or the
    /// rule is null; otherwise the exception is wrapped in EmailNotificationRuleException and the
    /// remaining mappings are not processed.
    /// </summary>
    private IEnumerable<PropertyValue> GetUpdatedTargetProperties(ObjVerEx host, ObjVerEx target, ObjVerEx vaultSearch, EmailNotificationRule rule)
    {
      List<PropertyValue> updatedPropertyValues = new List<PropertyValue>();

      if (host == null || target == null)
      {
        return updatedPropertyValues;
      }

      var mappings = rule?.Mappings ?? new List<PropertySetterWithUpdateBehavior>();
      foreach (PropertySetterWithUpdateBehavior mapping in mappings)
      {
        try
        {
          var objectsFromVaultSearch = (mapping?.ValueFrom.GetObjects(host, vaultSearch, mapping.ExcludeSourceFromVaultSearchResults, mapping.StaticVaultSearchFilters, mapping.DynamicSearchFilters, mapping.SpecifySearchSort));
          var updatedProperty = (mapping?.CreatePropertyValue(objectsFromVaultSearch, target));
          if (ShouldUpdateProperty(mapping, target, updatedProperty))
          {
            updatedPropertyValues.Add(updatedProperty);
          }
        }
        catch (Exception ex)
        {
          Logger.Warn(ex, "Error setting property {Property}", mapping?.Property);
          if (rule != null && rule.PropertyErrorHandlingBehaviour != ErrorHandlingBehaviour.Continue)
          {
            throw new EmailNotificationRuleException(rule, ex);
          }
          Logger.Warn(ex, "Property error handling is set to Continue. Skipping setting property {Property}", mapping?.Property);
        }
      }

      return updatedPropertyValues;
    }

    /// <summary>
    /// A null mapping means the value is not kept; if the check throws, the error is logged and the
    /// value is kept, so a failing check still leads to an update.
    /// </summary>
    private bool ShouldUpdateProperty(PropertySetterWithUpdateBehavior mapping, ObjVerEx obj, PropertyValue newPropVal)
    {
      try
      {
        return mapping?.ShouldPropertyBeUpdated(obj, newPropVal) ?? false;
      }
      catch (Exception ex)
      {
        Logger.Warn(ex, "Error checking if property {Prop} on target object {Obj}, version {ObjVer}, should be updated.", mapping?.Property, obj?.TryGetObjIDString(), obj.TryGetObjVerString());

        return true;
      }
    }
  }
}
