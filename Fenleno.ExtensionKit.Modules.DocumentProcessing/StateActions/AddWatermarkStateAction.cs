/*
 * Stamps configured watermarks onto a vault file through a PDF-typed modification and returns the
 * resulting path. The file may first come from RestoreOriginal, always passes through
 * ConvertToPdf, and is then handed with WatermarkConfig, unchanged, to AddWatermarkModification,
 * whose Execute also supplies createdFiles.
 */
using System.Collections.Generic;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Watermark;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public class AddWatermarkStateAction : StateAction
    {
        public IEnumerable<WatermarkConfig> WatermarkConfig { get; }

        public bool FromOriginal { get; set; }

        public AddWatermarkStateAction(Impersonation impersonation, IEnumerable<WatermarkConfig> watermarkConfig, 
            IEnumerable<string> filenameWildcards, bool fromOriginal, Configuration config) : 
            base(impersonation, filenameWildcards, config)
        {
            WatermarkConfig = watermarkConfig;
            FromOriginal = fromOriginal;
        }

        protected override string ExecuteModifications(MFilesAPI.Vault vault, MFilesAPI.ObjVer obj, MFilesAPI.ObjectFile objFile, string file,
            out MFilesAPI.ObjectFile[] createdFiles, out string newTitle, out List<MFilesAPI.PropertyValue> propertyValues)
        {
            newTitle = null;
            propertyValues = null;

            // The RestoreOriginal result has no null check here, so whatever it returns goes
            // straight to ConvertToPdf.
            if (FromOriginal)
            {
                file = RestoreOriginal(vault, obj, objFile, file, FilenameWildcards);
            }

            file = ConvertToPdf(vault, obj, objFile, file);
            var modification = new AddWatermarkModification<Aspose.Pdf.Document, Aspose.Pdf.Page, AsposePdfOverlay>
                (new AsposePdfWatermarkFactory(), WatermarkConfig, Config);
            // Title and properties stay null; only the file path and createdFiles come from the
            // modification.
            return modification.Execute(vault, obj, objFile, file, out createdFiles);
        }
    }
}
