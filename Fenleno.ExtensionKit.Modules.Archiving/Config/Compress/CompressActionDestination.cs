/*
 * Extends the shared destination with a vault target for the created archive, shown only when
 * FileLocationMode is Vault.
 */
using Fenleno.ExtensionKit.Modules.Archiving.Config.Common;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Archiving.Config.Compress
{
    [DataContract]
    public class CompressActionDestination : ArchiveActionDestination
    {
        /// <summary>
        /// Shares Order 3 with the base SftpDestination; the two are shown for different modes.
        /// </summary>
        [DataMember(Order = 3, Name = "VaultDestination")]
        [JsonConfEditor(IsRequired = false, Label = "Vault Destination", Hidden = true, ShowWhen = ".parent._children{.key == 'FileLocationMode' && .value == 'Vault' }", HelpText = "Specify the vault destination configuration.")]
        public ArchiveActionVaultDestination VaultDestination { get; set; }
    }
}
