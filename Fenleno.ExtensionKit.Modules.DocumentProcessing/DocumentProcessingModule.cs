/*
 * Routes the document-processing state actions of a state-based module to the classes that perform
 * them. RunAction reads the settings attached to a configured action and tests them against a
 * chain of settings types. For a match it builds that action with the acting user, its file name
 * wildcards and the module's Config, and returns the object version produced by the action's
 * ExecuteAction. Settings types not in the chain are handed to a factory instead.
 */
using MFilesAPI;
using System;
using System.Linq;
using System.IO;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Common;
using Fenleno.VAF.Helpers.Core;
using Fenleno.ExtensionKit.Module.Modules.StateBased;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using MFiles.VAF.AppTasks;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing
{
    /// <summary>
    /// Binds the state-based base class to this module's Configuration, DocumentProcessingRule and
    /// AdvancedModuleSettings types; the members below supply its identity values and the action
    /// dispatch.
    /// </summary>
    public class DocumentProcessingModule : StateBasedModule<Configuration, DocumentProcessingRule, AdvancedModuleSettings>
    {
        public override ushort EventId => 8100;

        public override string Key => "DocumentApproval";

        public override string Name => "Document Processing";

        public override string Description
        {
            // Rebuilt on every read from AllowedFileExtensions, so the text ends with "Supported
            // file types: docx, doc, xlsx, xls, pdf, txt."
            get { return $"Define state based rules for document manipulations. Supported file types: {string.Join(", ", AllowedFileExtensions ?? new string[0])}."; }
        }

        /// <summary>
        /// Lets sort the extensions by length (longest first) to make sure that the longest extension is selected first, when using File.EndsWith().
        /// </summary>
        /// <value>The allowed file extensions.</value>
        public static string[] AllowedFileExtensions
        {
            // A new six-element array is created on every read, so a caller that changes it does
            // not affect later reads; the Word and Excel four-letter extensions come before their
            // three-letter forms.
            get { return new[] { "docx", "doc", "xlsx", "xls", "pdf", "txt" }; }
        }

        /// <summary>
        /// Forwards every argument unchanged to the base constructor and adds no state of its own.
        /// </summary>
        public DocumentProcessingModule(MFiles.VAF.IApplicationLicense license, Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager)
            : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }

        /// <summary>
        /// Each call builds a new action object, so no action state carries over between objects or
        /// rules. Only the final factory path reads the latest object version from the vault and
        /// wraps it in an ObjVerEx; the typed branches pass just the ObjID.
        /// </summary>
        protected override ObjVer RunAction(DocumentProcessingRule rule, StateActionConfig action, ObjID objID, Vault vault)
        {
            // With a null action the conditional access yields null settings, and a type pattern
            // never matches null, so that case skips every branch and reaches the factory call at
            // the end.
            ActionSettingsConfig settings = action?.GetActionSettings();
			// The first matching type test wins, so a settings class that derives from one tested
			// earlier would be dispatched as the earlier type. Merge, add-or-replace-file,
			// remove-file and blank-page actions receive the whole settings object, while the
			// others receive only selected fields such as the signature, watermark, barcode or
			// FromOriginal flag.
			if (settings is AddSignatureSettingsConfig addSignatureSettings)
                return new AddSignatureStateAction(action.ActAsUser, addSignatureSettings.Signature, addSignatureSettings.FilenameWildcards, addSignatureSettings.FromOriginal, Config).ExecuteAction(rule, objID, vault);
            else if (settings is MergeDocumentsSettingsConfig mergeDocumentsSettings)
                return new MergeDocumentsStateAction(action.ActAsUser, mergeDocumentsSettings, mergeDocumentsSettings.FilenameWildcards, Config).ExecuteAction(rule, objID, vault);
            else if (settings is AddWatermarkSettingsConfig addWatermarkSettings)
				return new AddWatermarkStateAction(action.ActAsUser, addWatermarkSettings.Watermark, addWatermarkSettings.FilenameWildcards, addWatermarkSettings.FromOriginal, Config).ExecuteAction(rule, objID, vault);
			else if (settings is RemoveSignaturesSettingsConfig removeSignaturesSettings)
				return new RemoveSignaturesStateAction(action.ActAsUser, removeSignaturesSettings.FilenameWildcards, Config).ExecuteAction(rule, objID, vault);
			else if (settings is RemoveWatermarksSettingsConfig removeWatermarksSettings)
				return new RemoveWatermarksStateAction(action.ActAsUser, removeWatermarksSettings.FilenameWildcards, Config).ExecuteAction(rule, objID, vault);
			else if (settings is UndoMergeSettingsConfig undoMergeSettings)
				return new UndoMergeStateAction(action.ActAsUser, undoMergeSettings.FilenameWildcards, Config).ExecuteAction(rule, objID, vault);
			else if (settings is ConvertToPdfSettingsConfig convertToPdfSettings)
				return new ConvertToPdfStateAction(action.ActAsUser, convertToPdfSettings.FilenameWildcards, Config).ExecuteAction(rule, objID, vault);
			else if (settings is RestoreFromPdfSettingsConfig restoreFromPdfSettings)
				return new RestoreOriginalStateAction(action.ActAsUser, restoreFromPdfSettings.FilenameWildcards, Config).ExecuteAction(rule, objID, vault);
			else if (settings is UndoConvertToPdfSettingsConfig undoConvertToPdfSettings)
                return new UndoConvertToPdfStateAction(action.ActAsUser, undoConvertToPdfSettings.FilenameWildcards, Config).ExecuteAction(rule, objID, vault);
            else if (settings is SyncFileNamesWithObjectTitleSettingsConfig syncTitleSetting)
                return new SyncFileNamesWithObjectTitle(action.ActAsUser, syncTitleSetting.FilenameWildcards, Config).ExecuteAction(rule, objID, vault);
            else if (settings is AddBarcodeSettingsConfig addBarcodeConfig)
                return new AddBarcodeStateAction(action.ActAsUser, addBarcodeConfig.Barcode, addBarcodeConfig.FilenameWildcards, Config).ExecuteAction(rule, objID, vault);
			else if (settings is ReadBarcodeSettingsConfig readBarcodeConfig)
                return new ReadBarcodeStateAction(action.ActAsUser, readBarcodeConfig.Barcode, readBarcodeConfig.FilenameWildcards, Config).ExecuteAction(rule, objID, vault);
			else if (settings is AddOrReplaceFileSettingsConfig addOrReplaceFileSetting)
                return new AddOrReplaceFileStateAction(action.ActAsUser, addOrReplaceFileSetting, addOrReplaceFileSetting.FilenameWildcards, Config).ExecuteAction(rule, objID, vault);
            else if (settings is RemoveFileSettingsConfig removeFileSetting)
                return new RemoveFileStateAction(action.ActAsUser, removeFileSetting, removeFileSetting.FilenameWildcards, Config).ExecuteAction(rule, objID, vault);
            else if (settings is AddBlankPageSettingsConfig addBlankPageSettings)
                return new AddBlankPageStateAction(action.ActAsUser, addBlankPageSettings, addBlankPageSettings.FilenameWildcards, Config).ExecuteAction(rule, objID, vault);

            // The other settings types (split, encrypt, decrypt, digital signature, searchable PDF,
            // text extraction) are created by the factory, which throws for an unsupported type.
            return Factories.StateActionFactory.CreateAction(action, settings, Config, new MFiles.VAF.Common.ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(objID, false))).ExecuteAction(rule, objID, vault);
		}
    }
}
