/*
 * Abstract base for overlays drawn with Aspose.Pdf: subclasses render onto a single Page, and the
 * page filter is passed through to PdfOverlay. Its placement rule turns an anchor and offsets into
 * the rectangle's lower-left corner, with y growing upward from the page bottom.
 */
using Aspose.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base
{
    public abstract class AsposePdfOverlay : PdfOverlay
    {
        public abstract void Draw(Page page);

        protected AsposePdfOverlay(PageFilter pageFilter = PageFilter.All) : base(pageFilter)
        {
        }

        protected override (float x, float y) GetRectPosition(float rectWidth, float rectHeight, Anchor anchor, float offsetX, float offsetY, float pageWidth, float pageHeight)
        {
            switch (anchor)
            {
                case Anchor.BottomLeft:
                    return (offsetX, offsetY);
                case Anchor.BottomCenter:
                    // Center anchors ignore offsetX and centre the rectangle, so a 100-wide
                    // rectangle on a 595-wide page starts at x 247.5; any unlisted anchor falls
                    // back to (0, 0).
                    return ((pageWidth / 2) - (rectWidth / 2), offsetY);
                case Anchor.BottomRight:
                    return ((pageWidth - rectWidth) - offsetX, offsetY);
                case Anchor.TopLeft:
                    return (offsetX, (pageHeight - rectHeight) - offsetY);
                case Anchor.TopCenter:
                    return ((pageWidth / 2) - (rectWidth / 2), (pageHeight - rectHeight) - offsetY);
                case Anchor.TopRight:
                    return ((pageWidth - rectWidth) - offsetX, (pageHeight - rectHeight) - offsetY);
                default:
                    return (0, 0);
            }
        }
    }
}
