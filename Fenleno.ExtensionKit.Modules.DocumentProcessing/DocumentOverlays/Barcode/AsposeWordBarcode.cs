using Aspose.Words;
using Aspose.Words.Rendering;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Barcode
{
    /// <summary>
    /// Base class for Word barcode overlays using Aspose.Words.
    /// </summary>
    public abstract class AsposeWordBarcode : AsposeWordOverlay, IBarcode
    {
        /// <inheritdoc/>
        public SignaturePlacement Placement { get; }
        /// <inheritdoc/>
        public Anchor Anchor { get; }
        /// <inheritdoc/>
        public float OffsetX { get; }
        /// <inheritdoc/>
        public float OffsetY { get; }
        /// <inheritdoc/>
        public string Placeholder { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsposeWordBarcode"/> class with specified placeholder.
        /// </summary>
        /// <param name="placeholder">The placeholder text.</param>
        protected AsposeWordBarcode(string placeholder) : base(DocumentProcessing.Config.PageFilter.All)
        {
            // Placeholder mode always uses the All filter, since the placeholder text decides
            // where barcodes go.
            Placement = SignaturePlacement.Placeholder;
            Placeholder = placeholder;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsposeWordBarcode"/> class with specified anchor and offsets.
        /// </summary>
        /// <param name="anchor">The anchor position.</param>
        /// <param name="offsetX">The horizontal offset.</param>
        /// <param name="offsetY">The vertical offset.</param>
        /// <param name="pageFilter">Filter for which pages to apply the overlay.</param>
        protected AsposeWordBarcode(Anchor anchor, float offsetX, float offsetY, DocumentProcessing.Config.PageFilter pageFilter) 
            : base(pageFilter)
        {
            Placement = SignaturePlacement.Location;

            Anchor = anchor;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        /// <inheritdoc/>
        public override void Insert(Document document)
        {
            // A placement outside the two cases inserts nothing.
            switch (Placement)
            {
                case SignaturePlacement.Placeholder:
                    InsertAtPlaceholder(document);
                    break;
                case SignaturePlacement.Location:
                    InsertAtLocation(document);
                    break;
            }
        }

        /// <summary>
        /// Inserts the barcode at a specific location in the document.
        /// </summary>
        /// <param name="doc">The document to insert into.</param>
        protected void InsertAtLocation(Document doc)
        {
            int i = 0;

            // Start at the first page's header
            DocumentBuilder builder = new(doc);
            // Starting at the first-page header assumes page 0 uses that header; if the document
            // has none, the cursor may not land in a header.
            builder.MoveToHeaderFooter(HeaderFooterType.HeaderFirst);

            do
            {
                // Page info is indexed from 0, matching the counter i.
                InsertAtPageLocation(doc, doc.GetPageInfo(i), builder);
                i++;

                // Move the cursor to the header of the next page
                builder.MoveToHeaderFooter(i % 2 != 0 ? HeaderFooterType.HeaderEven : HeaderFooterType.HeaderPrimary);
            }
            while (builder.CurrentNode != null && i < doc.PageCount && i < 3);
        }

        /// <inheritdoc/>
        protected override (float x, float y) GetRectPosition(float width, float height, Anchor position, float offsetX, float offsetY, float pageWidth, float pageHeight)
        {
            // Offsets measure inward from the chosen edges, with Y growing downward. Centre
            // anchors ignore offsetX, e.g. page 600 and width 100 gives X 250. An unknown anchor
            // gives the top-left corner with no offsets.
            return position switch
            {
                Anchor.TopLeft => (offsetX, offsetY),
                Anchor.TopCenter => (X: pageWidth / 2 - width / 2, offsetY),
                Anchor.TopRight => (X: pageWidth - width - offsetX, offsetY),
                Anchor.BottomLeft => (offsetX, Y: pageHeight - height - offsetY),
                Anchor.BottomCenter => (X: pageWidth / 2 - width / 2, Y: pageHeight - height - offsetY),
                Anchor.BottomRight => (X: pageWidth - width - offsetX, Y: pageHeight - height - offsetY),
                _ => (0, 0)
            };
        }

        /// <summary>
        /// Inserts the barcode at placeholder positions in the document.
        /// </summary>
        /// <param name="doc">The document to insert into.</param>
        protected abstract void InsertAtPlaceholder(Document doc);

        /// <summary>
        /// Inserts the barcode at a specific page location.
        /// </summary>
        /// <param name="doc">The document to insert into.</param>
        /// <param name="page">The page information.</param>
        /// <param name="builder">The document builder.</param>
        protected abstract void InsertAtPageLocation(Document doc, PageInfo page, DocumentBuilder builder);
    }
}
