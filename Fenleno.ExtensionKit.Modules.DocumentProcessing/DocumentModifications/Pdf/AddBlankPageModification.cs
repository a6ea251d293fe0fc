/*
 * Inserts one empty page at the start or end of a PDF with Aspose.Pdf, saving over the original
 * file. The placement comes from the blank-page settings. When those settings are absent the file
 * is returned untouched, and nothing is ever added to the vault.
 */
using Aspose.Pdf;
using MFilesAPI;
using System;
using System.IO;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
    internal class AddBlankPageModification : BasePdfModification
    {
        private AddBlankPageSettingsConfig blankPageConfig;
        public AddBlankPageSettingsConfig BlankPageConfig { get => blankPageConfig; set => blankPageConfig = value; }

        #region OPERATION

        public AddBlankPageModification(AddBlankPageSettingsConfig blankPageConfig, Configuration config) : base(config)
        {
            BlankPageConfig = blankPageConfig;
        }

        protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdObjectFiles)
        {
            createdObjectFiles = new ObjectFile[0];

            if (obj == null || vault == null || objFile == null || string.IsNullOrWhiteSpace(file)) return null;

            try
            {
                // Without blank-page settings there is nothing to do, and the unchanged path is
                // the result.
                if (BlankPageConfig?.BlankPage == null) { return file; }
                switch (BlankPageConfig.BlankPage.Placement)
                {
                    case BlankPagePlacement.Start:
                        AddBlankPageToStart(file);
                        break;
                    case BlankPagePlacement.LastPage:
                        AddBlankPageToEnd(file);
                        break;
                    default:
                        // An unknown placement throws here, and the catch below wraps it again, so
                        // the caller gets a BlankPageException whose inner exception is this one.
                        throw new BlankPageException($"Unrecognized placement mode {BlankPageConfig.BlankPage.Placement}.");
                }

                return file;
            }
            catch (Exception ex)
            {
                // Errors from Aspose or from file access come out as a BlankPageException naming
                // the object version.
                throw new BlankPageException($"Error adding blank page to file {file} on object {obj.TryGetObjVerString()}.", ex);
            }
        }
        #endregion OPERATION

        private static void AddBlankPageToStart(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) throw new BlankPageException("File not set.");

            var doc = new Document(new FileInfo(filePath).FullName);

            // Aspose page collections are 1-based, so inserting at 1 puts the new empty page
            // before the current first page. A 3-page file becomes 4 pages, and the old page 1 is
            // now page 2.
            doc.Pages.Insert(1);

            // Saving to the same path replaces the original on disk, which the caller relies on
            // since it returns this path.
            doc.Save(filePath);
        }
        private static void AddBlankPageToEnd(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) throw new BlankPageException("File not set.");

            var doc = new Document(new FileInfo(filePath).FullName);

            // Appends an empty page after the current last page.
            doc.Pages.Add();

            doc.Save(filePath);
        }
    }
}
