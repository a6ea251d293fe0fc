/*
 * Extends the shared destination with a vault target for extracted files, shown only when
 * FileLocationMode is Vault.
 */
using Fenleno.ExtensionKit.Modules.Archiving.Config.Common;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Archiving.Config.Decompress
{
    [DataContract]
    public class DecompressActionDestination : ArchiveActionDestination
    {
        /// <summary>
        /// Typed to DecompressActionVaultDestination, which adds per-file object creation and an
        /// object title.
        /// </summary>
        [DataMember(Order = 3, Name = "VaultDestination")]
        [JsonConfEditor(IsRequired = false, Label = "Vault Destination", Hidden = true, ShowWhen = ".parent._children{.key == 'FileLocationMode' && .value == 'Vault' }", HelpText = "Specify the vault destination for the decompressed files.")]
        public DecompressActionVaultDestination VaultDestination { get; set; }
    }

}
