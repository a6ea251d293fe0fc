/*
 * Holds the IMAP settings for listening to delivery notifications, serialized as a data contract
 * and shown in the vault configuration editor through the JsonConf attributes. Equals and
 * GetHashCode cover the same seven properties, so instances that compare equal also hash alike.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Email.MailServers;

namespace Fenleno.ExtensionKit.VAF.Config.Email
{
	[DataContract]
	public class DeliveryNotificationsListenerConfig : System.IEquatable<DeliveryNotificationsListenerConfig>
	{
        [DataMember(Order = 2)]
        [JsonConfEditor(ClearOnCopy = false, IsRequired = false, Label = "IMAP server")]
        public string Host { get; set; }

        [DataMember(Order = 3)]
        [JsonConfIntegerEditor(ClearOnCopy = false, IsRequired = false, DefaultValue = 0, Label = "IMAP server port")]
        public int Port { get; set; }

        /// <summary>
        /// The editor default is Auto; this is the same Security enum that the outgoing SMTP
        /// settings use.
        /// </summary>
        [DataMember(Order = 4)]
        [JsonConfEditor(DefaultValue = Security.Auto, Label = "Transport security", IsRequired = false)]
        public Security Security { get; set; }

        /// <summary>
        /// The initializer and the editor default are both true, so a newly constructed instance
        /// reuses the SMTP login.
        /// </summary>
        [DataMember(Order = 5)]
        [JsonConfEditor(ClearOnCopy = false, IsRequired = false, DefaultValue = true, Label = "Use credentials from SMTP server")]
        public bool UseCredentialsFromSmtpServer { get; set; } = true;

        /// <summary>
        /// Hidden unless the sibling UseCredentialsFromSmtpServer is false; the ShowWhen key must
        /// match that member's serialized name, which here is the property name.
        /// </summary>
        [DataMember(Order = 6)]
        [JsonConfEditor(ClearOnCopy = false, IsRequired = false, Label = "Username", Hidden = true, ShowWhen = ".parent._children{.key == 'UseCredentialsFromSmtpServer' && .value == false }")]
        public string Username { get; set; }

        /// <summary>
        /// Marked as a password for the editor and shown under the same condition as Username.
        /// </summary>
        [JsonConfEditor(ClearOnCopy = false, IsRequired = false, Label = "Password", Hidden = true, ShowWhen = ".parent._children{.key == 'UseCredentialsFromSmtpServer' && .value == false }")]
        [Security(IsPassword = true)]
        [DataMember(Order = 7)]
        public string Password { get; set; }
      
        /// <summary>
        /// The serialized name is pinned to the current property spelling, so renaming the property
        /// keeps stored configurations readable; the editor's minimum is 0.
        /// </summary>
        [DataMember(Order = 10, Name = "PastMessagedToCheckOnConnect")]
        [JsonConfIntegerEditor(IsRequired = false, DefaultValue = 0, Min = 0, Label = "Past messages to check on connect", HelpText = "Number of past messages to check and process on connect.")]
        public int PastMessagedToCheckOnConnect { get; set; } = 0;

        /// <summary>
        /// A null or an unrelated type becomes null through as, and the typed overload then returns
        /// false.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as DeliveryNotificationsListenerConfig);

		public bool Equals(DeliveryNotificationsListenerConfig other)
		{
			return other != null &&
				   Host == other.Host &&
				   Port == other.Port &&
				   UseCredentialsFromSmtpServer == other.UseCredentialsFromSmtpServer &&
				   Username == other.Username &&
				   Password == other.Password &&
				   Security == other.Security &&
                   PastMessagedToCheckOnConnect == other.PastMessagedToCheckOnConnect;
		}
		public override int GetHashCode()
		{
			// A seed-and-multiply hash chain over exactly the fields Equals compares; null strings
			// go through EqualityComparer default, which yields 0 instead of throwing.
			var hashCode = -1830362384;
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Host);
			hashCode = hashCode * -1521134295 + Port.GetHashCode();
			hashCode = hashCode * -1521134295 + UseCredentialsFromSmtpServer.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Username);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Password);
			hashCode = hashCode * -1521134295 + Security.GetHashCode();
			hashCode = hashCode * -1521134295 + PastMessagedToCheckOnConnect.GetHashCode();
			return hashCode;
		}
	}
}
