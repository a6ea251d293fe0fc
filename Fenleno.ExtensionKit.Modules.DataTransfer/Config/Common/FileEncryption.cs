/*
 * Holds the encryption settings for a data transfer: which algorithm to use, defaulting to AES,
 * and an optional password. Both members are serialized by name, and the configuration editor does
 * not require either one.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Common
{
	[DataContract]
	public class FileEncryption
	{
		[DataMember(Order = 1, Name = "CryptoAlgorithm")]
		[JsonConfEditor(Label = "Encryption type", DefaultValue = CryptoAlgorithm.Aes, IsRequired = false, HelpText = "Specifies the encryption algorithm used to secure the file. Determines the strength and type of encryption applied during the encryption process.")]
		public CryptoAlgorithm CryptoAlgorithm { get; set; } = CryptoAlgorithm.Aes;

		/// <summary>
		/// The Security attribute marks the value as a password in the configuration. ClearOnCopy
		/// false keeps it when the entry is copied in the editor.
		/// </summary>
		[Security(IsPassword = true)]
		[DataMember(Order = 2, Name = "Password")]
		[JsonConfEditor(ClearOnCopy = false, IsRequired = false, Label = "Password", HelpText = "Password used to encrypt the file and restrict access to its contents.")]
		public string Password { get; set; }
	}
}
