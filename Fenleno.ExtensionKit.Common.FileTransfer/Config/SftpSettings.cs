using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Common.FileTransfer.Config
{
    /// <summary>
    /// SFTP transfer settings (server + path) used as the base for outbound exports.
    /// </summary>
    [DataContract]
    public class SftpSettings : SftpServerSettings
    {
        /// <summary>
        /// Gets or sets the remote SFTP directory where files are written.
        /// </summary>
        [Security(IsPassword = false, ViewBy = SecurityAttribute.UserLevel.Administrator,
            ChangeBy = SecurityAttribute.UserLevel.WorkflowConfigurator)]
        [DataMember(Order = 5, Name = nameof(Path))]
        [JsonConfEditor(IsRequired = false, Label = "File path", HelpText = "Absolute path on server.")]
        public EkPlaceholderText? Path { get; set; }
    }

    /// <summary>
    /// SFTP export target definition used by the SFTP transport type.
    /// </summary>
    [DataContract]
    public class SftpExportSettings : SftpSettings
    {
        /// <summary>
        /// Gets or sets the filename generated on the SFTP server.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(Filename))]
        [JsonConfEditor(IsRequired = false, Label = "Filename",
            HelpText = "Name of the generated export file on the server. If the file extension is omitted, the extension matching the selected export format will be added automatically.")]
        public EkPlaceholderText? Filename { get; set; }
        
    }

    /// <summary>
    /// SFTP source settings used to describe a sftp folder as an import source.
    /// </summary>
    public class SftpSourceSettings : SftpSettings
    {
        /// <summary>
        /// Gets or sets the filename on the SFTP server.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(Filename))]
        [JsonConfEditor(IsRequired = false, Label = "Filename",
            HelpText = "Filename of file on source.")]
        public EkPlaceholderText? Filename { get; set; }
    }
}
