using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base
{
    /// <summary>
    /// Abstraction that represents a PDF overlay that can be applied to a document during conversion or preview.
    /// </summary>
    public abstract class PdfOverlay : Overlay
    {

        /// <summary>
        /// Assigns the filter directly because Overlay has no constructor taking one.
        /// </summary>
        protected PdfOverlay(PageFilter pageFilter = PageFilter.All)
        {
            PageFilter = pageFilter;
        }

        /// <summary>
        /// Gets the x and y positioning for a rect of a specified size, (relative) position, offset and page size.
        /// </summary>
        /// <param name="size">Size of the rect</param>
        /// <param name="position">Relative position</param>
        /// <param name="offset">Offset relative to <see cref="Anchor"/> position.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>
        protected (float x, float y) GetPosition((float width, float height) size, Anchor position,
            (float x, float y) offset, (float width, float height) pageSize)
        {
            // Only unpacks the tuples; the anchor rules belong to whichever GetRectPosition
            // override is in use.
            return GetRectPosition(size.width, size.height, position, offset.x, offset.y, pageSize.width,
                pageSize.height);
        }
    }
}
