using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using XGraphics = PdfSharp.Drawing.XGraphics;
using XPoint = PdfSharp.Drawing.XPoint;
using XRect = PdfSharp.Drawing.XRect;
using XSize = PdfSharp.Drawing.XSize;
using PdfPage = PdfSharp.Pdf.PdfPage;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base
{
    public abstract class PdfSharpOverlay : PdfOverlay
    {
        public abstract void Draw(PdfPage page, XGraphics gfx);

        protected PdfSharpOverlay(PageFilter pageFilter = PageFilter.All) : base(pageFilter)
        {

        }

        /// <summary>
        /// Returns a rect of the given size, moved to the anchored position in PdfSharp page
        /// coordinates.
        /// </summary>
        protected XRect OffsetDrawingRectangle(XSize size, Anchor position, PdfPage page, float offsetX, float offsetY)
        {
            // The rect starts at the origin, so the offset below becomes its absolute position.
            var rect = new XRect(new XPoint(), size);
            var offsetPosition = GetRectPosition((float)size.Width, (float)size.Height, position, offsetX, offsetY, (float)page.Width, (float)page.Height);
            rect.Offset(offsetPosition.x, offsetPosition.y);
            return rect;
        }

        /// <summary>
        /// Gets the x and y positioning for a rect of specific size inside a page defined by the <see cref="Anchor"/>, offset and page size.
        /// </summary>
        /// <param name="width">Width of the rect to position</param>
        /// <param name="height">Height of the rect to position</param>
        /// <param name="position">Relative position</param>
        /// <param name="offsetX">Horizontal offset</param>
        /// <param name="offsetY">Vertical Offset</param>
        /// <param name="pageWidth">Width of the page</param>
        /// <param name="pageHeight">Height of the page</param>
        /// <returns></returns>
        protected override (float x, float y) GetRectPosition(float width, float height, Anchor position,
            float offsetX, float offsetY, float pageWidth, float pageHeight)
        {
            // PdfSharp draws with a top-left origin, so the cases mirror the Aspose.Pdf version:
            // top anchors use offsetY directly and bottom anchors subtract from the page height.
            // BottomLeft with a 100 x 50 rect, offsets 10/20 on a 595 x 842 page gives (10, 772).
            // Centre anchors ignore offsetX.
            return position switch
            {
                Anchor.TopLeft => (offsetX, offsetY),
                Anchor.TopCenter => (pageWidth / 2f - width / 2f, offsetY),
                Anchor.TopRight => (pageWidth - width - offsetX, offsetY),
                Anchor.BottomLeft => (offsetX, pageHeight - height - offsetY),
                Anchor.BottomCenter => (pageWidth / 2f - width / 2f, pageHeight - height - offsetY),
                Anchor.BottomRight => (pageWidth - width - offsetX, pageHeight - height - offsetY),
                _ => (0, 0)
            };
        }
    }
}
