/*
 * Holds the settings of a decompress action: the format of the source archives, an optional
 * password and Zip encryption type, where the archives come from and where the extracted files go.
 * Password appears only when PasswordProtectArchive is true, and EncryptionType appears only when
 * that flag is true and Format is Zip.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Common;
using Fenleno.ExtensionKit.Modules.Archiving.Enums;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Archiving.Config.Decompress
{
    [DataContract]
    public class DecompressActionConfig
    {
        [DataMember(Order = 1, Name = "Format")]
        [JsonConfEditor(IsRequired = true, Label = "Format of the source archive(s)", HelpText = "Specify the format of the compressed file(s) to be used as the source for decompression.")]
        public DecompressFormat Format { get; set; }

        /// <summary>
        /// The HideWhen expression tests the Format entry against Tar and SevenZip; defaults to
        /// false.
        /// </summary>
        [DataMember(Order = 2, Name = "PasswordProtectArchive")]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Is archive password protected", HideWhen = ".parent._children{.key == 'Format' && .value == 'Tar' || .value == 'SevenZip'}", HelpText = "Enable this option to indicate that the source archive is password protected.")]
        public bool PasswordProtectArchive { get; set; } = false;

        /// <summary>
        /// Marked as a password by the Security attribute and shown only while
        /// PasswordProtectArchive is true.
        /// </summary>
        [DataMember(Order = 3, Name = "Password")]
        [Security(IsPassword = true)]
        [JsonConfEditor(IsRequired = false, Label = "Password", ShowWhen = ".parent._children{.key == 'PasswordProtectArchive' && .value == true }", HelpText = "Enter the password for the source archive if password protection is enabled.")]
        public string Password { get; set; }

        [DataMember(Order = 4, Name = "EncryptionType")]
        [JsonConfEditor(IsRequired = false, Label = "Encryption type", ShowWhen = ".parent{._children{.key == 'PasswordProtectArchive' && .value == true } && ._children{.key == 'Format' && .value == 'Zip' }}", HelpText = "Encryption settings for Zip archive type.")]
        public ZipEncryptionType EncryptionType { get; set; }

        /// <summary>
        /// Serialized as DecompressSource, unlike the compress config's Source, so the two configs
        /// do not share stored keys.
        /// </summary>
        [DataMember(Order = 20, Name = "DecompressSource")]
        [JsonConfEditor(IsRequired = true, Label = "Source", HelpText = "Specify the source from which the compressed files will be decompressed.")]
        public ArchiveActionSource Source { get; set; }

        /// <summary>
        /// Serialized as DecompressDestination and typed to the decompress destination, which adds
        /// its own vault options.
        /// </summary>
        [DataMember(Order = 30, Name = "DecompressDestination")]
        [JsonConfEditor(IsRequired = true, Label = "Destination", HelpText = "Define the destination where the decompressed files will be stored.")]
        public DecompressActionDestination Destination { get; set; }
    }
}
