using Aspose.Words;
using Aspose.Words.Rendering;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature
{
    /// <summary>
    /// Abstract class representing signature overlay used for AsposeWords.
    /// </summary>
    /// <seealso cref="AsposeWordOverlay" />
    /// <seealso cref="ISignature" />
    /// <remarks>
    /// Abstract class has two subclasses: <see cref="AsposeWordSignatureImage"/> and <see cref="AsposeWordSignatureText"/>.
    /// </remarks>
    public abstract class AsposeWordSignature : AsposeWordOverlay, ISignature
    {
        /// <summary>
        /// Gets the placement.
        /// </summary>
        /// <value>Placement</value>
        public SignaturePlacement Placement { get; }

        /// <summary>
        /// Gets the anchor.
        /// </summary>
        /// <value>Anchor.</value>
        public Anchor Anchor { get; }

        /// <summary>
        /// Gets the X offset of a <see cref="Anchor"/>.
        /// </summary>
        /// <value>X offset of a <see cref="Anchor"/></value>
        public float OffsetX { get; }

        /// <summary>
        /// Gets the Y offset of a <see cref="Anchor"/>.
        /// </summary>
        /// <value>Y offset of a <see cref="Anchor"/></value>
        public float OffsetY { get; }

        /// <summary>
        /// Gets the placeholder of a text to be replaced with the signature.
        /// </summary>
        /// <value>Placeholder</value>
        public string Placeholder { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsposeWordSignature"/> class for Placeholder placement.
        /// </summary>
        /// <param name="placeholder">Placeholder.</param>
        protected AsposeWordSignature(string placeholder)
            : base(PageFilter.All)
        {
            // Placeholder placement always uses PageFilter.All, because the replace searches the
            // whole document range rather than chosen pages.
            Placement = SignaturePlacement.Placeholder;
            Placeholder = placeholder;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsposeWordSignature"/> class for Location placement.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        /// <param name="offsetX">The offset x.</param>
        /// <param name="offsetY">The offset y.</param>
        /// <param name="pageFilter">The page filter.</param>
        protected AsposeWordSignature(Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
            : base(pageFilter)
        {
            // Location placement leaves Placeholder null. Only Insert's switch on Placement
            // decides which set of fields is read.
            Placement = SignaturePlacement.Location;
            Anchor = anchor;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        /// <summary>
        /// Method to be called when the signature should be inserted in the specified document.
        /// </summary>
        /// <param name="doc">Document in which the signature will be inserted.</param>
        public override void Insert(Document doc)
        {
            // A placement outside Location and Placeholder inserts nothing and raises no error.
            switch (Placement)
            {
                case SignaturePlacement.Location:
                    InsertAtLocation(doc);
                    break;
                case SignaturePlacement.Placeholder:
                    InsertAtPlaceholder(doc);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Method to insert the signature at specific location of the document.
        /// </summary>
        /// <param name="doc">Document in which the signature will be inserted.</param>
        protected void InsertAtLocation(Document doc)
        {
            // The loop always handles page 0 first, even when the document reports no pages, and
            // stops early once the builder cannot move to a header (CurrentNode is null).
            var i = 0;
            var builder = new DocumentBuilder(doc);
            builder.MoveToHeaderFooter(HeaderFooterType.HeaderFirst);
            do
            {
                // The page's own size from GetPageInfo drives the position, so pages with
                // different sizes or orientations each get their own coordinates.
                InsertAtPageLocation(doc, doc.GetPageInfo(i), builder);

                i++;
                // After page 0 (first-page header), odd indexes (even page numbers) use the even
                // header and even indexes the primary header. For example, i=1 goes to HeaderEven
                // and i=2 goes to HeaderPrimary, so each shape is placed in a header that Word
                // repeats on pages of that kind.
                builder.MoveToHeaderFooter(i % 2 != 0 ? HeaderFooterType.HeaderEven : HeaderFooterType.HeaderPrimary);
            } while (builder.CurrentNode != null && i < doc.PageCount && i < 3);
        }

        /// <summary>
        /// Method to be implemented in child class to insert overlay at placeholder.
        /// </summary>
        /// <param name="doc">Document in which the overlay will be inserted.</param>
        protected abstract void InsertAtPlaceholder(Document doc);

        /// <summary>
        /// Method to be implemented in child class to insert overlay at specific document location.
        /// </summary>
        /// <param name="doc">Document in which the overlay will be inserted.</param>
        /// <param name="page">The page.</param>
        /// <param name="builder">The builder.</param>
        protected abstract void InsertAtPageLocation(Document doc, PageInfo page, DocumentBuilder builder);

        /// <summary>
        /// Method to get the position of a signature given user-defined settings (offsets and 
        /// anchor) and shape and page dimensions.
        /// </summary>
        /// <param name="rectWidth">Rectangle width.</param>
        /// <param name="rectHeight">Rectangle height.</param>
        /// <param name="anchor">The anchor.</param>
        /// <param name="offsetX">X offset of a <paramref name="anchor"/></param>
        /// <param name="offsetY">Y offset of a <paramref name="anchor"/></param>
        /// <param name="pageWidth">Width of a page.</param>
        /// <param name="pageHeight">Height of a page.</param>
        /// <returns>A tuple of X and Y location.</returns>
        protected override (float X, float Y) GetRectPosition(float rectWidth, float rectHeight, Anchor anchor,
            float offsetX, float offsetY, float pageWidth, float pageHeight)
        {
            // TopLeft, TopRight and the bottom anchors measure their offsets inward from the
            // anchored edges. Center anchors ignore OffsetX. For example, page 595 wide, rect 100,
            // offsetX 20, TopRight gives X = 595 - 100 - 20 = 475.
            switch (anchor)
            {
                case Anchor.TopLeft:
                    return (offsetX, offsetY);
                case Anchor.TopCenter:
                    return (pageWidth / 2 - rectWidth / 2, offsetY);
                case Anchor.TopRight:
                    return (pageWidth - rectWidth - offsetX, offsetY);
                case Anchor.BottomLeft:
                    return (offsetX, pageHeight - rectHeight - offsetY);
                case Anchor.BottomCenter:
                    return (pageWidth / 2 - rectWidth / 2, pageHeight - rectHeight - offsetY);
                case Anchor.BottomRight:
                    return (pageWidth - rectWidth - offsetX, pageHeight - rectHeight - offsetY);
                default:
                    // Any anchor outside the six cases falls back to the page origin instead of
                    // throwing.
                    return (0, 0);
            }
        }
    }
}
