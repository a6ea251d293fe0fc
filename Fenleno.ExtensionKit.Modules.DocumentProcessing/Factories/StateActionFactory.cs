/*
 * Builds the state action that matches the runtime type of a settings object, using a type-pattern
 * switch. Every case gives the new action the acting user from the action definition and the
 * module configuration. Every case also gives it filename wildcards, which most cases resolve from
 * the settings together with the optional source object. Some actions get the whole settings
 * object, while others get only one sub-setting, such as a signature, watermark or barcode
 * definition. Cases are tested top to bottom and the first matching type wins, so a settings class
 * deriving from an earlier listed type would be taken by that earlier case.
 */
using System;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories
{
    /// <summary>
    /// Factory class that creates state actions for the DocumentProcessing module.
    /// </summary>
    public static class StateActionFactory
    {
        /// <summary>
        /// Create a state action from config and settings.
        /// </summary>
        /// <param name="action">The action definition.</param>
        /// <param name="settings">The settings for the action.</param>
        /// <param name="config">The configuration for the module.</param>
        /// <param name="obj">The source object.</param>
        /// <returns>The state action.</returns>
        /// <exception cref="ArgumentException">If the action type is not supported.</exception>
        public static StateAction CreateAction(StateActionConfig action, ActionSettingsConfig settings, Config.Configuration config, ObjVerEx? obj = null)
        {
            // Determine the action type from the settings type
            switch (settings)
            {
                // obj is passed through unchanged and stays null when the caller omits it. Only
                // this case and the watermark case also pass FromOriginal.
                case AddSignatureSettingsConfig addSignatureSettings:
                    return new AddSignatureStateAction(
                        action.ActAsUser,
                        addSignatureSettings.Signature,
                        addSignatureSettings.GetFilenameWildcards(obj),
                        addSignatureSettings.FromOriginal,
                        config);

                // Merging gets the whole settings object instead of extracted fields, with the
                // settings in second place and config last.
                case MergeDocumentsSettingsConfig mergeDocumentsSettings:
                    return new MergeDocumentsStateAction(
                        action.ActAsUser,
                        mergeDocumentsSettings,
                        mergeDocumentsSettings.GetFilenameWildcards(obj),
                        config);

                // Mirrors the signature case but with the Watermark sub-setting: user, overlay
                // definition, wildcards, FromOriginal, config.
                case AddWatermarkSettingsConfig addWatermarkSettings:
                    return new AddWatermarkStateAction(
                        action.ActAsUser,
                        addWatermarkSettings.Watermark,
                        addWatermarkSettings.GetFilenameWildcards(obj),
                        addWatermarkSettings.FromOriginal,
                        config);

                // Removing signatures needs no settings beyond the wildcards, so only user,
                // wildcards and config are passed.
                case RemoveSignaturesSettingsConfig removeSignaturesSettings:
                    return new RemoveSignaturesStateAction(
                        action.ActAsUser,
                        removeSignaturesSettings.GetFilenameWildcards(obj),
                        config);

                // Like signature removal, this takes only the user, the resolved wildcards and the
                // config.
                case RemoveWatermarksSettingsConfig removeWatermarksSettings:
                    return new RemoveWatermarksStateAction(
                        action.ActAsUser,
                        removeWatermarksSettings.GetFilenameWildcards(obj),
                        config);

                // Undoing a merge is also driven only by the wildcards, with no settings object
                // passed on.
                case UndoMergeSettingsConfig undoMergeSettings:
                    return new UndoMergeStateAction(
                        action.ActAsUser,
                        undoMergeSettings.GetFilenameWildcards(obj),
                        config);

                // The argument order differs here: config comes before the settings object, while
                // the merge, file and page actions take settings second.
                case SplitDocumentSettingsConfig splitDocumentSettings:
                    return new SplitDocumentStateAction(
                        action.ActAsUser,
                        splitDocumentSettings.GetFilenameWildcards(obj),
                        config,
                        splitDocumentSettings);

                // The PDF conversion takes no conversion options from its settings, only the
                // resolved wildcards.
                case ConvertToPdfSettingsConfig convertToPdfSettings:
                    return new ConvertToPdfStateAction(
                        action.ActAsUser,
                        convertToPdfSettings.GetFilenameWildcards(obj),
                        config);

                // A RestoreFromPdf settings object yields a RestoreOriginalStateAction; the
                // UndoConvertToPdf case below maps to its own action type.
                case RestoreFromPdfSettingsConfig restoreFromPdfSettings:
                    return new RestoreOriginalStateAction(
                        action.ActAsUser,
                        restoreFromPdfSettings.GetFilenameWildcards(obj),
                        config);

                case UndoConvertToPdfSettingsConfig undoConvertToPdfSettings:
                    return new UndoConvertToPdfStateAction(
                        action.ActAsUser,
                        undoConvertToPdfSettings.GetFilenameWildcards(obj),
                        config);

                // Only the wildcards and config reach this action; the object title itself is not
                // read in this factory.
                case SyncFileNamesWithObjectTitleSettingsConfig syncFileNamesWithObjectTitleSettings:
                    return new SyncFileNamesWithObjectTitle(
                        action.ActAsUser,
                        syncFileNamesWithObjectTitleSettings.GetFilenameWildcards(obj),
                        config);


                // Adding and reading barcodes both receive the Barcode sub-setting, and neither
                // gets FromOriginal.
                case AddBarcodeSettingsConfig addBarcodeSettingsConfig:
                    return new AddBarcodeStateAction(
                        action.ActAsUser,
                        addBarcodeSettingsConfig.Barcode,
                        addBarcodeSettingsConfig.GetFilenameWildcards(obj),
                        config);

                case ReadBarcodeSettingsConfig readBarcodeSettingsConfig:
                    return new ReadBarcodeStateAction(
                        action.ActAsUser,
                        readBarcodeSettingsConfig.Barcode,
                        readBarcodeSettingsConfig.GetFilenameWildcards(obj),
                        config);
                // This case and the next pass the FilenameWildcards property directly, so obj does
                // not shape their file match.
                case AddOrReplaceFileSettingsConfig addOrReplaceFileSettingsConfig:
                    // Like the merge case, the whole settings object goes second, followed by the
                    // raw wildcard list.
                    return new AddOrReplaceFileStateAction(
                        action.ActAsUser,
                        addOrReplaceFileSettingsConfig,
                        addOrReplaceFileSettingsConfig.FilenameWildcards,
                        config);
                case RemoveFileSettingsConfig removeFileSettingsConfig:
                    return new RemoveFileStateAction(
                        action.ActAsUser,
                        removeFileSettingsConfig,
                        removeFileSettingsConfig.FilenameWildcards,
                        config);

                // Blank page, encrypt and decrypt all take the whole settings object in second
                // place, with wildcards resolved from obj.
                case AddBlankPageSettingsConfig addBlankPageSettingsConfig:
                    return new AddBlankPageStateAction(action.ActAsUser, addBlankPageSettingsConfig, addBlankPageSettingsConfig.GetFilenameWildcards(obj), config);

                case EncryptFileSettingsConfig encryptFileSettingsConfig:
                    return new EncryptFileStateAction(action.ActAsUser, encryptFileSettingsConfig, encryptFileSettingsConfig.GetFilenameWildcards(obj), config);

                case DecryptFileSettingsConfig decryptFileSettingsConfig:
                    return new DecryptFileStateAction(action.ActAsUser, decryptFileSettingsConfig, decryptFileSettingsConfig.GetFilenameWildcards(obj), config);

                // Only the DigitalSignature sub-setting is handed over, not the surrounding
                // settings object.
                case AddDigitalSignatureSettingsConfig addDigitalSignatureSettingsConfig:
                    return new AddDigitalSignatureStateAction(
                        action.ActAsUser,
                        addDigitalSignatureSettingsConfig.DigitalSignature,
                        addDigitalSignatureSettingsConfig.GetFilenameWildcards(obj),
                        config);

                // The fully qualified name keeps this type apart from the ConvertToSearchablePdf
                // action class.
                case Config.ActionSettings.ConvertToSearchablePdfSettingsConfig convertToSearchablePdfSettingsConfig:
                    // Only ConversionSettings from the settings object is passed to the action.
                    return new ConvertToSearchablePdf(
                        action.ActAsUser,
                        convertToSearchablePdfSettingsConfig.ConversionSettings,
                        convertToSearchablePdfSettingsConfig.GetFilenameWildcards(obj),
                        config);

                // This case is qualified in the same way as the previous one, and it passes the
                // OpticalTextExtraction sub-setting.
                case Config.ActionSettings.OpticalTextExtractionSettingsConfig  opticalTextExtractionSettingsConfig:
                    return new OpticalTextExtractionStateAction(
                        action.ActAsUser,
                        opticalTextExtractionSettingsConfig.OpticalTextExtraction,
                        opticalTextExtractionSettingsConfig.GetFilenameWildcards(obj),
                        config);

                // A settings type with no case, or null settings, ends here with
                // ArgumentException.
                default:
                    throw new ArgumentException("Unsupported action type", nameof(settings));
            }
        }
    }
}
