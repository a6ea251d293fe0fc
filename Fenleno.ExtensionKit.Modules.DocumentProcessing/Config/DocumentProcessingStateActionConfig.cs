/*
 * Holds the configuration for one document-processing workflow state action: a nullable Action
 * value chosen in the configuration editor, plus one settings object per action type, each given a
 * new instance by its property initializer. The editor hides every settings block and shows only
 * the one whose ShowWhen test matches the chosen Action text. At run time GetActionSettings, an
 * override of the StateActionConfig method, switches on Action and hands back the matching
 * settings object, or null. An action is only editable and usable when three things stay in step:
 * the enum text in ShowWhen, the switch case, and the property that case returns.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using System;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    /// <summary>
    /// One workflow state action: the Action value picks which of the settings objects below is
    /// used; the others stay serialized but are ignored.
    /// </summary>
    [DataContract()]
    public class DocumentProcessingStateActionConfig : StateActionConfig
    {
        /// <summary>
        /// Nullable so an unset action survives deserialization; GetActionSettings then returns
        /// null.
        /// </summary>
        [DataMember(Order = 3, Name = "Action")]
        [JsonConfEditor(
            IsRequired = true,
            Label = "Action",
            HelpText = "Type of action.")]
        public StateActionType? Action { get; set; }

        /// <summary>
        /// Every settings block shares Order 10, so the data contract serializer orders them by
        /// member name within that group.
        /// </summary>
        [DataMember(Order = 10, Name = "ConvertToPdf")]
        [JsonConfEditor(
            Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'ConvertToPdf' }"
        )]
        public ConvertToPdfSettingsConfig ConvertToPdf { get; set; } = new ConvertToPdfSettingsConfig();


        /// <summary>
        /// The serialized name "UndoPdfConversion" differs from the property name, so renaming the
        /// property does not break stored configuration, but changing Name does.
        /// </summary>
        [DataMember(Order = 10, Name = "UndoPdfConversion")]
        [JsonConfEditor(
            Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'UndoPdfConversion' }"
        )]
        public UndoConvertToPdfSettingsConfig UndoConvertToPdf { get; set; } = new UndoConvertToPdfSettingsConfig();

        /// <summary>
        /// Property name, serialized Name and ShowWhen value are all "RestoreOriginal", but the
        /// type is RestoreFromPdfSettingsConfig. This block is distinct from UndoConvertToPdf
        /// above, and each is returned by its own case.
        /// </summary>
        [DataMember(Order = 10, Name = "RestoreOriginal")]
        [JsonConfEditor(
            Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'RestoreOriginal' }"
        )]
        public RestoreFromPdfSettingsConfig RestoreOriginal { get; set; } = new RestoreFromPdfSettingsConfig();


        /// <summary>
        /// The property is plural (AddSignatures) but the stored key and the ShowWhen value are
        /// singular "AddSignature". Existing configuration is read by that key, so only the
        /// property name can change freely.
        /// </summary>
        [DataMember(Order = 10, Name = "AddSignature")]
        [JsonConfEditor(
           Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'AddSignature' }"
        )]
        public AddSignatureSettingsConfig AddSignatures { get; set; } = new AddSignatureSettingsConfig();

        /// <summary>
        /// Same pattern as AddSignatures: the plural property is stored under the singular key
        /// "AddWatermark", which also matches the enum text tested by ShowWhen.
        /// </summary>
        [DataMember(Order = 10, Name = "AddWatermark")]
        [JsonConfEditor(
           Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'AddWatermark' }"
        )]
        public AddWatermarkSettingsConfig AddWatermarks { get; set; } = new AddWatermarkSettingsConfig();


        /// <summary>
        /// Stored under the singular "RemoveSignature", while both the property and its type name
        /// are plural.
        /// </summary>
        [DataMember(Order = 10, Name = "RemoveSignature")]
        [JsonConfEditor(
           Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'RemoveSignature' }"
        )]
        public RemoveSignaturesSettingsConfig RemoveSignatures { get; set; } = new RemoveSignaturesSettingsConfig();


        /// <summary>
        /// Stored under the singular "RemoveWatermark", while both the property and its type name
        /// are plural.
        /// </summary>
        [DataMember(Order = 10, Name = "RemoveWatermark")]
        [JsonConfEditor(
           Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'RemoveWatermark' }"
        )]
        public RemoveWatermarksSettingsConfig RemoveWatermarks { get; set; } = new RemoveWatermarksSettingsConfig();


        /// <summary>
        /// Key, property and enum value are all "MergeDocuments". UndoMerge below keeps its own
        /// separate settings, so configuring one does not fill in the other.
        /// </summary>
        [DataMember(Order = 10, Name = "MergeDocuments")]
        [JsonConfEditor(
           Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'MergeDocuments' }"
        )]
        public MergeDocumentsSettingsConfig MergeDocuments { get; set; } = new MergeDocumentsSettingsConfig();


        /// <summary>
        /// The ShowWhen test uses the enum value 'UndoMergeDocuments', while the serialized member
        /// name is "UndoMerge"; the two must be edited independently.
        /// </summary>
        [DataMember(Order = 10, Name = "UndoMerge")]
        [JsonConfEditor(
           Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'UndoMergeDocuments' }"
        )]
        public UndoMergeSettingsConfig UndoMerge { get; set; } = new UndoMergeSettingsConfig();

        /// <summary>
        /// Shown only when Action is 'SyncFileNamesWithObjectTitle', which is not the member name
        /// "SyncFileNames".
        /// </summary>
        [DataMember(Order = 10, Name = "SyncFileNames")]
        [JsonConfEditor(
           Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'SyncFileNamesWithObjectTitle' }"
        )]
        public SyncFileNamesWithObjectTitleSettingsConfig SyncFileNames { get; set; } = new SyncFileNamesWithObjectTitleSettingsConfig();

        /// <summary>
        /// The plural property AddBarcodes is stored under the singular "AddBarcode". For example,
        /// Action = AddBarcode shows this block and makes GetActionSettings return it.
        /// </summary>
        [DataMember(Order = 10, Name = "AddBarcode")]
        [JsonConfEditor(
           Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'AddBarcode' }"
        )]
        public AddBarcodeSettingsConfig AddBarcodes { get; set; } = new AddBarcodeSettingsConfig();

        /// <summary>
        /// Read and add barcode settings are separate objects with different types, each picked by
        /// its own enum value.
        /// </summary>
        [DataMember(Order = 10, Name = "ReadBarcode")]
        [JsonConfEditor(
           Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'ReadBarcode' }"
        )]
        public ReadBarcodeSettingsConfig ReadBarcode { get; set; } = new ReadBarcodeSettingsConfig();


        /// <summary>
        /// Shown and returned only for the AddOrReplaceFile action. RemoveFile below has its own
        /// settings type.
        /// </summary>
        [DataMember(Order = 10, Name = "AddOrReplaceFile")]
        [JsonConfEditor(
           Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'AddOrReplaceFile' }"
        )]
        public AddOrReplaceFileSettingsConfig AddOrReplaceFile { get; set; } = new AddOrReplaceFileSettingsConfig();


        /// <summary>
        /// Key, property and enum value are all "RemoveFile", so it matches the case that returns
        /// it.
        /// </summary>
        [DataMember(Order = 10, Name = "RemoveFile")]
        [JsonConfEditor(
           Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'RemoveFile' }"
        )]
        public RemoveFileSettingsConfig RemoveFile { get; set; } = new RemoveFileSettingsConfig();


        /// <summary>
        /// The multi-line attribute layout here carries the same meaning as the single-line form
        /// used from this point on.
        /// </summary>
        [DataMember(Order = 10, Name = "AddBlankPage")]
        [JsonConfEditor(
           Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'AddBlankPage' }"
        )]
        public AddBlankPageSettingsConfig AddBlankPage { get; set; } = new AddBlankPageSettingsConfig();

        /// <summary>
        /// The property name SplitDocumentSettings differs from the stored key "SplitDocument". The
        /// switch returns this property for the SplitDocument case.
        /// </summary>
        [DataMember(Order = 10, Name = "SplitDocument")]
        [JsonConfEditor(Label = "Configuration", Hidden = true, ShowWhen = ".parent._children{.key == 'Action' && .value == 'SplitDocument' }")]
        public SplitDocumentSettingsConfig SplitDocumentSettings { get; set; } = new SplitDocumentSettingsConfig();

        /// <summary>
        /// Encryption and decryption keep independent settings objects, so values entered for one
        /// do not carry over to the other.
        /// </summary>
        [DataMember(Order = 10, Name = "EncryptFile")]
        [JsonConfEditor(Label = "Configuration", Hidden = true, ShowWhen = ".parent._children{.key == 'Action' && .value == 'EncryptFile' }")]
        public EncryptFileSettingsConfig EncryptFile { get; set; } = new EncryptFileSettingsConfig();

        /// <summary>
        /// Selected only when Action is DecryptFile. It is returned by the matching case in
        /// GetActionSettings.
        /// </summary>
        [DataMember(Order = 10, Name = "DecryptFile")]
        [JsonConfEditor(Label = "Configuration", Hidden = true, ShowWhen = ".parent._children{.key == 'Action' && .value == 'DecryptFile' }")]
        public DecryptFileSettingsConfig DecryptFile { get; set; } = new DecryptFileSettingsConfig();

        /// <summary>
        /// Separate from AddSignatures: Action AddDigitalSignature shows and returns this block,
        /// while AddSignature selects the other one.
        /// </summary>
        [DataMember(Order = 10, Name = "AddDigitalSignature")]
        [JsonConfEditor(Label = "Configuration", Hidden = true, ShowWhen = ".parent._children{.key == 'Action' && .value == 'AddDigitalSignature' }")]
        public AddDigitalSignatureSettingsConfig AddDigitalSignature { get; set; } = new AddDigitalSignatureSettingsConfig();

        /// <summary>
        /// Separate from ConvertToPdf: each action has its own key, ShowWhen value and switch case.
        /// </summary>
        [DataMember(Order = 10, Name = "ConvertToSearchablePdf")]
        [JsonConfEditor(Label = "Configuration", Hidden = true, ShowWhen = ".parent._children{.key == 'Action' && .value == 'ConvertToSearchablePdf' }")]
        public ConvertToSearchablePdfSettingsConfig ConvertToSearchablePdf { get; set; } = new ConvertToSearchablePdfSettingsConfig();

        /// <summary>
        /// This is the last settings block. Any new block added after it also needs a matching case
        /// in GetActionSettings.
        /// </summary>
        [DataMember(Order = 10, Name = "OpticalTextExtraction")]
        [JsonConfEditor(Label = "Configuration", Hidden = true, ShowWhen = ".parent._children{.key == 'Action' && .value == 'OpticalTextExtraction' }")]
        public OpticalTextExtractionSettingsConfig OpticalTextExtraction { get; set; } = new OpticalTextExtractionSettingsConfig();

        /// <summary>
        /// Maps the selected Action to its settings object. Adding an action type needs a new
        /// property here and a new case, or the action resolves to null.
        /// </summary>
        public override Fenleno.ExtensionKit.Common.Config.Common.ActionSettingsConfig GetActionSettings()
        {
            // A null Action matches no case and falls through to the null return.
            switch (Action)
            {
                // The cases do not follow the property order above. For example, AddWatermark is
                // tested before AddSignature, but since each case returns directly, order has no
                // effect.
                case StateActionType.ConvertToPdf:
                    return this.ConvertToPdf;
                // The enum UndoPdfConversion returns the property UndoConvertToPdf, whose stored
                // key is also "UndoPdfConversion".
                case StateActionType.UndoPdfConversion:
                    return this.UndoConvertToPdf;
                case StateActionType.RestoreOriginal:
                    return this.RestoreOriginal;
                // Trace: Action = AddWatermark returns AddWatermarks, the object stored under key
                // "AddWatermark".
                case StateActionType.AddWatermark:
                    return this.AddWatermarks;
                case StateActionType.AddSignature:
                    return this.AddSignatures;
                case StateActionType.RemoveWatermark:
                    return this.RemoveWatermarks;
                case StateActionType.RemoveSignature:
                    return this.RemoveSignatures;
                case StateActionType.MergeDocuments:
                    return this.MergeDocuments;
                // The enum name here is UndoMergeDocuments, while the property and key are both
                // UndoMerge.
                case StateActionType.UndoMergeDocuments:
                    return this.UndoMerge;

                // The enum SyncFileNamesWithObjectTitle maps to the shorter property and key
                // SyncFileNames.
                case StateActionType.SyncFileNamesWithObjectTitle:
                    return this.SyncFileNames;

                // The singular enum AddBarcode returns the plural property AddBarcodes.
                case StateActionType.AddBarcode:
                    return this.AddBarcodes;

                case StateActionType.ReadBarcode:
                    return this.ReadBarcode;

                // Each file action returns its own object. AddOrReplaceFile and RemoveFile never
                // share settings.
                case StateActionType.AddOrReplaceFile:
                    return this.AddOrReplaceFile;
                case StateActionType.RemoveFile:
                    return this.RemoveFile;

                case StateActionType.AddBlankPage:
                    return this.AddBlankPage;
                // This is the only case returning a property whose name ends in "Settings".
                case StateActionType.SplitDocument:
                    return this.SplitDocumentSettings;
                case StateActionType.EncryptFile:
                    return this.EncryptFile;
                case StateActionType.DecryptFile:
                    return this.DecryptFile;
                // AddDigitalSignature is checked separately from AddSignature above, which returns
                // AddSignatures.
                case StateActionType.AddDigitalSignature:
                    return this.AddDigitalSignature;
                case StateActionType.ConvertToSearchablePdf:
                    return this.ConvertToSearchablePdf;
                // This is the last mapped action. Any StateActionType value not listed in these
                // cases falls past the switch.
                case StateActionType.OpticalTextExtraction:
                    return this.OpticalTextExtraction;
            }

            // Reached for a null Action or any action type without a case; callers must handle
            // null.
            return null;
        }

    }
}
