/*
 * Holds SMTP connection and sender settings as a data contract with editor metadata for the vault
 * configuration, and serves as the base of MailServerConfig. Equals compares all seven properties,
 * using ordinal equality for the strings. GetHashCode folds the same seven into a running hash, so
 * equal instances hash alike.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Email.MailServers;

namespace Fenleno.ExtensionKit.VAF.Config.Email
{
	[DataContract]
	public class OutgoingMailServerConfig : System.IEquatable<OutgoingMailServerConfig>
	{
		/// <summary>
		/// This class uses orders 1 through 7; the derived class continues at 10 and 11.
		/// </summary>
		[DataMember(Order = 1)]
		[JsonConfEditor(IsRequired = false, Label = "SMTP server")]
		public string Host { get; set; }

		[DataMember(Order = 2)]
		[JsonConfIntegerEditor(IsRequired = false, Label = "SMTP server port")]
		public int Port { get; set; }

		[DataMember(Order = 3)]
		[JsonConfEditor(DefaultValue = Security.Auto, Label = "Transport security", IsRequired = false)]
		public Security Security { get; set; }

		[DataMember(Order = 4)]
		[JsonConfEditor(IsRequired = false, Label = "Username")]
		public string Username { get; set; }

		/// <summary>
		/// Marked as a password for the editor; it still takes part in Equals and GetHashCode.
		/// </summary>
		[JsonConfEditor(IsRequired = false, Label = "Password")]
		[Security(IsPassword = true)]
		[DataMember(Order = 5)]
		public string Password { get; set; }
		
		[DataMember(Order = 6)]
		[JsonConfEditor(IsRequired = false, Label = "Local domain")]
		public string LocalDomain { get; set; }
		
		[DataMember(Order = 7)]
		[JsonConfEditor(IsRequired = false, Label = "Sender's e-mail address")]
		public string From { get; set; }

		public override bool Equals(object obj) => Equals(obj as OutgoingMailServerConfig);

		public bool Equals(OutgoingMailServerConfig other)
		{
			// Enum and int members compare by value; a null string matches only another null.
			return other != null &&
				   Host == other.Host &&
				   Port == other.Port &&
				   Username == other.Username &&
				   Password == other.Password &&
				   LocalDomain == other.LocalDomain &&
				   Security == other.Security &&
				   From == other.From;
		}
		
		public override int GetHashCode()
		{
			// Each step multiplies the running value by the same constant before adding the next
			// field's hash, so field order affects the result.
			var hashCode = -1830362384;
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Host);
			hashCode = hashCode * -1521134295 + Port.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Username);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Password);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LocalDomain);
			hashCode = hashCode * -1521134295 + Security.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(From);
			return hashCode;
		}
	}
}
