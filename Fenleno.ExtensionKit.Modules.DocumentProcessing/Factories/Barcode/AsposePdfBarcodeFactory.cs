using System.Collections.Generic;
using System.IO;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Barcode;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Barcode
{
    /// <summary>
    /// Pdf barcode factory based on Aspose.PDF.
    /// </summary>
    public class AsposePdfBarcodeFactory : PdfBarcodeFactory<Aspose.Pdf.Document, Aspose.Pdf.Page, AsposePdfOverlay>
    {
        /// <summary>
        /// Creates new signed file.
        /// </summary>
        /// <param name="sourceFile">Path to the source file.</param>
        /// <param name="destFile">Path to the destination file.</param>
        /// <param name="overlays">Signature overlays to apply to the document.</param>
        public override void CreateFile(string sourceFile, string destFile, IEnumerable<AsposePdfOverlay> overlays)
        {
            // Reading the source, applying the overlays and saving to the destination are all left
            // to the helper.
            AsposePdfHelpers.CreateFile(sourceFile, destFile, overlays);
        }
        /// <summary>
        /// Creates a barcode image signature based on the given parameters.
        /// </summary>
        /// <param name="image">Image stream.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height</param>
        /// <param name="anchor">Anchor.</param>
        /// <param name="offsetX">X Offset from anchor.</param>
        /// <param name="offsetY">Y Offset from anchor.</param>
        /// <param name="pageFilter">Page filter instance.</param>
        /// <returns>Barcode image signature overlay.</returns>
        public override AsposePdfOverlay CreateBarcodeImage(Stream image, double width, double height, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
        {
            // Places the barcode image at an anchor plus offsets on the pages selected by the
            // filter.
            return new AsposePdfBarcodeImage(image, width, height, anchor, offsetX, offsetY, pageFilter);
        }
        /// <summary>
        /// Creates a barcode image signature based on the given parameters.
        /// </summary>
        /// <param name="image">Image stream.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height</param>
        /// <param name="placeholder">Search expression to find the placeholder in the original document.</param>
        /// <returns>Barcode image signature overlay.</returns>
        public override AsposePdfOverlay CreateBarcodeImage(Stream image, double width, double height, string placeholder)
        {
            // Places the barcode image where the placeholder expression matches in the source
            // document.
            return new AsposePdfBarcodeImage(image, width, height, placeholder);
        }
    }
}
