/*
 * Holds optional credentials for reaching a file share: domain, user name and password, each
 * defaulting to null when not configured.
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
    public class FileShareSettings
    {

        /// <summary>
        /// Domain, like the other two fields, is optional, so code that reads these settings must
        /// allow null.
        /// </summary>
        [DataMember(Name = "Domain", Order = 0)]
        [JsonConfEditor(IsRequired = false, Label = "Domain")]
        public string Domain { get; set; } = null;

        [DataMember(Name = "Username", Order = 1)]
        [JsonConfEditor(IsRequired = false, Label = "Username")]
        public string Username { get; set; } = null;

        /// <summary>
        /// Marked as a password through the Security attribute, in addition to being serialized at
        /// order 2.
        /// </summary>
        [DataMember(Name = "Password", Order = 2)]
        [Security(IsPassword = true)]
        [JsonConfEditor(IsRequired = false, Label = "Password")]
        public string Password { get; set; } = null;

    }
}
