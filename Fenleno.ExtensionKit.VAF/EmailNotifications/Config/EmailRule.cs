/*
 * Narrows the generic notification rule to e-mail, so each rule's Notification is an
 * EmailNotification stored under the "E-mail" key, and the editor labels rules by their Name.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Config;
using Fenleno.ExtensionKit.VAF.Notifications.Config;
using Fenleno.ExtensionKit.Modules.Notifications.Config;


namespace Fenleno.ExtensionKit.VAF.EmailNotifications.Config
{
    [DataContract]
    [MFiles.VAF.Configuration.JsonConfEditor(NameMember = "Name")]
    public class EmailRule : NotificationRule<EmailNotification>
    {
        [DataMember(Name = "E-mail", Order = 100)]
        [MFiles.VAF.Configuration.JsonConfEditor(IsRequired = true, HelpText = "E-mail to send.")]
        public override EmailNotification Notification { get; set; }
    }
}
