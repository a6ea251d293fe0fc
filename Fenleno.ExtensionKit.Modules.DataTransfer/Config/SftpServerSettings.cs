/*
 * Holds connection settings for an SFTP server: host, port and credentials, all optional in the
 * editor.
 */
using MFiles.VAF.Configuration;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Common.FileTransfer.Exceptions;
using Fenleno.ExtensionKit.Common.NetworkFileTransfer;
using Fenleno.ExtensionKit.Common.Sftp;
using Fenleno.ExtensionKit.Common.Sftp.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
{
    [DataContract]
    public class SftpServerSettings
    {

        /// <summary>
        /// Host has no default and stays null until configured.
        /// </summary>
        [DataMember(Name = "Host", Order = 0)]
        [JsonConfEditor(IsRequired = false, Label = "Host")]
        public string Host { get; set; } = null;

        /// <summary>
        /// Port is a plain int defaulting to 22 in both the property initializer and the editor, so
        /// unlike the other fields it is never null.
        /// </summary>
        [DataMember(Name = "Port", Order = 1)]
        [JsonConfIntegerEditor(IsRequired = false, DefaultValue = 22, Label = "Port")]
        public int Port { get; set; } = 22;


        [DataMember(Name = "Username", Order = 2)]
        [JsonConfEditor(IsRequired = false, Label = "Username")]
        public string Username { get; set; } = null;

        /// <summary>
        /// Flagged as a password through the Security attribute; null when not configured.
        /// </summary>
        [DataMember(Name = "Password", Order = 3)]
        [Security(IsPassword = true)]
        [JsonConfEditor(IsRequired = false, Label = "Password")]
        public string Password { get; set; } = null;
    }
}
