/*
 * A state action that encrypts documents by dispatching on the lowercased file extension. PDF,
 * Word and Excel files each go to the EncryptFileModification of their own namespace, built from
 * the encryption settings and the shared configuration. Only the Word variant also receives the
 * extension. A null stream gives null. Other extensions are logged as a warning, and the file is
 * returned as it came in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Xlsx;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class EncryptFileStateAction : StateAction
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public EncryptFileSettingsConfig EncryptFileSettingsConfig { get; }

        public EncryptFileStateAction(
            Impersonation impersonation,
            EncryptFileSettingsConfig encryptFileSettingsConfig,
            IEnumerable<string> filenameWildcards,
            Configuration config)
            : base(impersonation, filenameWildcards, config)
        {
            EncryptFileSettingsConfig = encryptFileSettingsConfig;
        }

        protected override Stream ExecuteModifications(
            Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            Stream file,
            out ObjectFile[] createdFiles,
            out string newTitle,
            out List<PropertyValue> propertyValues,
            ModifiedDocumentInfo docInfo)
        {
            // All out values start as null so every return path assigns them. Only a format branch
            // can set createdFiles, through its modification.
            createdFiles = null;
            newTitle = null;
            propertyValues = null;

            if (file == null) return null;

            // Lowercased once so that the checks, the Word modification and the warning all see
            // the same value.
            var extension = docInfo.Extension.ToLower();

            // The first matching check wins, in the order PDF, Word, Excel. Fully qualified names
            // avoid the clash between the three imported EncryptFileModification types.
            if (FileHelpers.IsPdfFileExtension(extension))
            {
                var modification = new DocumentModifications.Pdf.EncryptFileModification(EncryptFileSettingsConfig, Config);
                return modification.Execute(vault, obj, objFile, file, out createdFiles, docInfo);
            }

            if (FileHelpers.IsWordFileExtension(extension))
            {
                // The lowercased extension is passed on, so the Word modification receives the
                // file's actual extension, for example docx or doc.
                var modification = new DocumentModifications.Docx.EncryptFileModification(EncryptFileSettingsConfig, Config, extension);
                return modification.Execute(vault, obj, objFile, file, out createdFiles, docInfo);
            }

            if (FileHelpers.IsExcelFileExtension(extension))
            {
                var modification = new DocumentModifications.Xlsx.EncryptFileModification(EncryptFileSettingsConfig, Config);
                return modification.Execute(vault, obj, objFile, file, out createdFiles, docInfo);
            }

            // An unsupported extension is only a warning, and the unencrypted stream is returned
            // unchanged.
            Log.Warn("File {File} cannot be encrypted because it has unsupported extension: {FileExtension}.", docInfo.Filename, extension);
            return file;
        }
    }
}
