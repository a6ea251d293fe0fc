/*
 * Holds the saved settings for one import job and extends TransferBase with import-specific
 * choices. Each property is saved under its DataMember Name and Order. The JsonConfEditor and MF
 * attributes describe how the configuration editor shows and validates it. The editor's HideWhen
 * and ShowWhen expressions find sibling values by those saved names, so ImportType decides whether
 * the fixed object type, class and shortcut options or the mapping rules are offered.
 * CreateShortcut and CheckForDuplicates reveal their dependent settings in the same way. Changing
 * a Name string therefore affects both stored configurations and those expressions.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Mapping;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
{
    [DataContract]
    public class Import : TransferBase
    {
        /// <summary>
        /// Overrides the base folder property so that it carries import-specific serialization and
        /// editor text; the editor does not require it.
        /// </summary>
        [DataMember(Order = 101, Name = "Folder")]
        [JsonConfEditor(TypeEditor = "placeholderText",
            IsRequired = false,
            Label = "Folder path",
            HelpText = "Full path to folder data will be imported from.")]
        public override string Folder { get; set; }

        /// <summary>
        /// Drives editor visibility for later settings: Files hides the mapping rules and shows the
        /// shortcut option, while Metadata or FilesAndMetadata hides the fixed object type and
        /// class and shows the mapping rules.
        /// </summary>
        [DataMember(Order = 102, Name = "ImportType")]
        [JsonConfEditor(IsRequired = false, Label = "Import type",
            DefaultValue = TransferType.Files, HelpText = "Controls what data will be imported.")]
        public TransferType ImportType { get; set; } = TransferType.Files;

        /// <summary>
        /// The editor hides this setting, so the Json initializer stays in place unless the stored
        /// configuration sets the value directly.
        /// </summary>
        [DataMember(Order = 103, Name = "MetadataFormat")]
        [JsonConfEditor(IsRequired = false, DefaultValue = MetadataFormat.Json, Label = "Metadata format", HelpText = "File format metadata is stored in.", Hidden = true)]
        public MetadataFormat MetadataFormat { get; set; } = MetadataFormat.Json;

        /// <summary>
        /// Saved under the key ImportFolderStructure rather than the property name, and the
        /// HideWhen expression on ImportAs refers to that key.
        /// </summary>
        [DataMember(Order = 107, Name = "ImportFolderStructure")]
        [JsonConfEditor(IsRequired = false, Label = "Import folder structure",
            DefaultValue = DataTransferFolderStructure.Hierarchy,
            HelpText = "Structure of folder that data will be imported from.\n" +
            "- Hierarchy - all files and metadata for each object import will be stored in a single folder.\n" +
            "- Flat - all files and metadata for import of all objects will be stored in " +
            "a single folder and each file can have prefix denoting the object it belongs to.")]
        public override DataTransferFolderStructure FolderStructure { get; set; } = DataTransferFolderStructure.Hierarchy;

        /// <summary>
        /// The editor hides this once ImportFolderStructure is Flat, but a value saved earlier
        /// stays in the configuration.
        /// </summary>
        [DataMember(Order = 108, Name = "ImportAs")]
        [JsonConfEditor(IsRequired = false, Label = "Import as single or multi file objects",
        DefaultValue = ImportAsType.SingleFileDocument, HideWhen = ".parent._children{.key == 'ImportFolderStructure' && (.value == 'Flat') }",
        HelpText = "How subfolders with only one document will be imported.")]
        public ImportAsType ImportAs { get; set; } = ImportAsType.SingleFileDocument;

        /// <summary>
        /// The default .* matches any name, so by default this expression lets every file or folder
        /// through.
        /// </summary>
        [DataMember(Order = 109, Name = "ImportRegexExpression")]
        [JsonConfEditor(Label = "Unique prefix regex expression for import",
            HelpText = "Regex expression that file or folder that are being imported must match. " +
                "\nThis regex expression is used to identify files belonging to the same object for import. \n",
            IsRequired = false, DefaultValue = ".*")]
        public override string ImportRegexExpression { get; set; } = ".*";

        /// <summary>
        /// Marked IgnoreDataMember, so the value is neither saved nor shown in the editor, and an
        /// instance keeps the initializer value unless code assigns another.
        /// </summary>
        [IgnoreDataMember]
        public override string ExportObjectIdExpression { get; set; } = "%OBJVERSTR%";

        /// <summary>
        /// Optional; its editor default and initializer are both the same empty value.
        /// </summary>
        [DataMember(Order = 110, Name = "PrefixFileNameSeparator")]
        [JsonConfEditor(Label = "Prefix-filename separator",
            HelpText = "Separator used to separate filename prefix (matched with Unique prefix regex expression) " +
                "and the actual filename of a file being imported. \nThis value is also used in metadata filename " +
                "(__metadata.json). \n",
            IsRequired = false, DefaultValue = "")]
        public override string PrefixFileNameSeparator { get; set; } = "";

        /// <summary>
        /// Hidden in the editor when ImportType is Metadata or FilesAndMetadata, so it is offered
        /// only for Files imports, and AllowEmpty lets it stay unset.
        /// </summary>
        [DataMember(Order = 111, Name = "ImportFileAsObjType")]
        [MFObjType(AllowEmpty = true)]
        [JsonConfEditor(Label = "Imported object type",
            HelpText = "Imported object type.",
            Hidden = false,
            HideWhen = ".parent._children{.key == 'ImportType' && (.value == 'Metadata' || .value == 'FilesAndMetadata') }")]
        public MFIdentifier ImportFileAsObjType { get; set; }

        /// <summary>
        /// FilterReferencePath limits the class choices to those of the object type picked in
        /// ImportFileAsObjType, so that type has to be chosen first, and the same ImportType
        /// condition hides this picker.
        /// </summary>
        [DataMember(Order = 112, Name = "ImportFileAsObjClass")]
        [MFSubstructureReference(Label = "Imported object class",
            HelpText = "Imported object class.",
            FilterReferencePath = ".parent._children{.key == 'ImportFileAsObjType' }",
            Hidden = false,
            HideWhen = ".parent._children{.key == 'ImportType' && (.value == 'Metadata' || .value == 'FilesAndMetadata') }")]
        [MFClass(AllowEmpty = true)]
        public MFIdentifier ImportFileAsObjClass { get; set; }

        /// <summary>
        /// This list and StaticProperties have no initializer, so a newly constructed Import holds
        /// null for them rather than an empty sequence.
        /// </summary>
        [DataMember(Order = 113, Name = "ImportedObjectFileAttributeProperties")]
        [JsonConfEditor(IsRequired = false, ChildName = "File attribute property", Label = "File attribute properties",
            HelpText = "Object properties to set from imported file attributes.")]
        public IEnumerable<ImportedObjectFileAttributeProperty> FileAttributeProperties { get; set; }

        [DataMember(Order = 114, Name = "ImportedObjectStaticProperties")]
        [JsonConfEditor(IsRequired = false, ChildName = "Static property", Label = "Static object properties",
            HelpText = "Static imported object properties to set.")]
        public IEnumerable<StaticPropertySetter> StaticProperties { get; set; }

        /// <summary>
        /// Unlike most neighbouring settings it has no initializer, so the Stop default is given
        /// only to the editor and a newly constructed instance holds the enum's zero value.
        /// </summary>
        [DataMember(Order = 115, Name = "PropertyErrorHandlingBehaviour")]
        [JsonConfEditor(Label = "Property error handling behaviour",
            IsRequired = false, DefaultValue = ErrorHandlingBehaviour.Stop,
            HelpText =
            "Defines how errors in setting properties are handled: \n" +
            "- Stop: if there is error in updating one property no properties will be updated. \n" +
            "- Continue: if there is error in updating one property others will be updated.")]
        public ErrorHandlingBehaviour PropertyErrorHandlingBehaviour { get; set; }

        /// <summary>
        /// The editor help describes three behaviours for objects that already exist;
        /// AppendAndReplace is both the editor default and the initializer.
        /// </summary>
        [DataMember(Order = 116, Name = "FileUpdateBehavior")]
        [JsonConfEditor(Label = "File update behavior",
            HelpText = "If object exists in M-Files, controls file update behavior. " +
            "\n - DoNotUpdate: Does not modify object files." +
            "\n  - AppendAndReplace: Appends all files to object, replacing any existing file on object that has the " +
            "same filename as any of the import files." +
            "\n  - Overwrite: Removes all files on existing M-Files object and adds import files." +
            "\n ",
            IsRequired = false, DefaultValue = FileUpdateBehavior.AppendAndReplace)]
        public FileUpdateBehavior FileUpdateBehavior { get; set; } = FileUpdateBehavior.AppendAndReplace;

        [DataMember(Order = 117, Name = "DeleteAfterImport")]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Delete file after import",
            HelpText = "Whether to delete file after import.")]
        public bool DeleteAfterImport { get; set; } = false;

        /// <summary>
        /// Shown only when ImportType is Files.
        /// </summary>
        [DataMember(Order = 118, Name = "CreateShortcut")]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Create shortcut",
            HelpText = "Whether to create shortcut to imported file.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ImportType' && .value == 'Files' }")]
        public bool CreateShortcut { get; set; } = false;

        /// <summary>
        /// Shown only when CreateShortcut is true, and CreateShortcut is itself shown only for
        /// Files imports, so in the editor both conditions must hold before this appears.
        /// </summary>
        [DataMember(Order = 119, Name = "Shortcut")]
        [JsonConfEditor(IsRequired = false, Label = "Shortcut",
            HelpText = "Shortcut settings.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'CreateShortcut' && .value == true }")]
        public Shortcut Shortcut { get; set; }

        /// <summary>
        /// Hidden when ImportType is Files, the reverse of the fixed object type and class pickers;
        /// with no initializer the list may be null.
        /// </summary>
        [DataMember(Order = 120, Name = "ObjectMappingRules")]
        [JsonConfEditor(IsRequired = false, Label = "Object mapping rules",
            HelpText = "Object mapping rules.",
            ChildName = "Object mapping rule",
            Hidden = false,
            HideWhen = ".parent._children{.key == 'ImportType' && .value == 'Files' }")]
        public IEnumerable<ObjTypeMappingRule> ObjectMappingRules { get; set; }

        /// <summary>
        /// Uses the same visibility condition as ObjectMappingRules, so the two rule lists appear
        /// and disappear together.
        /// </summary>
        [DataMember(Order = 123, Name = "ValueListMappingRules")]
        [JsonConfEditor(IsRequired = false, Label = "Value list mapping rules",
            HelpText = "Value list mapping rules.",
            ChildName = "Value list mapping rule",
            Hidden = false,
            HideWhen = ".parent._children{.key == 'ImportType' && .value == 'Files' }")]
        public IEnumerable<ValueListMappingRule> ValueListMappingRules { get; set; }

        [DataMember(Order = 124, Name = "CheckForDuplicates")]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Duplicates detection",
            HelpText = "Whether to check for duplicates when importing objects.")]
        public bool CheckForDuplicates { get; set; } = false;

        /// <summary>
        /// Shown only when CheckForDuplicates is true; each rule names a set of properties that
        /// must be unique for an object type.
        /// </summary>
        [DataMember(Order = 125, Name = "DuplicateDetectionRules")]
        [JsonConfEditor(IsRequired = false, Label = "Duplicates detection rules",
            HelpText = "Sets of properties that must be unique for object of specified type.",
            ChildName = "Duplicates detection rule",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'CheckForDuplicates' && .value == true }")]
        public IEnumerable<DuplicateDetectionRule> DuplicateDetectionRules { get; set; }
    }
}
