/*
 * Holds the settings of a compress action: archive format and file name, optional password
 * protection, the source files and the archive's destination. Editor visibility chains through the
 * serialized names. Password appears only when PasswordProtectArchive is true, and EncryptionType
 * appears only when that flag is true and Format is Zip.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Common;
using Fenleno.ExtensionKit.Modules.Archiving.Enums;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Archiving.Config.Compress
{
    [DataContract]
    public class CompressActionConfig
    {
        [DataMember(Order = 1, Name = "Format")]
        [JsonConfEditor(IsRequired = true, Label = "Format of the target archive", HelpText = "Choose the format of the compressed file (e.g., zip, tar). This defines the archive format for the compressed target.")]
        public CompressFormat Format { get; set; }

        [DataMember(Order = 2, Name = "ArchiveFilename")]
        [JsonConfEditor(IsRequired = true, Label = "Archive File Name", HelpText = "Provide the name of the archive file that will be created.")]
        public string ArchiveFilename { get; set; }

        /// <summary>
        /// Hidden in the editor when Format is Tar; defaults to false.
        /// </summary>
        [DataMember(Order = 3, Name = "PasswordProtectArchive")]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Password Protect Archive", HideWhen = ".parent._children{.key == 'Format' && .value == 'Tar' }", HelpText = "Enable this option to protect the archive with a password. For .7z archives, this implicates AES256 encryption.")]
        public bool PasswordProtectArchive { get; set; } = false;

        /// <summary>
        /// Marked as a password through the Security attribute and shown only while
        /// PasswordProtectArchive is true.
        /// </summary>
        [DataMember(Order = 4, Name = "Password")]
        [Security(IsPassword = true)]
        [JsonConfEditor(IsRequired = false, Label = "Password", ShowWhen = ".parent._children{.key == 'PasswordProtectArchive' && .value == true }", HelpText = "Set a password for the archive if password protection is enabled.")]
        public string Password { get; set; }

        /// <summary>
        /// Applies to Zip only: visible when password protection is on and Format is Zip.
        /// </summary>
        [DataMember(Order = 5, Name = "EncryptionType")]
        [JsonConfEditor(IsRequired = false, Label = "Encryption type", ShowWhen = ".parent{._children{.key == 'PasswordProtectArchive' && .value == true } && ._children{.key == 'Format' && .value == 'Zip' }}", HelpText = "Encryption settings for Zip archive type.")]
        public ZipEncryptionType EncryptionType { get; set; }

        /// <summary>
        /// Source uses Order 10 and Destination uses Order 20, so both serialize after the archive
        /// options.
        /// </summary>
        [DataMember(Order = 10, Name = "Source")]
        [JsonConfEditor(IsRequired = true, Label = "Source", HelpText = "Specify the source of the files to be compressed. This defines where the files will be pulled from.")]
        public ArchiveActionSource Source { get; set; }

        /// <summary>
        /// Uses the compress-specific destination, which adds a vault destination to the shared
        /// location, replace and SFTP settings.
        /// </summary>
        [DataMember(Order = 20, Name = "Destination")]
        [JsonConfEditor(IsRequired = true, Label = "Destination", HelpText = "Specify the destination where the compressed archive will be stored.")]
        public CompressActionDestination Destination { get; set; }
    }
}
