using Aspose.Pdf;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Page = Aspose.Pdf.Page;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base
{
    /// <summary>
    /// Abstraction that represents a PDF overlay that can be applied to a document during conversion or preview.
    /// </summary>
    public abstract class AsposePdfOverlay : PdfOverlay
    {
        
        public abstract void Draw(Page page);

        protected AsposePdfOverlay(PageFilter pageFilter = PageFilter.All) : base(pageFilter)
        {
            
        }
        
        /// <summary>
        /// Gets the x and y positioning for a rect of specific size inside a page defined by the <see cref="Anchor"/>, offset and page size.
        /// </summary>
        /// <param name="rectWidth">Width of the rect to position</param>
        /// <param name="rectHeight">Height of the rect to position</param>
        /// <param name="anchor">Relative position</param>
        /// <param name="offsetX">Horizontal offset</param>
        /// <param name="offsetY">Vertical Offset</param>
        /// <param name="pageWidth">Width of the page</param>
        /// <param name="pageHeight">Height of the page</param>
        /// <returns></returns>
        protected override (float x, float y) GetRectPosition(float rectWidth, float rectHeight, Anchor anchor,
            float offsetX, float offsetY, float pageWidth, float pageHeight)
        {
            // PDF user space has its origin at the bottom-left, so bottom anchors use offsetY as y
            // and top anchors subtract the rect height and offset from the page height. For
            // example, TopRight with a 100 x 50 rect, offsets 10/20 on a 595 x 842 page gives
            // (485, 772). Centre anchors ignore offsetX, and unknown anchors fall back to (0, 0).
            return anchor switch
            {
                Anchor.BottomLeft => (offsetX, offsetY),
                Anchor.BottomCenter => (pageWidth / 2 - rectWidth / 2, offsetY),
                Anchor.BottomRight => (pageWidth - rectWidth - offsetX, offsetY),
                Anchor.TopLeft => (offsetX, pageHeight - rectHeight - offsetY),
                Anchor.TopCenter => (pageWidth / 2 - rectWidth / 2, pageHeight - rectHeight - offsetY),
                Anchor.TopRight => (pageWidth - rectWidth - offsetX, pageHeight - rectHeight - offsetY),
                _ => (0, 0)
            };
        }
    }
}
