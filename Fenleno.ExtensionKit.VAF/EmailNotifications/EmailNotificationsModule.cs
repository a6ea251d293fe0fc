/*
 * Turns matching notification rules into outgoing e-mails through one MailServer held by the
 * module, which the constructor and OnConfigUpdate build from the mail server settings or clear
 * when there are none. Send builds an EmailMessage from the triggering object or a vault search
 * result, can add every past editor of that object as a recipient, and then sends one combined
 * message or one per To address through SendEmail, which turns delivery exceptions into logged
 * warnings and false results. Validate adds a recipient check to the base validation.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFilesAPI;
using MimeKit;
using MimeKit.Text;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Runtime;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.EmailNotifications.Config;
using Fenleno.ExtensionKit.VAF.Notifications;
using Fenleno.ExtensionKit.VAF.Notifications.Config;
using Fenleno.VAF.Helpers.Extensions;
using Polly;
using MFiles.VAF.Configuration;
using System.Security.Authentication;
using System.Configuration;
using Username = System.String;
using Password = System.String;

namespace Fenleno.ExtensionKit.VAF.EmailNotifications
{
    public class EmailNotificationsModule : NotificationsModule<Config.Configuration, EmailRule, EmailNotification>
    {
        /// <summary>
        /// Null when no mail server is configured; a send then throws inside SendEmail's try block
        /// and is reported as a failed send.
        /// </summary>
        private MailServer Server { get; set; }

        public EmailNotificationsModule(
            ushort eventId,
            string name,
            string prettyName,
            string description,
            IApplicationLicense license,
            Config.Configuration configuration) :
            base(eventId, name, prettyName, description, license, configuration)
        {
            if (configuration?.MailServer != null)
            {
                this.Server = new MailServer(
                    host: configuration.MailServer.Host,
                    port: configuration.MailServer.Port,
                    username: configuration.MailServer.Username,
                    password: configuration.MailServer.Password,
                    localDomain: configuration.MailServer.LocalDomain,
                    security: configuration.MailServer.Security,
                    from: configuration.MailServer.From
                );
            }
            else
            {
                this.Server = null;
            }
        }

        protected override bool Send(EmailRule rule, ObjVerEx obj, ObjVerEx vaultSearchResult)
        {
            // A disabled module, a null rule or a disabled rule all count as handled: true is
            // returned and nothing is sent.
            if (!this.Enabled) { 
                return true; 
            }
            if (rule is null || rule.Enabled is false) 
            { 
                return true; 
            }
            var valueObj = obj;
            // With ValueFrom set to VaultSearch, the search result replaces the triggering object
            // both for building the message and for finding past editors.
            if (rule.Notification.ValueFrom == Common.Config.ValueFrom.VaultSearch)
            {
                valueObj = vaultSearchResult;
            }
            var message = new EmailMessage(valueObj, rule.Notification);
            if (message is null) 
            { 
                return false; 
            }

            // Editor addresses are added on top of the To addresses the notification already has.
            if (rule.NotifyEveryone)
            {
                foreach (var email in this.FetchEmailsFromAllObjectEditors(valueObj))
                {
                    message.To.Add(email);
                }
            }
            if (rule.EmailSendType == Notifications.Config.EmailSendType.CombinedEmail)
            {
                return this.SendEmail(message, rule, valueObj);
            }
            // Any send type other than the two known ones is logged and reported as a failure
            // without sending.
            if (rule.EmailSendType != Notifications.Config.EmailSendType.SeparateEmails)
            {
                Log.Warning("Unrecoginsed email send type {SendType} on rule: {Rule}.", rule?.EmailSendType.ToString(), rule?.Name);
                return false;
            }
            var ret = true;
            // The loop walks a copy because message.To is cleared and refilled with one address on
            // each pass; after the loop message.To holds only the last address.
            foreach (var email in new List<string>(message.To)) 
            {
                message.To.Clear();
                message.To.Add(email);
                // The result is true only if every single-recipient send succeeded; one failure
                // does not stop the remaining sends. CC and BCC recipients get only the first
                // message that goes out.
                var sent = this.SendEmail(message, rule, valueObj);
                if (sent)
                {
                    message.CC?.Clear();
                    message.BCC?.Clear();
                }
                ret &= sent;
            }
            return ret;
        }

        /// <summary>
        /// Collects the e-mail address of each user who last modified any version in the object's
        /// history; the HashSet keeps one copy per address, so versions edited by users 5, 5 and 7
        /// yield at most two addresses.
        /// </summary>
        private HashSet<string> FetchEmailsFromAllObjectEditors(ObjVerEx obj)
        {
            var emails = new HashSet<string>();
            foreach (ObjVerEx history in obj.History)
            {
                var lastModifiedProperty = history.GetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModifiedBy);

                var lastModifiedPropertyValueOrNull = lastModifiedProperty?.Value?.GetValueAsLookup()?.Item;

                if (lastModifiedPropertyValueOrNull is null)
                {
                    Log.Verbose("Trying to fetch user that last modified {Obj} from history failed because Last Modified property not found on object.", obj?.UniqueObjectID());
                }

                // A null lookup makes the lifted comparison false, so missing values fall through
                // here as well as IDs of zero or below.
                if (!(lastModifiedPropertyValueOrNull > 0))
                {
                    continue;
                }

                var lastModifiedUser = obj.Vault.UserOperations.GetLoginAccountOfUser(lastModifiedPropertyValueOrNull.Value);

                var email = lastModifiedUser?.EmailAddress;

                // Users with no login account or no e-mail address are skipped.
                if (string.IsNullOrEmpty(email))
                {
                    continue;
                }

                emails.Add(email);
            }

            return emails;
        }

        /// <summary>
        /// Wraps MailServer.Send so that any exception, including the wrapped one Send throws after
        /// its retries, becomes a warning in the log and a false result.
        /// </summary>
        private bool SendEmail(EmailMessage message, EmailRule rule, ObjVerEx obj)
        {
            try
            {
                Log.Verbose("Sending e-mail message {Email} for rule {Rule} on object {Obj}.", message, rule.Name, obj?.UniqueObjectID());

                this.Server.Send(message);

                Log.Information("Sent e-mail message {Email} for rule {Rule} on object {Obj}.", message, rule.Name, obj?.UniqueObjectID());
            }
            catch (Exception e)
            {
                this.Log.Warning(e, "Error sending e-mail message {Email} for rule {Rule} on object {Obj}.", message, rule.Name, obj?.UniqueObjectID());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts from the base findings, then adds an error for each rule that relies on an
        /// explicit recipient list but has a null To; rules with NotifyEveryone are exempt since
        /// editors supply the recipients.
        /// </summary>
        public override IEnumerable<ValidationFinding> Validate(Config.Configuration config)
        {
            var findings = (base.Validate(config) ?? Enumerable.Empty<ValidationFinding>()).ToList();
            if (findings is null)
            {
                findings = new List<ValidationFinding>();
            }

            foreach (var rule in config?.Rules ?? new List<EmailRule>())
            {
                if (rule is null|| rule.NotifyEveryone is true)
                {
                    continue;
                }
                if(rule.Notification?.To is null) 
                {
                    findings.Add(new ValidationFinding(
                        type: ValidationFindingType.Error,
                        context: rule.Name,
                        message: "Email To property must contain at least one value."));
                }
            }

            return findings;
        }

        /// <summary>
        /// The base update runs first. While the module is disabled the existing server is kept as
        /// it is; otherwise it is replaced only when the mail server settings compare unequal, and
        /// cleared when the new settings have none.
        /// </summary>
        public override void OnConfigUpdate(Vault vault, Config.Configuration oldConfig, Config.Configuration newConfig)
        {
            base.OnConfigUpdate(vault, oldConfig, newConfig);
            if(!Enabled)
            {
                return;
            }
            if (oldConfig?.MailServer == newConfig?.MailServer)
            {
                return;
            }
            if (newConfig?.MailServer is null)
            {
                this.Server = null;
                return;
            }
            this.Server = new MailServer(
                host: newConfig.MailServer.Host,
                port: newConfig.MailServer.Port,
                username: newConfig.MailServer.Username,
                password: newConfig.MailServer.Password,
                localDomain: newConfig.MailServer.LocalDomain,
                security: newConfig.MailServer.Security,
                from: newConfig.MailServer.From
            );
        }
    }

}
