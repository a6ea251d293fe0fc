/*
 * Adds a blank page to an object's file according to AddBlankPageSettingsConfig, choosing the
 * modification by file extension. Word files go to the Word blank-page modification. Excel and
 * text files are first converted to PDF and then handed to the PDF blank-page modification, which
 * also takes files that are already PDF. Any other extension is logged and the file is returned as
 * it was.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;
using ConvertToPdfModification = Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common.ConvertToPdfModification;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class AddBlankPageStateAction : StateAction
    {
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets the add blank page settings.
        /// </summary>
        /// <value>The add blank page settings.</value>
        public AddBlankPageSettingsConfig AddBlankPageConfig { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddBlankPageStateAction"/> class.
        /// </summary>
        /// <param name="impersonation">The impersonation.</param>
        /// <param name="addBlankPageConfig">The add blank page config.</param>
        /// <param name="filenameWildcards">The filename wild cards.</param>
        /// <param name="config">The configuration.</param>
        public AddBlankPageStateAction(Impersonation impersonation, AddBlankPageSettingsConfig addBlankPageConfig, IEnumerable<string> filenameWildcards, Configuration config) : base(impersonation, filenameWildcards, config)
        {
            AddBlankPageConfig = addBlankPageConfig;
        }

        protected override string ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles, out string newTitle, out List<PropertyValue> propertyValues)
        {
            // Starts as an empty array rather than null, so the unsupported-extension path reports
            // no created files; the Word and PDF branches overwrite it through their own out
            // argument.
            createdFiles = new ObjectFile[]{};

            newTitle = null;
            propertyValues = null;

            // A null path returns null, leaving the outputs as set above.
            if (null == file)
                return null;

            // The doubled braces survive interpolation as the literal {Source}, which NLog then
            // fills from the argument as a structured property.
            logger.Info($"Adding blank page for source object {{Source}}.", obj.TryGetObjIDString());

            //Based on the actual modification, continue with processing.
            string extension = new FileInfo(file).Extension.TrimStart('.').ToLower();

            // The extension is lower-cased without its dot, so "Report.DOCX" is tested as "docx".
            if (FileHelpers.IsWordFileExtension(extension))
            {
                DocumentModifications.Docx.AddBlankPageModification docxModification = new DocumentModifications.Docx.AddBlankPageModification(AddBlankPageConfig, Config);
                return docxModification.Execute(vault, obj, objFile, file, out createdFiles);
            }
            else if (FileHelpers.IsExcelFileExtension(extension) || FileHelpers.IsTxtFileExtension(extension))
            {
                ConvertToPdfModification convertToPdfModification = new ConvertToPdfModification(Config);
                // The conversion's own created files are discarded; the PDF step receives the
                // original objFile together with the converted file's path, and only its created
                // files are returned.
                string pdfFile = convertToPdfModification.Execute(vault, obj, objFile, file, out _);

                //Now continue with a PDF modification.
                DocumentModifications.Pdf.AddBlankPageModification pdfModification = new DocumentModifications.Pdf.AddBlankPageModification(AddBlankPageConfig, Config);
                return pdfModification.Execute(vault, obj, objFile, pdfFile, out createdFiles);
            }
            else if (FileHelpers.IsPdfFileExtension(extension))
            {
                DocumentModifications.Pdf.AddBlankPageModification pdfModification = new DocumentModifications.Pdf.AddBlankPageModification(AddBlankPageConfig, Config);
                return pdfModification.Execute(vault, obj, objFile, file, out createdFiles);
            }
            else
            {
                // Unsupported types are only traced, not treated as errors, and control falls
                // through to return the input path.
                logger.Trace($"Blank page cannot be added to File {{File}} because it has unsupported extension: {{FileExtension}}.", file, extension);
            }

            // Reached only for unsupported types, returning the input path unchanged.
            return file;
        }
    }
}
