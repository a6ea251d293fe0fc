using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Email.MailServers;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    /// <summary>
    /// SMTP Mailserver configuration class
    /// </summary>
    [DataContract]
    public class MailServerConfig : OutgoingMailServerConfig, IEquatable<MailServerConfig>
    {
        /// <summary>
        /// Gets or sets value indicating whether delivery notfications are enabled
        /// </summary>
        [DataMember(Order = 20, Name = "DeliveryNotificationsEnabled")]
        [JsonConfEditor(
            Label = "Delivery notifications enabled",
            DefaultValue = false,
            IsRequired = false)]
        public bool DeliveryNotificationEnabled { get; set; }

        /// <summary>
        /// This can be null. Equality and hashing below both handle a missing listener.
        /// </summary>
        private DeliveryNotificationsListenerConfig _deliveryNotificationsListener;

        /// <summary>
        /// Gets or sets incoming mail server configuration. Used for delivery notifications.
        /// </summary>
        [DataMember(Order = 21, Name = "IncomingMailServer")]
        [JsonConfEditor(
            Label = "Delivery notifications listener",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'DeliveryNotificationsEnabled' && .value == true }",
            HelpText = "IMAP mail server settings for delivery notifications. Requires vault restart for changes to take effect.")]
        public DeliveryNotificationsListenerConfig DeliveryNotificationsListener
        {
            get => _deliveryNotificationsListener;
            set => _deliveryNotificationsListener = value;
        }

        /// <summary>
        /// Determines whether the specified object is equal to this instance
        /// </summary>
        /// <param name="obj">Object to compare</param>
        /// <returns>True if objects are equal; false otherwise</returns>
        public override bool Equals(object obj)
        {
            // As in the listener config, an object that is not a MailServerConfig compares as
            // unequal.
            return Equals(obj as MailServerConfig);
        }

        /// <summary>
        /// Determines whether the specified <see cref="MailServerConfig"/> is equal to this instance
        /// </summary>
        /// <param name="other"><see cref="MailServerConfig"/> to compare</param>
        /// <returns>True if objects are equal; false otherwise</returns>
        public bool Equals(MailServerConfig other)
        {
            // A listener on both sides compares by value. If only one side has a listener, the
            // result is false. When this side's listener is set, its Equals returns false for a
            // null other.
            return other != null &&
                   base.Equals(other) &&
                   DeliveryNotificationEnabled == other.DeliveryNotificationEnabled &&
                   (
                       (DeliveryNotificationsListener == null && other.DeliveryNotificationsListener == null) ||
                       (DeliveryNotificationsListener != null && DeliveryNotificationsListener.Equals(other.DeliveryNotificationsListener))
                   );
        }

        /// <summary>
        /// Calculates hash code for this instance
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Starting from the base hash keeps equal outgoing server settings consistent with
            // base.Equals used above.
            int hashCode = base.GetHashCode();
            hashCode = (hashCode * -1521134295) + DeliveryNotificationEnabled.GetHashCode();
            // A null listener adds nothing to the hash, which stays consistent with Equals, since
            // two null listeners compare as equal.
            hashCode = DeliveryNotificationsListener != null ? (hashCode * -1521134295) + DeliveryNotificationsListener.GetHashCode() : hashCode;

            return hashCode;
        }
    }
}
