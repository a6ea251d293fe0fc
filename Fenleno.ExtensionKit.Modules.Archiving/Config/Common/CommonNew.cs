/*
 * Declarative settings for an archive action, stored through data contracts and edited in the
 * M-Files configuration editor through the JsonConfEditor attributes. ArchiveActionSource picks
 * either a vault or an SFTP source. ArchiveActionVaultDestination describes where archived files
 * go, and can include ArchiveActionNewObjectSettings for the object to be created. The ShowWhen
 * and FilterReferencePath expressions look up sibling values by their serialized DataMember names,
 * not by their C# property names. Renaming one of those Names would therefore break the editor's
 * visibility and filtering rules.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.FileTransfer.Config;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Module.FileTransfer.Gui.ConfEdit;
using Fenleno.ExtensionKit.Modules.Archiving.Enums;

namespace Fenleno.ExtensionKit.Modules.Archiving.Config.Common
{

    /// <summary>
    /// Settings for the object created when the vault destination's VaultItemType is NewObject.
    /// </summary>
    [DataContract]
    public class ArchiveActionNewObjectSettings
    {
        [DataMember(Order = 1, Name = "ObjType")]
        [MFObjType(AllowEmpty = true), JsonConfEditor(Label = "Object Type", HelpText = "Select the type of object to be created.")]
        public MFIdentifier ObjectType { get; set; }

        /// <summary>
        /// Class choices are filtered by the sibling serialized as "ObjType", so only classes of
        /// the selected object type are offered.
        /// </summary>
        [DataMember(Order = 2, Name = "Class")]
        [MFSubstructureReference(FilterReferencePath = ".parent._children{.key == 'ObjType' }")]
        [MFClass(AllowEmpty = true), JsonConfEditor(Label = "Class", HelpText = "Select the class for the object. The available options depend on the chosen object type.")]
        public MFIdentifier ObjectClass { get; set; }

        [DataMember(Order = 3, Name = "SingleFile")]
        [JsonConfEditor(Label = "SingleFile", IsRequired = true, HelpText = "Indicate whether the object should consist of a single file.")]
        public bool SingleFile { get; set; }

        [DataMember(Order = 3, Name = "Properties")]
        [JsonConfEditor(ChildName = "PropertyValue", Label = "Properties", HelpText = "Set additional properties for the object. Each property will have a corresponding value.")]
        public IEnumerable<PropertySetterWithValueFrom> Properties { get; set; } = new List<PropertySetterWithValueFrom>();
    }

    [DataContract]
    public class ArchiveActionSource
    {
        /// <summary>
        /// Serialized as "FileLocationType"; the ShowWhen expressions of VaultSource and SftpSource
        /// below match this key and its value.
        /// </summary>
        [DataMember(Order = 0, Name = "FileLocationType")]
        [JsonConfEditor(IsRequired = true, Label = "Type", HelpText = "Select the source type for the file location.")]
        public FileLocationType Type { get; set; }

        /// <summary>
        /// Hidden by default and shown only when FileLocationType is Vault; the SFTP section below
        /// is shown only for Sftp.
        /// </summary>
        [DataMember(Order = 2, Name = "VaultSource")]
        [JsonConfEditor(
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'FileLocationType' && .value == 'Vault' }", Label = "Vault Source", HelpText = "Settings for retrieving files from a Vault source.")]
        public ArchiveActionVaultSource VaultSource { get; set; }

        [DataMember(Order = 2, Name = "SftpSource")]
        [JsonConfEditor(
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'FileLocationType' && .value == 'Sftp' }", Label = "Sftp Source", HelpText = "Settings for retrieving files from an SFTP source.")]
        public SftpSourceSettings SftpSource { get; set; }
    }

    /// <summary>
    /// Vault destination settings that add a destination type and new-object options on top of
    /// VaultSettings.
    /// </summary>
    [DataContract]
    public class ArchiveActionVaultDestination : VaultSettings
    {
        [DataMember(Order = 1, Name = "VaultItemType")]
        [JsonConfEditor(IsRequired = true, Label = "Type", HelpText = "Specify the type of vault item. This determines how the destination item will be added (e.g., on new object, existing object).")]
        public VaultDestinationType Type { get; set; }

        /// <summary>
        /// Shown in the editor only when VaultItemType is NewObject, the same condition used for
        /// NewObjectSettings.
        /// </summary>
        [DataMember(Order = 2, Name = "DuplicateObjectBehavior")]
        [JsonConfEditor(Label = "Object Replace behaviour On Destination", HelpText = "Define the behavior when the vault object already exists.",
        ShowWhen = ".parent._children{.key == 'VaultItemType' && .value == 'NewObject'}")]
        public DuplicateBehavior DuplicateObjectBehavior { get; set; }

        [DataMember(Order = 3, Name = "NewObjectSettings")]
        [JsonConfEditor(Label = "New Object Settings", HelpText = "Configure the settings for creating a new object in the vault, including object type and class.",
            ShowWhen = ".parent._children{.key == 'VaultItemType' && .value == 'NewObject'}")]
        public ArchiveActionNewObjectSettings NewObjectSettings { get; set; }
    }

    [DataContract]
    public class VaultSource : VaultSettings
    {
        [DataMember(Order = 1, Name = "VaultItemType")]
        [JsonConfEditor(IsRequired = true, Label = "Type", HelpText = "Specify the source of Vault items (files).")]
        public VaultSourceType Type { get; set; }

    }

    [DataContract]
    public class ArchiveActionVaultSource : VaultSource
    {
        /// <summary>
        /// Unexpanded wildcard texts with a match-all fallback. A null config gives ["*"], and an
        /// empty config also gives ["*"] through DefaultIfEmpty. A config holding "*.pdf" gives
        /// ["*.pdf"].
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards =>
            FilenameWildcardsConfig?.ToRawTexts().DefaultIfEmpty("*").ToList() ?? new List<string> { "*" };

        /// <summary>
        /// The serialized form must contain this member, while the editor still lets the user leave
        /// the list empty.
        /// </summary>
        [DataMember(Order = 100, Name = "FilenameWildcards", IsRequired = true)]
        [JsonConfEditor(Label = "Source filename wildcards", ClearOnCopy = false, IsRequired = false, ChildName = "Filename wildcard", HelpText = "Filename wildcards used to select files from object on which action will be executed.")]
        public IEnumerable<EkPlaceholderText> FilenameWildcardsConfig { get; set; }

        /// <summary>
        /// Expands each configured text against sourceObj through ExpandTextsSafe and keeps the
        /// same "*" fallback as FilenameWildcards, so callers always get at least one pattern.
        /// </summary>
        public IEnumerable<string> GetFilenameWildcards(MFiles.VAF.Common.ObjVerEx sourceObj)
        {
            if (FilenameWildcardsConfig != null)
                return FilenameWildcardsConfig.ExpandTextsSafe(sourceObj).DefaultIfEmpty("*").ToList();
            return new List<string> { "*" };
        }
    }
}
