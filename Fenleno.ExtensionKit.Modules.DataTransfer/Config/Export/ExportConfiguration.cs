/*
 * Export settings for the data transfer module. They say which objects to find (a list of
 * searches), where to write them (static or dynamic folder expressions), in which layout
 * (hierarchy or flat), under what names (id prefix, separator and an optional filename template),
 * and whether to overwrite files or delete objects afterwards. It overrides the abstract
 * TransferBase members, giving defaults that match the editor defaults for the prefix and
 * separator. Only the import regex is left out of serialization. Serialized member orders run from
 * 101 to 111.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Common;
using TransferType = Fenleno.ExtensionKit.Common.Config.Common.Enums.TransferType;


namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Export
{
	[DataContract]
	public class ExportConfiguration : TransferBase
	{
		/// <summary>
		/// Starts as an empty list, so a new instance can be enumerated without a null check; with
		/// no searches, nothing is selected for export.
		/// </summary>
		[DataMember(Order = 101, Name = "Objects")]
		[JsonConfEditor(Label = "Objects to export", HelpText = "Search conditions for finding objects to export.", ChildName = "Search")]
		public IEnumerable<Search> ObjectsForExport { get; set; } = new List<Search>();

		/// <summary>
		/// Hidden in the editor, so users cannot choose it there. The initializer-free property
		/// starts at the enum's zero value, not at the editor's Json default.
		/// </summary>
		[DataMember(Order = 102, Name = "MetadataFormat")]
		[JsonConfEditor(IsRequired = false, DefaultValue = MetadataFormat.Json, Label = "Metadata export format", HelpText = "File format metadata will be exported stored to.", Hidden = true)]
		public MetadataFormat MetadataFormat { get; set; }

		/// <summary>
		/// Picks whether the Folder expression is resolved once, against the source object, or per
		/// exported object. Per its help text, a dynamic-from-source rule with no source object
		/// falls back to Static.
		/// </summary>
		[DataMember(Order = 103, Name = "FolderPathType")]
		[JsonConfEditor(IsRequired = false, DefaultValue = FolderPathType.Static, Label = "Folder path type", HelpText = "Choose how to extract full folder path. \n- Static - All data is exported to a static folder. \n- DynamicFromSourceObject - All data is exported to a folder defined by dynamic property expressions from the source object. \n- DynamicFromObjectsToExport - Each object's data is exported to a folder, defined by dynamic property expressions from the exported object. \nNote that when DynamicFromSourceObject type is selected and the rule triggers without a source object, folder path will be extracted as Static.")]
		public FolderPathType FolderPathType { get; set; }

		/// <summary>
		/// A placeholder expression, not a literal path, so it can hold property expressions when
		/// the folder path type is dynamic.
		/// </summary>
		[DataMember(Order = 104, Name = "Folder")]
		[JsonConfEditor(IsRequired = false, Label = "Folder path", HelpText = "Full to folder data will be exported to.")]
		public override EkPlaceholderText Folder { get; set; }

		/// <summary>
		/// The initializer matches the editor default, so a newly constructed configuration
		/// overwrites existing files.
		/// </summary>
		[DataMember(Order = 105, Name = "Overwrite")]
		[JsonConfEditor(IsRequired = false, DefaultValue = true, Label = "Overwrite", HelpText = "Overwrite any existing files.")]
		public bool Overwrite { get; set; } = true;

		/// <summary>
		/// Has no property initializer, so a new instance holds the enum's zero value until
		/// configured.
		/// </summary>
		[DataMember(Order = 106, Name = "ExportType")]
		[JsonConfEditor(IsRequired = false, Label = "Export type", DefaultValue = TransferType.OnlyFilesWithMetadata, HelpText = "Controls what data will be exported.")]
		public TransferType ExportType { get; set; }
		
		/// <summary>
		/// The layout decides how the object id prefix is used. In Hierarchy it names a subfolder;
		/// in Flat it becomes a filename prefix joined by PrefixFileNameSeparator.
		/// </summary>
		[DataMember(Order = 107, Name = "ExportFolderStructure")]
		[JsonConfEditor(IsRequired = false, Label = "Export folder structure", DefaultValue = DataTransferFolderStructure.Hierarchy, HelpText = "Structure of folder that data will be exported to.\n- Hierarchy - both files and metadata for each exported object will be stored in a single folder, named after object, like in the following example (for document with ID 1, version 2):\n    export\\(0-1-2)\\__metadata.json\n    export\\(0-1-2)\\file.docx\n- Flat - all files and metadata for all exported objects will be stored in a single folder and each file (both metadata and actual file) will have prefix denoting the object it belongs to, like in the following example (for document with ID 1, version 2):\n    export\\(0-1-2)__metadata.json\n    export\\(0-1-2)__file.docx\n")]
		public override DataTransferFolderStructure FolderStructure { get; set; }

		/// <summary>
		/// Excluded from serialization, so export configs never persist it. The ".*" default
		/// matches any name wherever the base type's regex is read.
		/// </summary>
		[IgnoreDataMember]
		public override string ImportRegexExpression { get; set; } = ".*";

		/// <summary>
		/// The string default is assigned directly to an EkPlaceholderText. For document type 0, id
		/// 1, version 2, the help text gives the result "(0-1-2)".
		/// </summary>
		[DataMember(Order = 108, Name = "ExportObjectIdExpression")]
		[JsonConfEditor(Label = "Unique prefix expression for export", HelpText = "Expression that uniquely denotes object that is being exported. \nThis expression will be used as folder name in Hierarchy export and as filename prefix in Flat export. \nDefault value of %OBJVERSTR%, when used in combination with Hierarchy export will result in files (and metadata) from object being exported to folder named (TYPEID-OBJECTID-VERSION), and when used in combination with Flat export folder structure, files (and metadata) from object will have (TYPEID-OBJECTID-VERSION) prefix.", IsRequired = false, DefaultValue = "%OBJVERSTR%")]
		public override EkPlaceholderText ExportObjectIdExpression { get; set; } = "%OBJVERSTR%";

		/// <summary>
		/// Also separates the prefix from the metadata filename in Flat mode. For example, with
		/// "(0-1-2)" and "__", the file becomes "(0-1-2)__file.docx".
		/// </summary>
		[DataMember(Order = 109, Name = "PrefixFileNameSeparator")]
		[JsonConfEditor(Label = "Prefix-filename separator", HelpText = "Separator used to separate Unique prefix expression for export and the actual filename of a file being exported. \nAlso used in exported metadata filename (__metadata.json). \n", IsRequired = false, DefaultValue = "__")]
		public override string PrefixFileNameSeparator { get; set; } = "__";

		/// <summary>
		/// Chooses whether an exported object is kept, deleted or destroyed after a successful
		/// export. A new instance holds the enum's zero value.
		/// </summary>
		[DataMember(Order = 110, Name = "DeleteAfterExport")]
		[JsonConfEditor(IsRequired = false, Label = "Delete after export", DefaultValue = DeleteMode.No, HelpText = "Whether to delete or destroy object after successful export.")]
		public DeleteMode DeleteObjectAfterExport { get; set; }

		/// <summary>
		/// When empty, names fall back to the original filename in Hierarchy mode and to prefix,
		/// separator and filename in Flat mode. __FILENAME inserts the original name.
		/// </summary>
		[DataMember(Order = 111, Name = "FileNameTemplate")]
		[JsonConfEditor(IsRequired = false, Label = "Filename template", HelpText = "Optional template for exported file names. Supports placeholders and property expressions. Use __FILENAME to include the original M-Files filename. Leave empty to use the legacy filename generation: original filename in Hierarchy mode, and unique prefix + separator + original filename in Flat mode.")]
		public EkPlaceholderText FileNameTemplate { get; set; }
	}
}
