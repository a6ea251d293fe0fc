namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base
{
    /// <summary>
    /// Represents an overlay for Microsoft Word documents.
    /// </summary>
    public abstract class WordOverlay : Overlay
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WordOverlay"/> class.
        /// </summary>
        /// <param name="pageFilter">Filter for which pages to apply the overlay.</param>
        protected WordOverlay(DocumentProcessing.Config.PageFilter pageFilter = DocumentProcessing.Config.PageFilter.All) 
        { 
            // Set here for the same reason as in PdfOverlay; the default applies the overlay to
            // all pages.
            PageFilter = pageFilter; 
        }
    }
}
