using Aspose.Words;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base
{
    /// <summary>
    /// Base class for document overlays using Aspose.Words.
    /// </summary>
    public abstract class AsposeWordOverlay : WordOverlay
    {
        /// <summary>
        /// Inserts the overlay content into the specified document.
        /// </summary>
        /// <param name="document">The document to insert overlays into.</param>
        public abstract void Insert(Document document);

        /// <summary>
        /// Initializes a new instance of the <see cref="AsposeWordOverlay"/> class.
        /// </summary>
        /// <param name="pageFilter">Filter for which pages to apply the overlay.</param>
        protected AsposeWordOverlay(DocumentProcessing.Config.PageFilter pageFilter = DocumentProcessing.Config.PageFilter.All)
            : base(pageFilter) { }
    }
}
