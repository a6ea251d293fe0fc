/*
 * Defines the configuration model for data transfer rules, which is serialized through data
 * contracts and edited in the M-Files configuration editor through JsonConfEditor attributes.
 * DataTransferRule extends TriggerBasedRule and fixes its execution mode and error handling to
 * constant values. It also holds a nullable mode that decides whether the editor shows its Export
 * or its Import settings. Export uses Search conditions to pick the objects to export, and it sets
 * how folder paths, file prefixes and the per-object folder layout are built. DataMember Name
 * values are the stored keys, and the editor's ShowWhen and HideWhen expressions match on those
 * keys, so renaming one breaks the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Common.Config.Common.Search;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
{
    /// <summary>
    /// The editor labels each rule entry in a list by its Name member.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class DataTransferRule : TriggerBasedRule
    {
        public DataTransferRule() : base() {}

        /// <summary>
        /// This member is not serialized and returns a constant, so every data transfer rule runs
        /// in background mode and configuration cannot change that.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode => ExecutionMode.Background;

        private TriggerSourceObj triggerObjConfig;

        /// <summary>
        /// The editor hides this source when the trigger is Orchestrated or ObjectLeftState, or
        /// when the configuration mode is Simple and the trigger is RunOnce or Scheduled. In all
        /// other cases it is shown and optional.
        /// </summary>
        [DataMember(Order = 13, Name = "Source")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger source", HelpText = "For event based triggers, these filters define source object whose change will trigger rule execution. \nFor Scheduled and RunOnce triggers, these filters will be used to find objects rule will be executed on. Rule will be run for each found object.", Hidden = false, HideWhen = ".parent{  (._children{ .key == 'Trigger' && (.value == 'Orchestrated' || .value == 'ObjectLeftState' ) }) ||  (._children{ .key == 'ConfigurationMode' && .value == 'Simple' } && ._children{ .key == 'Trigger' && ( .value == 'RunOnce' || .value == 'Scheduled' ) }) }")]
        public override TriggerSourceObj TriggerObjConfig { get => triggerObjConfig; set { triggerObjConfig = value; } }

        /// <summary>
        /// The mode is nullable, so an unconfigured rule has no mode instead of the first enum
        /// value. IsRequired makes the editor demand a choice.
        /// </summary>
        private DataTransferMode? dataTransferMode;

        /// <summary>
        /// The stored key is DatTransferMode, and the ShowWhen expressions on ExportSettings and
        /// ImportSettings compare against that exact key, so the key and both expressions must
        /// change together.
        /// </summary>
        [DataMember(Order = 100, Name = "DatTransferMode")]
        [JsonConfEditor(Label = "Mode", IsRequired = true, HelpText = "Data transfer mode.")]
        public DataTransferMode? DataTransferMode { get => dataTransferMode; set { dataTransferMode = value; } }

        private Export export;

        /// <summary>
        /// These settings are hidden by default and shown only while the parent's mode key equals
        /// Export. Import settings below follow the same pattern with the value Import.
        /// </summary>
        [DataMember(Order = 101, Name = "ExportSettings")]
        [JsonConfEditor(Label = "Export settings", IsRequired = false, HelpText = "Data export settings.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'DatTransferMode' && .value == 'Export' } }")]
        public Export Export { get => export; set { export = value; } }

        private Import import;

        [DataMember(Order = 102, Name = "ImportSettings")]
        [JsonConfEditor(Label = "Import settings", IsRequired = false, HelpText = "Data import settings.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'DatTransferMode' && .value == 'Import' } }")]
        public Import Import { get => import; set { import = value; } }

        private bool updateMetadataInFiles = false;

        /// <summary>
        /// This setting is hidden in the editor and starts as false, so it changes only if it is
        /// set in the stored configuration or in code.
        /// </summary>
        [DataMember(Order = 103, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(IsRequired = false, Label = "Update metadata in file", HelpText = "Update metadata in file.", Hidden = true, DefaultValue = false)]
        public override bool UpdateMetadataInFiles { get => updateMetadataInFiles; set { updateMetadataInFiles = value; } }

        /// <summary>
        /// Each new instance gets a fresh GUID string. ClearOnCopy asks the editor to clear it when
        /// the element is copied, EmitDefaultValue false leaves it out of the output when it is
        /// null, and Order 10999 places it after the other members.
        /// </summary>
        private string arrayElementGuid = Guid.NewGuid().ToString();

        [DataMember(Name = "arrayElementGuid", EmitDefaultValue = false, Order = 10999)]
        [JsonConfEditor(TypeEditor = "guid", Hidden = true, IsRequired = true, ClearOnCopy = true)]
        public string ArrayElementGuid { get => arrayElementGuid; set { arrayElementGuid = value; } }

        /// <summary>
        /// Both error behaviours are fixed and not serialized: the rule-level behaviour is Stop and
        /// the property-level behaviour is Continue, and configuration cannot override either one.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour => ErrorHandlingBehaviour.Stop;

        [IgnoreDataMember]
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour => ErrorHandlingBehaviour.Continue;
    }

    [DataContract]
    public class Export : TransferBase
    {
        public Export() : base() {}
        /// <summary>
        /// A new instance starts with an empty list instead of null.
        /// </summary>
        private IEnumerable<Search> objectsForExport = new List<Search>();

        [DataMember(Order = 101, Name = "Objects")]
        [JsonConfEditor(Label = "Objects to export", HelpText = "Search conditions for finding objects to export.", ChildName = "Search")]
        public IEnumerable<Search> ObjectsForExport { get => objectsForExport; set { objectsForExport = value; } }

        private MetadataFormat metadataFormat;

        [DataMember(Order = 102, Name = "MetadataFormat")]
        [JsonConfEditor(IsRequired = false, DefaultValue = MetadataFormat.Json, Label = "Metadata export format", HelpText = "File format metadata will be exported stored to.", Hidden = true)]
        public MetadataFormat MetadataFormat { get => metadataFormat; set { metadataFormat = value; } }

        private FolderPathType folderPathType;

        [DataMember(Order = 103, Name = "FolderPathType")]
        [JsonConfEditor(IsRequired = false, DefaultValue = FolderPathType.Static, Label = "Folder path type", HelpText = "Choose how to extract full folder path. \n- Static - All data is exported to a static folder. \n- DynamicFromSourceObject - All data is exported to a folder defined by dynamic property expressions from the source object. \n- DynamicFromObjectsToExport - Each object's data is exported to a folder, defined by dynamic property expressions from the exported object. \nNote that when DynamicFromSourceObject type is selected and the rule triggers without a source object, folder path will be extracted as Static.")]
        public FolderPathType FolderPathType { get => folderPathType; set { folderPathType = value; } }

        private string folder;

        [DataMember(Order = 104, Name = "Folder")]
        [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = false, Label = "Folder path", HelpText = "Full to folder data will be exported to.")]
        public override string Folder { get => folder; set { folder = value; } }

        /// <summary>
        /// The value defaults to true in both the field and the editor attribute, so a new instance
        /// and a new editor entry agree.
        /// </summary>
        private bool overwrite = true;

        [DataMember(Order = 105, Name = "Overwrite")]
        [JsonConfEditor(IsRequired = false, DefaultValue = true, Label = "Overwrite", HelpText = "Overwrite any existing files.")]
        public bool Overwrite { get => overwrite; set => overwrite = value; }

        private TransferType type;

        [DataMember(Order = 106, Name = "ExportType")]
        [JsonConfEditor(IsRequired = false, Label = "Export type", DefaultValue = TransferType.FilesAndMetadata, HelpText = "Controls what data will be exported.")]
        public TransferType ExportType { get => type; set { type = value; } }

        private DataTransferFolderStructure folderStructure;

        [DataMember(Order =107, Name = "ExportFolderStructure")]
        [JsonConfEditor(IsRequired =false, Label = "Export folder structure", DefaultValue = DataTransferFolderStructure.Hierarchy, HelpText = "Structure of folder that data will be exported to.\n- Hierarchy - both files and metadata for each exported object will be stored in a single folder, named after object, like in the following example (for document with ID 1, version 2):\n    export\\(0-1-2)\\__metadata.json\n    export\\(0-1-2)\\file.docx\n- Flat - all files and metadata for all exported objects will be stored in a single folder and each file (both metadata and actual file) will have prefix denoting the object it belongs to, like in the following example (for document with ID 1, version 2):\n    export\\(0-1-2)__metadata.json\n    export\\(0-1-2)__file.docx\n")]
        public override DataTransferFolderStructure FolderStructure { get => folderStructure; set { folderStructure = value; } }

        /// <summary>
        /// This pattern is not serialized, so export configuration never stores it. It stays .*
        /// unless code sets it, and as a regular expression that matches any name.
        /// </summary>
        private string importRegexExpression = ".*";

        [IgnoreDataMember]
        public override string ImportRegexExpression { get => importRegexExpression; set { importRegexExpression = value; } }

        /// <summary>
        /// Worked example with the defaults: for a document of type 0, ID 1 and version 2, the
        /// prefix is (0-1-2). With the Flat structure and the __ separator, file.docx becomes
        /// (0-1-2)__file.docx. With Hierarchy, the prefix instead names the folder that holds
        /// file.docx and __metadata.json.
        /// </summary>
        private string exportObjectIdExpression = "%OBJVERSTR%";

        [DataMember(Order = 108, Name = "ExportObjectIdExpression")]
        [JsonConfEditor(TypeEditor = "placeholderText", Label = "Unique prefix expression for export", HelpText = "Expression that uniquely denotes object that is being exported. \nThis expression will be used as folder name in Hierarchy export and as filename prefix in Flat export. \nDefault value of %OBJVERSTR%, when used in combination with Hierarchy export will result in files (and metadata) from object being exported to folder named (TYPEID-OBJECTID-VERSION), and when used in combination with Flat export folder structure, files (and metadata) from object will have (TYPEID-OBJECTID-VERSION) prefix.", IsRequired = false, DefaultValue = "%OBJVERSTR%")]
        public override string ExportObjectIdExpression { get => exportObjectIdExpression; set { exportObjectIdExpression = value; } }

        private string prefixFileNameSeparator = "__";

        [DataMember(Order = 109, Name = "PrefixFileNameSeparator")]
        [JsonConfEditor(Label = "Prefix-filename separator", HelpText = "Separator used to separate Unique prefix expression for export and the actual filename of a file being exported. \nAlso used in exported metadata filename (__metadata.json). \n", IsRequired = false, DefaultValue = "__")]
        public override string PrefixFileNameSeparator { get => prefixFileNameSeparator; set { prefixFileNameSeparator = value; } }

        private DeleteMode deleteObjectAfterExport;

        [DataMember(Order = 110, Name = "DeleteAfterExport")]
        [JsonConfEditor(IsRequired = false, Label = "Delete after export", DefaultValue = DeleteMode.No, HelpText = "Whether to delete or destroy object after successful export.")]
        public DeleteMode DeleteObjectAfterExport { get => deleteObjectAfterExport; set { deleteObjectAfterExport = value; } }
    }
}
