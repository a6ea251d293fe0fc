namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base
{
    /// <summary>
    /// Represents an overlay for PDF documents.
    /// </summary>
    public abstract class PdfOverlay : Overlay
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfOverlay"/> class.
        /// </summary>
        /// <param name="pageFilter">Filter for which pages to apply the overlay.</param>
        protected PdfOverlay(DocumentProcessing.Config.PageFilter pageFilter = DocumentProcessing.Config.PageFilter.All) 
        { 
            // Set here rather than in Overlay, which has no constructor, so every PDF overlay
            // starts with a filter even when the caller passes none; the default applies the
            // overlay to all pages.
            PageFilter = pageFilter; 
        }

        /// <summary>
        /// Gets the position of the overlay on the page.
        /// </summary>
        /// <param name="size">The size of the overlay.</param>
        /// <param name="position">The anchor position.</param>
        /// <param name="offset">The offset from the anchor.</param>
        /// <param name="pageSize">The size of the page.</param>
        /// <returns>The calculated position.</returns>
        protected (float X, float Y) GetPosition((float width, float height) size, DocumentProcessing.Config.Anchor position, (float x, float y) offset, (float width, float height) pageSize) 
            => GetRectPosition(size.width, size.height, position, offset.x, offset.y, pageSize.width, pageSize.height);
    }
}
