/*
 * Holds the import settings shared by the simple and complex import configurations. It serializes
 * them by DataContract in a fixed Order, and subclasses fill the gaps in the numbering, such as
 * 102–103, 107–110, 113 and 120–123. Several editor visibility rules test a sibling ImportType
 * value, which ComplexImportConfiguration declares. Settings group into targets (folder, object
 * type and class), property writing (static values and error handling) and file handling (update
 * mode, deletion, shortcuts, duplicate checks).
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.FieldMapping;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.Templates;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Export.SourceObjects;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import
{
	[DataContract]
	public abstract class BaseImportConfiguration : TransferBase
	{
		/// <summary>
		/// Overrides the TransferBase member so the editor shows import-specific text. It is
		/// optional here.
		/// </summary>
		[DataMember(Order = 101, Name = "Folder")]
		[JsonConfEditor(IsRequired = false, Label = "Folder path", HelpText = "Full path to folder data will be imported from.")]
		public override EkPlaceholderText Folder { get; set; }

		/// <summary>
		/// Hidden when only metadata is imported, as there are no files to encrypt. The encryptors
		/// under EncryptFiles read its Password, and the PDF encryptor also reads CryptoAlgorithm.
		/// </summary>
		[DataMember(Order = 104, Name = "FileEncryption")]
		[JsonConfEditor(IsRequired = false, Label = "Encrypt files", HelpText = "Controls whether imported files will be encrypted.", Hidden = false, HideWhen = ".parent._children{.key == 'ImportType' && (.value == 'Metadata') }")]
		public FileEncryption FileEncryption { get; set; }


		/// <summary>
		/// Shown only when ImportType is Files, since the Metadata and FilesAndMetadata choices
		/// both hide it. AllowEmpty lets it be left unset.
		/// </summary>
		[DataMember(Order = 111, Name = "ImportFileAsObjType")]
		[MFObjType(AllowEmpty = true)]
		[JsonConfEditor(Label = "Imported object type", HelpText = "Imported object type.", Hidden = false, HideWhen = ".parent._children{.key == 'ImportType' && (.value == 'Metadata' || .value == 'FilesAndMetadata') }")]
		public MFIdentifier ImportFileAsObjType { get; set; }

		/// <summary>
		/// The class list is filtered by the object type chosen in ImportFileAsObjType. It uses the
		/// same hide rule, so type and class appear together.
		/// </summary>
		[DataMember(Order = 112, Name = "ImportFileAsObjClass")]
		[MFSubstructureReference(Label = "Imported object class",
		HelpText = "Imported object class.",
		FilterReferencePath = ".parent._children{.key == 'ImportFileAsObjType' }",
		Hidden = false, HideWhen = ".parent._children{.key == 'ImportType' && (.value == 'Metadata' || .value == 'FilesAndMetadata') }"
			)
		]
		[MFClass(AllowEmpty = true)]
		public MFIdentifier ImportFileAsObjClass { get; set; }

		/// <summary>
		/// The serialized name "ImportedObjectStaticProperties" differs from the C# name. Renaming
		/// the property keeps stored configurations readable, but changing Name does not.
		/// </summary>
		[DataMember(Order = 114, Name = "ImportedObjectStaticProperties")]
		[JsonConfEditor(IsRequired = false, ChildName = "Static property", Label = "Static object properties", HelpText = "Static imported object properties to set.")]
		public IEnumerable<StaticPropertySetter> StaticProperties { get; set; }

		/// <summary>
		/// Unlike FileUpdateBehavior, there is no initializer, so an instance built in code gets
		/// the enum's default value and not the editor's Stop. SetFileAttributeProperties compares
		/// against Stop to decide between throwing and logging.
		/// </summary>
		[DataMember(Order = 115, Name = "PropertyErrorHandlingBehaviour")]
		[JsonConfEditor(Label = "Property error handling behaviour", IsRequired = false, DefaultValue = ErrorHandlingBehaviour.Stop, HelpText = "Defines how errors in setting properties are handled: \n" +
				"- Stop: if there is error in updating one property no properties will be updated. \n" +
				"- Continue: if there is error in updating one property others will be updated.")]
		public ErrorHandlingBehaviour PropertyErrorHandlingBehaviour { get; set; }

		/// <summary>
		/// The initializer matches the editor default, so code-built and editor-built
		/// configurations agree.
		/// </summary>
		[DataMember(Order = 116, Name = "FileUpdateBehavior")]
		[JsonConfEditor(Label = "File update behavior", HelpText = "If object exists in M-Files, controls file update behavior. \n" +
				" - DoNotUpdate: Does not modify object files.\n" +
				"  - AppendAndReplace: Appends all files to object, replacing any existing file on object that has the same filename as any of the import files.\n" +
				"  - Overwrite: Removes all files on existing M-Files object and adds import files.\n ", IsRequired = false, DefaultValue = FileUpdateBehavior.AppendAndReplace)]
		public FileUpdateBehavior FileUpdateBehavior { get; set; } = FileUpdateBehavior.AppendAndReplace;

		[DataMember(Order = 117, Name = "DeleteAfterImport")]
		[JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Delete file after import", HelpText = "Whether to delete file after import.")]
		public bool DeleteAfterImport { get; set; }

		/// <summary>
		/// Offered only when ImportType is Files.
		/// </summary>
		[DataMember(Order = 118, Name = "CreateShortcut")]
		[JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Create shortcut", HelpText = "Whether to create shortcut to imported file.", Hidden = true, ShowWhen = ".parent._children{.key == 'ImportType' && .value == 'Files' }")]
		public bool CreateShortcut { get; set; }

		/// <summary>
		/// Shown only while CreateShortcut is true.
		/// </summary>
		[DataMember(Order = 119, Name = "Shortcut")]
		[JsonConfEditor(IsRequired = false, Label = "Shortcut", HelpText = "Shortcut settings.", Hidden = true, ShowWhen = ".parent._children{.key == 'CreateShortcut' && .value == true }")]
		public Shortcut Shortcut { get; set; }

		[DataMember(Order = 124, Name = "CheckForDuplicates")]
		[JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Duplicates detection", HelpText = "Whether to check for duplicates when importing objects.")]
		public bool CheckForDuplicates { get; set; }

		/// <summary>
		/// Shown only while CheckForDuplicates is true. Each rule is a set of properties that must
		/// be unique for an object type.
		/// </summary>
		[DataMember(Order = 125, Name = "DuplicateDetectionRules")]
		[JsonConfEditor(IsRequired = false, Label = "Duplicates detection rules", HelpText = "Sets of properties that must be unique for object of specified type.", ChildName = "Duplicates detection rule", Hidden = true, ShowWhen = ".parent._children{.key == 'CheckForDuplicates' && .value == true }")]
		public IEnumerable<DuplicateDetectionRule> DuplicateDetectionRules { get; set; }
	}
}
