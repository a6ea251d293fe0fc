/*
 * Base for Word signatures whose constructor fixes the placement. The placeholder constructor
 * applies to all pages and leaves anchor and offsets at their defaults. The location constructor
 * keeps anchor, offsets and page filter. Insert dispatches on that placement to abstract steps,
 * and for locations it walks headers through one DocumentBuilder, handing each page's info to
 * InsertAtPageLocation.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Rendering;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using DocumentBuilder = Aspose.Words.DocumentBuilder;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Signature
{
    public abstract class AsposeWordSignature : AsposeWordOverlay, ISignature
    {
        public SignaturePlacement Placement { get; }
        public Anchor Anchor { get; }
        public float OffsetX { get; }
        public float OffsetY { get; }
        public string Placeholder { get; }

        protected AsposeWordSignature(string placeholder) : base(PageFilter.All)
        {
            Placement = SignaturePlacement.Placeholder;
            Placeholder = placeholder;
        }
        
        protected AsposeWordSignature(Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter) : base(pageFilter)
        {
            Placement = SignaturePlacement.Location;
            Anchor = anchor;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        public override void Insert(Document doc)
        {
            // Any other placement value inserts nothing.
            switch (Placement)
            {
                case SignaturePlacement.Location:
                    InsertAtLocation(doc);
                    break;
                case SignaturePlacement.Placeholder:
                    InsertAtPlaceholder(doc);
                    break;
            }
        }

        protected void InsertAtLocation(Document doc)
        {
            // The body runs for page 0 before any check, then at most for pages 1 and 2, and fewer
            // when the document is shorter or a header is missing. InsertAtPageLocation receives
            // the builder already positioned in the header chosen for that page.
            int p = 0;
            DocumentBuilder builder = new DocumentBuilder(doc);
            builder.MoveToHeaderFooter(HeaderFooterType.HeaderFirst);

            do
            {
                InsertAtPageLocation(doc, doc.GetPageInfo(p), builder);

                p++;
                // Odd page indices (even page numbers) go to the even-page header and the rest to the primary header.
                // A missing header leaves CurrentNode null, which ends the loop.
                builder.MoveToHeaderFooter(p % 2 != 0 ? HeaderFooterType.HeaderEven : HeaderFooterType.HeaderPrimary);
            }
            while (builder.CurrentNode != null && p < doc.PageCount && p < 3);
        }
        
        /// <summary>
        /// Coordinates run down from the top-left corner. Top anchors use offsetY as the distance
        /// from the top, bottom anchors subtract height and offset from the page height, and center
        /// anchors ignore offsetX. For a 595-wide page, a 100-wide box and offsetX 20, TopRight
        /// gives x 475. Unknown anchors fall back to (0, 0).
        /// </summary>
        protected override (float x, float y) GetRectPosition(float rectWidth, float rectHeight, Anchor anchor, float offsetX, float offsetY, float pageWidth, float pageHeight)
        {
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
                    return (0, 0);
            }
        }

        protected abstract void InsertAtPlaceholder(Document doc);

        protected abstract void InsertAtPageLocation(Document doc, PageInfo page, DocumentBuilder builder);
    }
}
