/*
 * Defines the email notification module's stored configuration by extending the generic
 * notifications configuration with email rule groups and a mail server setting.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Email.Config;
using Fenleno.ExtensionKit.Modules.EmailNotifications.Config;
using Fenleno.ExtensionKit.Modules.Notifications.Config;

namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Config
{
    [DataContract]
    public class Configuration : Notifications.Config.Configuration<EmailNotificationRuleGroup, EmailNotificationRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Only super users may change the mail server settings, while read-only users can still
        /// view them.
        /// </summary>
        [OptionallyRequired]
        [Security(
            ChangeBy = SecurityAttribute.UserLevel.SuperUser,
            ViewBy = SecurityAttribute.UserLevel.ReadOnlyUser)]
        [DataMember(Name = "MailServer", Order = 13)]
        [JsonConfEditor(Label = "Mail server")]
        public MailServerConfig MailServer { get; set; }

        /// <summary>
        /// Overrides the base rule group list with the email-specific group type and starts empty,
        /// so a configuration with no groups holds an empty list rather than null.
        /// </summary>
        [DataMember(Name = "RuleGroups", Order = 20)]
        [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
        public override List<EmailNotificationRuleGroup> RuleGroups { get; set; } = new List<EmailNotificationRuleGroup>();
    }
}
