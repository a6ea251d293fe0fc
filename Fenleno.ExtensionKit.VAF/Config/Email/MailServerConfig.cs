/*
 * Extends the SMTP settings with a switch for delivery notifications and the nested IMAP listener
 * settings. Equality and hashing start from the base SMTP fields and then add the two new members.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Email
{
	[DataContract]
	public class MailServerConfig : OutgoingMailServerConfig, System.IEquatable<MailServerConfig>
    {
        /// <summary>
        /// Serialized as DeliveryNotificationsEnabled, and the listener's ShowWhen expression
        /// refers to that name.
        /// </summary>
        [DataMember(Order = 10, Name = "DeliveryNotificationsEnabled")]
        [JsonConfEditor(Label = "Delivery notifications enabled", DefaultValue = false, IsRequired = false)]
        public bool DeliveryNotificationEnabled { get; set; }

        [DataMember(Order = 11, Name = "IncomingMailServer")]
        [JsonConfEditor(Label = "Delivery notifications listener", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'DeliveryNotificationsEnabled' && .value == true }", HelpText = "IMAP mail server settings for delivery notifications.")]
        public DeliveryNotificationsListenerConfig DeliveryNotificationsListener { get; set; }

        public override bool Equals(object obj) => Equals(obj as MailServerConfig);

		public bool Equals(MailServerConfig other)
		{
			// base.Equals resolves to the typed base overload and checks the seven SMTP fields. A
			// null listener equals only another null listener; otherwise the listener's own Equals
			// decides.
			return other != null && 
				base.Equals(other) &&
				DeliveryNotificationEnabled == other.DeliveryNotificationEnabled &&
				(DeliveryNotificationsListener == null
					? other.DeliveryNotificationsListener == null
					: DeliveryNotificationsListener.Equals(other.DeliveryNotificationsListener));
		}
		
		public override int GetHashCode()
		{
			int hashCode = base.GetHashCode();
			hashCode = hashCode * -1521134295 + DeliveryNotificationEnabled.GetHashCode();
			// A null listener adds nothing to the hash, which matches how Equals treats two null
			// listeners.
			if (DeliveryNotificationsListener != null)
			{
				hashCode = hashCode * -1521134295 + DeliveryNotificationsListener.GetHashCode();
			}
			return hashCode;
		}
	}
}
