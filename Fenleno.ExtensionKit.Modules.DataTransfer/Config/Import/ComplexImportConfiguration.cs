/*
 * Full import configuration that adds the richer options to the shared base settings. These are
 * the import type, the folder structure, a prefix regex with its separator for grouping files into
 * objects, file attribute properties that can use a regex or the import prefix, and object and
 * value list mapping rules. Several members override TransferBase members to give them
 * import-specific editor text and defaults. Their serialized names differ from the C# names.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.FieldMapping;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Workflow;
using Fenleno.ExtensionKit.Common.FileTransfer;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.Templates;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Export.SourceObjects;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Attributes;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Mapping;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import
{
	[DataContract]
	public class ComplexImportConfiguration: BaseImportConfiguration
	{
		/// <summary>
		/// Defaults to FilesAndMetadata both in code and in the editor. The base class hide rules
		/// test this value, using Files, Metadata and FilesAndMetadata.
		/// </summary>
		[DataMember(Order = 102, Name = "ImportType")]
		[JsonConfEditor(IsRequired = false, Label = "Import type", DefaultValue = TransferType.FilesAndMetadata, HelpText = "Controls what data will be imported.")]
		public TransferType ImportType { get; set; } = TransferType.FilesAndMetadata;

		/// <summary>
		/// Hidden from the editor and without an initializer, so it keeps the enum's default value
		/// unless stored configuration sets it.
		/// </summary>
		[DataMember(Order = 103, Name = "MetadataFormat")]
		[JsonConfEditor(IsRequired = false, DefaultValue = MetadataFormat.Json, Label = "Metadata format", HelpText = "File format metadata is stored in.", Hidden = true)]
		public MetadataFormat MetadataFormat { get; set; }

		/// <summary>
		/// Serialized as "ImportFolderStructure", and the ImportAs hide rule refers to that key,
		/// not to FolderStructure.
		/// </summary>
		[DataMember(Order = 107, Name = "ImportFolderStructure")]
		[JsonConfEditor(IsRequired = false, Label = "Import folder structure", DefaultValue = DataTransferFolderStructure.Hierarchy, HelpText = "Structure of folder that data will be imported from.\n" +
			"- Hierarchy - all files and metadata for each object import will be stored in a single folder.\n" +
			"- Flat - all files and metadata for import of all objects will be stored in a single folder and each file can have prefix denoting the object it belongs to.")]
		public override DataTransferFolderStructure FolderStructure { get; set; }

		/// <summary>
		/// It is declared with new, not override, so code that reads ImportAs through a base-typed
		/// reference gets the base member, not this value. It is hidden when the structure is Flat.
		/// </summary>
		[DataMember(Order = 108, Name = "ImportAs")]
		[JsonConfEditor(IsRequired = false, Label = "Import as single or multi file objects", DefaultValue = ImportAsType.SingleFileDocument, HideWhen = ".parent._children{.key == 'ImportFolderStructure' && (.value == 'Flat') }", HelpText = "How subfolders with only one document will be imported.")]
		public new ImportAsType ImportAs { get; set; }

		/// <summary>
		/// The default ".*" matches any name, so every file or folder qualifies for import until a
		/// narrower pattern is set.
		/// </summary>
		[DataMember(Order = 109, Name = "ImportRegexExpression")]
		[JsonConfEditor(Label = "Unique prefix regex expression for import", HelpText = "Regex expression that file or folder that are being imported must match. \n" +
				"This regex expression is used to identify files belonging to the same object for import. \n", IsRequired = false, DefaultValue = ".*")]
		public override string ImportRegexExpression { get; set; } = ".*";

		/// <summary>
		/// Excluded from serialization, so it cannot be changed through configuration. The
		/// placeholder string is cast explicitly to EkPlaceholderText.
		/// </summary>
		[IgnoreDataMember]
		public override EkPlaceholderText ExportObjectIdExpression { get; set; } = (EkPlaceholderText)"%OBJVERSTR%";
				
		/// <summary>
		/// The default empty separator means the prefix is expected to run straight into the
		/// filename.
		/// </summary>
		[DataMember(Order = 110, Name = "PrefixFileNameSeparator")]
		[JsonConfEditor(Label = "Prefix-filename separator", HelpText = "Separator used to separate filename prefix (matched with Unique prefix regex expression) and the actual filename of a file being imported. \n" +
				"This value is also used in metadata filename (__metadata.json). \n", IsRequired = false, DefaultValue = "")]
		public override string PrefixFileNameSeparator { get; set; } = "";

		/// <summary>
		/// Uses the full attribute entry, which supports regex and ImportPrefix. It shares the
		/// serialized name and Order with SimpleImportConfiguration's simpler list.
		/// </summary>
		[DataMember(Order = 113, Name = "ImportedObjectFileAttributeProperties")]
		[JsonConfEditor(IsRequired = false, ChildName = "File attribute property", Label = "File attribute properties", HelpText = "Object properties to set from imported file attributes.")]
		public IEnumerable<ImportedObjectFileAttributeProperty> FileAttributeProperties { get; set; }

		/// <summary>
		/// Hidden when only files are imported, since there is no metadata to map.
		/// </summary>
		[DataMember(Order = 120, Name = "ObjectMappingRules")]
		[JsonConfEditor(IsRequired = false, Label = "Object mapping rules", HelpText = "Object mapping rules.", ChildName = "Object mapping rule", Hidden = false, HideWhen = ".parent._children{.key == 'ImportType' && .value == 'Files' }")]
		public IEnumerable<ObjTypeMappingRule> ObjectMappingRules { get; set; }

		/// <summary>
		/// Hidden under the same Files-only condition as the object mapping rules.
		/// </summary>
		[DataMember(Order = 123, Name = "ValueListMappingRules")]
		[JsonConfEditor(IsRequired = false, Label = "Value list mapping rules", HelpText = "Value list mapping rules.", ChildName = "Value list mapping rule", Hidden = false, HideWhen = ".parent._children{.key == 'ImportType' && .value == 'Files' }")]
		public IEnumerable<ValueListMappingRule> ValueListMappingRules { get; set; }
	}
}
