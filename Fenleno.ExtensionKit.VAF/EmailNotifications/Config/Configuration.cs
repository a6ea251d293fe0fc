/*
 * Defines the e-mail flavour of the notifications configuration: it fixes the rule type to
 * EmailRule, adds the mail server settings the module builds its MailServer from, and swaps in an
 * advanced-settings type that carries the periodic check frequency.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.EmailNotifications.Config;
using Fenleno.ExtensionKit.VAF.Notifications.Config;

namespace Fenleno.ExtensionKit.VAF.EmailNotifications.Config
{
    [DataContract]
    public class Configuration : Notifications.Config.Configuration<EmailRule>
    {
        [OptionallyRequired]
        [MFiles.VAF.Configuration.JsonConfEditor(Label ="Mail server")]
        [DataMember(Name = "MailServer", Order = 13)]
        public MailServerConfig MailServer { get; set; }

        [DataMember(Name = "Rules", Order = 20)]
        [MFiles.VAF.Configuration.JsonConfEditor(IsRequired = false, ChildName = "Rule")]
        public override IEnumerable<EmailRule> Rules { get; set; } = new List<EmailRule>();


        /// <summary>
        /// Base code that reads AdvancedSettings gets the e-mail subclass instance; ignoring it
        /// here keeps it from being serialized twice, since the same object is already stored under
        /// the EmailAdvancedSettings key.
        /// </summary>
        [IgnoreDataMember]
        public override AdvancedSettings AdvancedSettings { get => this.EmailAdvancedSettings; }

        // Overrides to create our own attributes
        [DataMember(Name = "EmailAdvancedSettings", Order = 99999)]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Advanced settings", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public EmailAdvancedSettings EmailAdvancedSettings { get; set; } = new EmailAdvancedSettings();
    }

    [DataContract]
    public class EmailAdvancedSettings : AdvancedSettings
    {
        /// <summary>
        /// The stored key keeps its spelling as written; changing it would leave values saved under
        /// the old key unread.
        /// </summary>
        [DataMember(Name = "PeriodCheckMinuteFrequncy", Order = 11)]
        [MFiles.VAF.Configuration.JsonConfIntegerEditor(
            DefaultValue = 2,
            HelpText = "Time frequency (in minutes) for periodic check of e-mail digests to create and e-mails to send. " +
            "\nVault restart is required in order for changes to this property to take effect.",
            Label = "Periodic check frequency (in minutes)")]
        public int PeriodicCheckInMinutes { get; set; } = 2;
    }


}
