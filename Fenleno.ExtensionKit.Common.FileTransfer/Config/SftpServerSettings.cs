using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.FileTransfer.Config
{
    /// <summary>
    /// SFTP server settings.
    /// </summary>
    [DataContract]
    public class SftpServerSettings
    {
        /// <summary>
        /// Gets or sets the SFTP server host.
        /// </summary>
        [Security(IsPassword = false, ViewBy = SecurityAttribute.UserLevel.Administrator,
            ChangeBy = SecurityAttribute.UserLevel.WorkflowConfigurator)]
        [DataMember(Order = 0, Name = nameof(Host))]
        [JsonConfEditor(IsRequired = false, Label = "Host")]
        public string? Host { get; set; }

        /// <summary>
        /// Gets or sets the SFTP server port.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(Port))]
        [JsonConfIntegerEditor(DefaultValue = 22, IsRequired = false, Label = "Port")]
        public int Port { get; set; } = 22;

        /// <summary>
        /// Gets or sets the username for SFTP authentication.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(Username))]
        [JsonConfEditor(IsRequired = false, Label = "Username")]
        public string? Username { get; set; }

        /// <summary>
        /// Gets or sets the password for SFTP authentication.
        /// </summary>
        [Security(IsPassword = true)]
        [DataMember(Order = 3, Name = nameof(Password))]
        [JsonConfEditor(IsRequired = false, Label = "Password")]
        public string? Password { get; set; }
    }
}
