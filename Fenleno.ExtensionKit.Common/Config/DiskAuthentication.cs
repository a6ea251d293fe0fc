/*
 * Holds the optional domain, user name and password that DiskOperations hands to an Impersonator
 * when a disk call uses authentication.
 */
namespace Fenleno.ExtensionKit.Common.Config
{
	using MFiles.VAF.Configuration;
	using System.Runtime.Serialization;

	[DataContract]
	public class DiskAuthentication
	{
		[DataMember(Name = "Domain", Order = 0)]
		[JsonConfEditor(IsRequired = false, Label = "Domain")]
		public string Domain { get; set; }

		[DataMember(Name = "Username", Order = 1)]
		[JsonConfEditor(IsRequired = false, Label = "Username")]
		public string Username { get; set; }

		/// <summary>
		/// Marked as a password for the configuration editor.
		/// </summary>
		[DataMember(Name = "Password", Order = 2)]
		[JsonConfEditor(IsRequired = false, Label = "Password")]
		[Security(IsPassword = true)]
		public string Password { get; set; }
	}
}
