/*
 * A state action that splits a document into parts by dispatching on the lowercased file
 * extension. Word files go to the Docx SplitDocumentModification and PDF files to the Pdf one,
 * each built from the shared configuration and the split settings. A null stream or object version
 * gives null. Other extensions are logged at debug level, and the file is returned unchanged.
 */
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.IO;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;
using NLog;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class SplitDocumentStateAction : StateAction
    {
        /// <summary>
        /// Split settings passed to each modification. Unlike the sibling actions, they are held in
        /// a private field and given last in the constructor.
        /// </summary>
        private readonly SplitDocumentSettingsConfig _splitConfig;
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public SplitDocumentStateAction(Impersonation impersonation, IEnumerable<string> filenameWildcards,  Configuration config, SplitDocumentSettingsConfig splitConfig)
            : base(impersonation, filenameWildcards, config)
        {
            _splitConfig = splitConfig;
        }

        protected override Stream ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream file, out ObjectFile[] createdFiles, out string newTitle, out List<PropertyValue> propertyValues, ModifiedDocumentInfo docInfo)
        {
            // Starts as an empty array, so the null-input and unsupported-extension paths report
            // no created files rather than null.
            createdFiles = new ObjectFile[0];
            newTitle = null;
            propertyValues = null;

            if (file == null || obj == null)
                return null;

            var extension = docInfo.Extension.ToLower();

            // Word is checked before PDF. Fully qualified names separate the two
            // SplitDocumentModification types from the imported namespaces.
            if (FileHelpers.IsWordFileExtension(extension))
            {
                var splitFileModification = new DocumentModifications.Docx.SplitDocumentModification(Config, _splitConfig);
                return splitFileModification.Execute(vault, obj, objFile, file, out createdFiles, docInfo);
            }
            else if (FileHelpers.IsPdfFileExtension(extension))
            {
                var splitDocumentModification = new DocumentModifications.Pdf.SplitDocumentModification(Config, _splitConfig);
                return splitDocumentModification.Execute(vault, obj, objFile, file, out createdFiles, docInfo);
            }
         
            else
            {
                // Unsupported types are logged only at debug level, so skipped files do not show
                // up as warnings.
                Log.Debug("File {File} cannot be split because it has unsupported extension: {FileExtension}.", docInfo.Filename, extension);
                return file;
            }
        }   
    }
}
