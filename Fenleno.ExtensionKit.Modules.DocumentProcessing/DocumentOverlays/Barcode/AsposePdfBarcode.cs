using Aspose.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Barcode
{
    /// <summary>
    /// Base class for PDF barcode overlays using Aspose.Pdf.
    /// </summary>
    public abstract class AsposePdfBarcode : AsposePdfOverlay, IBarcode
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
        /// Initializes a new instance of the <see cref="AsposePdfBarcode"/> class with specified placeholder.
        /// </summary>
        /// <param name="placeholder">The placeholder text.</param>
        protected AsposePdfBarcode(string placeholder) : base(DocumentProcessing.Config.PageFilter.All)
        {
            // Placeholder placement ignores the page filter and always passes All, because the
            // search runs on each page the overlay is drawn on and only pages containing the text
            // get a barcode.
            Placement = SignaturePlacement.Placeholder;
            Placeholder = placeholder;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsposePdfBarcode"/> class with specified anchor and offsets.
        /// </summary>
        /// <param name="anchor">The anchor position.</param>
        /// <param name="offsetX">The horizontal offset.</param>
        /// <param name="offsetY">The vertical offset.</param>
        /// <param name="pageFilter">Filter for which pages to apply the overlay.</param>
        protected AsposePdfBarcode(Anchor anchor, float offsetX, float offsetY, DocumentProcessing.Config.PageFilter pageFilter)
            : base(pageFilter)
        {
            // Anchor and offsets are only set by this constructor; with placeholder placement they
            // keep their defaults and are never read.
            Placement = SignaturePlacement.Location;

            Anchor = anchor;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        /// <inheritdoc/>
        public override void Draw(Page page)
        {
            // Placement is fixed at construction, so each instance draws in one way only; a value
            // outside the two cases draws nothing.
            switch (Placement)
            {
                case SignaturePlacement.Location:
                    DrawAtLocation(page);
                    break;
                case SignaturePlacement.Placeholder:
                    DrawAtPlaceholder(page);
                    break;
            }
        }

        /// <summary>
        /// Draws the barcode at a specific location on the page.
        /// </summary>
        /// <param name="page">The page to draw on.</param>
        protected abstract void DrawAtLocation(Page page);

        /// <summary>
        /// Draws the barcode at placeholder positions on the page.
        /// </summary>
        /// <param name="page">The page to draw on.</param>
        protected abstract void DrawAtPlaceholder(Page page);
    }
}
