/*
 * Adds decompress-only vault options: whether each extracted file becomes its own object, and a
 * title for a single created object.
 */
using Fenleno.ExtensionKit.Modules.Archiving.Config.Common;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Archiving.Config.Decompress
{
    [DataContract]
    public class DecompressActionVaultDestination : ArchiveActionVaultDestination
    {
        /// <summary>
        /// Shown only when the VaultItemType entry is NewObject; defaults to false.
        /// </summary>
        [DataMember(Order = 11, Name = "CreateEachFileAsSeparateObject")]
        [JsonConfEditor(IsRequired = false, ShowWhen = ".parent._children{.key == 'VaultItemType' && .value == 'NewObject' }", Label = "Create Each File As Separate Object", HelpText = "Enable this option to create each file in the archive as a separate object in the vault.")]
        public bool CreateEachFileAsSeparateObject { get; set; } = false;

        /// <summary>
        /// Has no Name, so it serializes under the property name. Its ShowWhen reads
        /// CreateEachFileAsSeparateObject and shows this field while that flag is false.
        /// </summary>
        [DataMember]
        [JsonConfEditor(IsRequired = false, Label = "Object Title", HelpText = "Provide a title for the object that will be created in the vault.", ShowWhen = ".parent._children{.key == 'CreateEachFileAsSeparateObject' && .value == false }")]
        public string ObjectTitle { get; set; }
    }
}
