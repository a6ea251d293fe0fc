using MFilesAPI;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Barcode;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    /// <summary>
    /// Adds barcodes to matching files. Placeholder barcodes go into Word files through
    /// Aspose.Words, and the rest are stamped onto the PDF result.
    /// </summary>
    public class AddBarcodeStateAction : StateAction
    {
		/// <summary>
		/// Gets the barcode config.
		/// </summary>
		/// <value>The barcode config.</value>
		public IEnumerable<BarcodeConfig> BarcodeConfig { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AddBarcodeStateAction"/> class.
		/// </summary>
		/// <param name="impersonation">The impersonation.</param>
		/// <param name="barcodeConfig">The barcode config.</param>
		/// <param name="filenameWildcards">The filename wild cards.</param>
		/// <param name="config">The configuration.</param>
		public AddBarcodeStateAction(Impersonation impersonation, IEnumerable<BarcodeConfig> barcodeConfig, IEnumerable<string> filenameWildcards, Config.Configuration config) : base(impersonation, filenameWildcards, config)
        {
			BarcodeConfig = barcodeConfig;
		}

        /// <summary>
        /// Returns the path of the modified file, or null when there is no file. Every action that
        /// reaches the PDF step ends with a PDF.
        /// </summary>
        protected override string ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdFiles, out string newTitle, out List<PropertyValue> propertyValues)
        {
            createdFiles = null;
            newTitle = null;
            propertyValues = null;

            if (null == file)
                return null;

            // A null barcode list becomes an empty one, so the PDF step still runs and the file is
            // still converted.
            List<BarcodeConfig> configs = BarcodeConfig?.ToList();

            if (null == configs)
                configs = new List<BarcodeConfig>();

			/*
				Word document supports placing of barcode with used placeholders.
				Because of that, we can add a barcode to the document first via Aspose API using placeholders so that we can also control it's dimensions.
				After the barcode has been added, all configs with barcodes that have explicitly defined position are removed and set via PDF modification.
				
				What if original document is PDF? In that case, the modification is directly done via PDF modification and barcode position is set with PDF modification.
			 */
			string extension = new FileInfo(file).Extension.TrimStart('.').ToLower();

			// Only .docx and .doc files get the placeholder pass. For other types, placeholder
			// configs stay in the list and are handed to the PDF modification.
			if(extension == "docx" || extension == "doc")
			{
				// Null entries are skipped here because of the null-conditional check.
				IEnumerable<BarcodeConfig> placeholderConfigs = configs.Where(c => c?.Placement == SignaturePlacement.Placeholder);
				AddBarcodeModification<Aspose.Words.Document, AsposeWordOverlay> docxModification = new AddBarcodeModification<Aspose.Words.Document, AsposeWordOverlay>(new AsposeWordBarcodeFactory(), placeholderConfigs, Config);
				// The createdFiles from this step are overwritten by the PDF step below, so only
				// the last step's created files are reported.
				file = docxModification.Execute(vault, obj, objFile, file, out createdFiles);

				//Now we can remove all barcode configs with placeholder position, because it was added to the document via Aspose
				configs = configs.Where(c => c?.Placement == SignaturePlacement.Location).ToList();
			}

			//Convert to PDF, if not PDF currently!
			file = ConvertToPdf(vault, obj, objFile, file);
			// For Word files, configs now holds only Location entries, which stops placeholder
			// barcodes from being added twice.
			AddBarcodeModification<Aspose.Pdf.Document, Aspose.Pdf.Page, AsposePdfOverlay> pdfModification = new AddBarcodeModification<Aspose.Pdf.Document, Aspose.Pdf.Page, AsposePdfOverlay>(new AsposePdfBarcodeFactory(), configs, Config);
            return pdfModification.Execute(vault, obj, objFile, file, out createdFiles);
        }
    }
}
