/*
 * Extends the outgoing SMTP settings with an alias, a delivery-notification switch and an optional
 * IMAP listener, and gives each array entry its own GUID. Equality builds on the base comparison
 * and adds the notification settings.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment;
using Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment.Enums;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment
{
    [DataContract]
    [JsonConfEditor(NameMember = "Alias")]
    public class MailServerConfig : OutgoingMailServerConfig, IEquatable<MailServerConfig>
    {
        /// <summary>
        /// NameMember on the class makes the editor title each entry with this alias.
        /// </summary>
        [DataMember(Order = 0, Name = "Alias")]
        [JsonConfEditor(Label = "Alias", IsRequired = true)]
        public string Alias { get; set; }

        [DataMember(Order = 20, Name = "DeliveryNotificationsEnabled")]
        [JsonConfEditor(Label = "Delivery notifications enabled", DefaultValue = false, IsRequired = false)]
        public bool DeliveryNotificationEnabled { get; set; }

        /// <summary>
        /// Shown only while delivery notifications are enabled; it may be null.
        /// </summary>
        [DataMember(Order = 21, Name = "IncomingMailServer")]
        [JsonConfEditor(Label = "Delivery notifications listener", HelpText = "IMAP mail server settings for delivery notifications. Requires vault restart for changes to take effect.",
            IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'DeliveryNotificationsEnabled' && .value == true }")]
        public DeliveryNotificationsListenerConfig DeliveryNotificationsListener { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as MailServerConfig);
        }

        /// <summary>
        /// Alias and ArrayElementGuid take no part in equality. The listener check passes when both
        /// listeners are null or when this listener equals the other; a null listener on one side
        /// and a set listener on the other fails.
        /// </summary>
        public bool Equals(MailServerConfig other)
        {
            return other is { } &&
                    base.Equals(other) &&
                    DeliveryNotificationEnabled == other.DeliveryNotificationEnabled &&
                    ((DeliveryNotificationsListener is null && other.DeliveryNotificationsListener is null) ||
                     (DeliveryNotificationsListener?.Equals(other.DeliveryNotificationsListener) ?? false));
        }

        public override int GetHashCode()
        {
            var hashCode = base.GetHashCode();
            hashCode = (hashCode * -1521134295) + DeliveryNotificationEnabled.GetHashCode();
            // Skipping a null listener keeps the hash consistent with Equals, which treats two
            // null listeners as equal.
            if (DeliveryNotificationsListener is not null)
            {
                hashCode = (hashCode * -1521134295) + DeliveryNotificationsListener.GetHashCode();
            }
            return hashCode;
        }

        /// <summary>
        /// Each new instance gets a fresh GUID; ClearOnCopy makes the editor clear it when an entry
        /// is copied, and the value is left out of serialized output when it is null.
        /// </summary>
        [DataMember(Name = "arrayElementGuid", Order = 10999, EmitDefaultValue = false)]
        [JsonConfEditor(TypeEditor = "guid", Hidden = true, IsRequired = true, ClearOnCopy = true)]
        public string ArrayElementGuid { get; set; } = Guid.NewGuid().ToString();
    }
}
