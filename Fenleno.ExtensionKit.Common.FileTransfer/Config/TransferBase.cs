using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.FileTransfer.Enums;

namespace Fenleno.ExtensionKit.Common.FileTransfer.Config
{
    /// <summary>
    /// Base settings class shared by import and export.
    /// </summary>
    [DataContract]
    public abstract class TransferBase
    {
        /// <summary>
        /// Gets or sets the transport type used for the operation.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(TransportType))]
        [JsonConfEditor(IsRequired = true, Label = "Transport type",
            HelpText =
                "Transport type.\n- FileShare - use for transferring data to and from local disk, local or network shared disks.\n- Sftp - use for  transferring data to and from sftp servers.")]
        public TransportType? TransportType { get; set; }


        /// <summary>
        /// Gets or sets the SFTP server settings (used only when <see cref="TransportType"/> is <see cref="TransportType.Sftp"/>).
        /// </summary>
        [DataMember(Order = 30, Name = nameof(SftpServerSettings))]
        [JsonConfEditor(Label = "SFTP settings", IsRequired = false, HelpText = "SFTP server settings.",
            Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'TransportType' && .value == 'Sftp' } }")]
        public SftpServerSettings? SftpServerSettings { get; set; }
    }
}
