/*
 * A state action that removes encryption from documents by dispatching on the lowercased file
 * extension. PDF, Word and Excel files each go to the DecryptFileModification of their own
 * namespace, built from the decryption settings and the shared configuration. A null stream gives
 * null. Any other extension is logged as a warning, and the file is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Xlsx;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class DecryptFileStateAction : StateAction
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public DecryptFileSettingsConfig DecryptFileSettingsConfig { get; }

        public DecryptFileStateAction(Impersonation impersonation, DecryptFileSettingsConfig decryptFileSettingsConfig, IEnumerable<string> filenameWildcards, Configuration config)
            : base(impersonation, filenameWildcards, config)
        {
            DecryptFileSettingsConfig = decryptFileSettingsConfig;
        }

        protected override Stream ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream file, out ObjectFile[] createdFiles, out string newTitle, out List<PropertyValue> propertyValues, ModifiedDocumentInfo docInfo)
        {
            // All out values start as null, so the null-stream return and the
            // unsupported-extension path assign them. Only the format branches can fill
            // createdFiles.
            createdFiles = null;
            newTitle = null;
            propertyValues = null;

            if (file == null)
                return null;

            // Lowercased once so that the three checks and the warning all use the same value.
            var extension = docInfo.Extension.ToLower();

            // Checks run in the order PDF, Word, Excel, and the first match wins. Fully qualified
            // names are needed because each of the three imported namespaces declares a
            // DecryptFileModification.
            if (FileHelpers.IsPdfFileExtension(extension))
            {
                var decryptFileModification = new DocumentModifications.Pdf.DecryptFileModification(DecryptFileSettingsConfig, Config);
                return decryptFileModification.Execute(vault, obj, objFile, file, out createdFiles, docInfo);
            }

            if (FileHelpers.IsWordFileExtension(extension))
            {
                var decryptFileModification = new DocumentModifications.Docx.DecryptFileModification(DecryptFileSettingsConfig, Config);
                return decryptFileModification.Execute(vault, obj, objFile, file, out createdFiles, docInfo);
            }

            if (FileHelpers.IsExcelFileExtension(extension))
            {
                var decryptFileModification = new DocumentModifications.Xlsx.DecryptFileModification(DecryptFileSettingsConfig, Config);
                return decryptFileModification.Execute(vault, obj, objFile, file, out createdFiles, docInfo);
            }

            // An unsupported extension is not an error: the original stream passes through with no
            // created files, title or property values.
            Log.Warn("File {File} cannot be decrypted because it has unsupported extension: {FileExtension}.", docInfo.Filename, extension);
            return file;
        }
    }
}
