/*
 * Aspose.Pdf version of the watermark factory: it builds Aspose watermark overlays and passes them
 * to the Aspose helper, which writes the PDF with the overlays drawn on it.
 */
using System.Collections.Generic;
using System.Drawing;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Watermark;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Watermark
{
    public class AsposePdfWatermarkFactory : PdfWatermarkFactory<Aspose.Pdf.Document, Aspose.Pdf.Page, DocumentOverlays.Base.AsposePdfOverlay>
    {
        public override void CreateFile(string sourceFile, string destFile, IEnumerable<DocumentOverlays.Base.AsposePdfOverlay> overlays)
        {
            // Page copying, page filtering and drawing all happen in the helper; this class only
            // selects the Aspose path.
            AsposePdfHelpers.CreateFile(sourceFile, destFile, overlays);
        }

        public override DocumentOverlays.Base.AsposePdfOverlay CreateWatermark(PageFilter pageFilter, string text, Color color, float size)
        {
            return new AsposePdfWatermark(pageFilter, text, color, size);
        }
    }
}
