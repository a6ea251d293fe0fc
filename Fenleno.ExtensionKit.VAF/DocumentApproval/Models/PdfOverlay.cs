/*
 * Base for content drawn onto a PDF page with PdfSharp graphics, where each overlay carries a page
 * filter and implements drawing and disposal.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using static Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers.PdfHelpers;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Models
{
    public abstract class PdfOverlay
    {
        public PageFilter PageFilter { get; set; }

        protected PdfOverlay(PageFilter pageFilter)
        {
            PageFilter = pageFilter;
        }
        public abstract void Draw(PdfPage page, XGraphics gfx);
        public abstract void Dispose();
    }
}
