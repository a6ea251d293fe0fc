using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
{
    /// <summary>
    /// Represents the encryption settings used for securing files during data transfer.
    /// </summary>
    [DataContract]
    public class FileEncryption
    {
        /// <summary>
        /// Gets or sets the cryptographic algorithm used for encryption.
        /// 
        /// Default: AES256
        /// 
        /// </summary>
        [DataMember(Order = 1, Name = "CryptoAlgorithm")]
        [JsonConfEditor(Label = "Encryption type", DefaultValue = CryptoAlgorithm.AESx256, IsRequired = false,
            HelpText =
                "Specifies the encryption algorithm used to secure the file. Determines the strength and type of encryption applied during the encryption process.")]
        public CryptoAlgorithm CryptoAlgorithm { get; set; } = CryptoAlgorithm.AESx256;


        /// <summary>
        /// Gets or sets the password used for encrypting the file.
        /// </summary>
        [Security(IsPassword = true)]
        [DataMember(Order = 2, Name = "Password")]
        [JsonConfEditor(Label = "Password", IsRequired = false, ClearOnCopy = false,
            HelpText =
                "Password used to encrypt the file and restrict access to its contents.")]
        public string Password { get; set; }
    }
}
