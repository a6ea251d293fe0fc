/*
 * Holds the destination settings shared by compress and decompress actions: where the output goes,
 * what happens when the target file already exists, and the SFTP settings used when the mode is
 * Sftp.
 */
using Fenleno.ExtensionKit.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.FileTransfer.Config;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.Archiving.Enums;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Archiving.Config.Common
{
    [DataContract]
    public class ArchiveActionDestination
    {
        /// <summary>
        /// Serialized as FileLocationMode. The SftpDestination expression here and the subclasses'
        /// VaultDestination ShowWhen expressions key on that name.
        /// </summary>
        [DataMember(Order = 1, Name = "FileLocationMode")]
        [JsonConfEditor(IsRequired = true, Label = "Mode", HelpText = "Select the mode for target file location.")]
        public FileLocationType Mode { get; set; }

        [DataMember(Order = 2, Name = "ReplaceBehaviour")]
        [JsonConfEditor(IsRequired = true, Label = "File Replace behaviour On Destination", HelpText = "Defines the behavior when the destination file exists. Options include replacing the existing file, skipping it, or creating a new file.")]
        public DuplicateBehavior ReplaceBehaviour { get; set; }

        /// <summary>
        /// Hidden unless FileLocationMode is Sftp.
        /// </summary>
        [DataMember(Order = 3, Name = "SftpDestination")]
        [JsonConfEditor(Hidden = true, ShowWhen = ".parent._children{.key == 'FileLocationMode' && .value == 'Sftp' }", Label = "Sftp Destination", HelpText = "Settings related to file storage on an SFTP server.")]
        public SftpSettings SftpDestination { get; set; }
    }
}
