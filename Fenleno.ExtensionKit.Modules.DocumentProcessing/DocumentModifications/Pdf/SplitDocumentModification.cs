/*
 * Splits a PDF into page groups and stores the parts in the vault through SplitDocumentHelpers.
 * Split groups are derived from the document, the object version and the split options. The
 * splitter turns each group into a document, and the parts are ordered by start page, converted
 * into object files with a pdf default extension and added. In update save mode the source
 * object's references are updated with the new versions. The input stream is returned unchanged,
 * and the new files are reported through the out parameter.
 */
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.VAF.Helpers.Extensions;
using Aspose.Pdf;
using DocumentPageSplitIndices = Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.Pdf.DocumentPageSplitIndices;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
    public class SplitDocumentModification : BasePdfModification
    {
        private readonly SplitDocumentSettingsConfig _splitConfig;
        /// <summary>
        /// Extension handed to the helper for the new files.
        /// </summary>
        private const string DefaultExtension = "pdf";

        public SplitDocumentModification(Configuration config, SplitDocumentSettingsConfig splitConfig) 
            : base(config)
        {
            _splitConfig = splitConfig;
        }

        protected override Stream Modify(
            Vault vault, 
            ObjVer obj, 
            ObjectFile objFile, 
            Stream file, 
            out ObjectFile[] createdObjectFiles,
            ModifiedDocumentInfo docInfo)
        {
            // Starts empty, so early returns report no created files.
            createdObjectFiles = new ObjectFile[0];
            if(obj == null || vault == null || objFile == null || file == null)
            {
                return null;
            }

            var current = new ObjVerEx(vault, obj);

            // Loaded straight from the stream with no try block, so load or split failures
            // propagate as thrown.
            var doc = new Document(file);

            var splitIndices = DocumentPageSplitIndices.GetPageSplitGroups(doc, current, _splitConfig.SplitOptions);
            // No groups means null is returned, whereas the add-failure path below returns the
            // stream.
            if(splitIndices == null || !splitIndices.Any()) return null;

            var splitter = new DocumentPageSplitter(doc);
            // Ordering by StartPage keeps the parts in page order; for example, a part starting at
            // page 4 comes before one starting at page 9.
            var splitDocs = splitter.SplitByPageGroups(splitIndices).OrderBy(d => d.StartPage);

            var objectFilesToAdd = SplitDocumentHelpers.CreatePdfObjectFilesToAdd(_splitConfig.SaveOptions, 
                splitDocs, current, objFile, DefaultExtension);

            // On failure the source stream is returned and references are left alone.
            if(!SplitDocumentHelpers.TryAddSplitFiles(current, objFile, objectFilesToAdd, _splitConfig.SaveOptions,
                out createdObjectFiles, out var newVersions))
            {
                return file;
            }

            // Only update mode touches the references on the source object.
            if(_splitConfig.SaveOptions.SaveMode == SaveMode.Update)
            {
                SplitDocumentHelpers.UpdateReferencesOnSource(newVersions, current, _splitConfig.SaveOptions);
            }

            return file;
        }
    }
}
