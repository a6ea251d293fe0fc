/*
 * PDFsharp version of the watermark factory: it pairs PDFsharp watermark overlays with the
 * PDFsharp helper that copies the pages and draws the overlays on them.
 */
using System.Collections.Generic;
using System.Drawing;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Watermark;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Watermark
{
    public class PdfSharpWatermarkFactory : PdfWatermarkFactory<PdfSharp.Pdf.PdfDocument, PdfSharp.Pdf.PdfPage, DocumentOverlays.Base.PdfSharpOverlay>
    {
        public override void CreateFile(string sourceFile, string destFile, IEnumerable<DocumentOverlays.Base.PdfSharpOverlay> overlays)
        {
            // When the overlay list is empty or null, the helper returns before opening anything,
            // so no destination file is written.
            PdfSharpHelpers.CreateFile(sourceFile, destFile, overlays);
        }

        public override DocumentOverlays.Base.PdfSharpOverlay CreateWatermark(PageFilter pageFilter, string text, Color color, float size)
        {
            return new PdfSharpWatermark(pageFilter, text, color, size);
        }
    }
}
