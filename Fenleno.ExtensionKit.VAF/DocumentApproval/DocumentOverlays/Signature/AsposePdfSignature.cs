using Aspose.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Signature
{
    /// <summary>
    /// Class representing signature overlay used for AsposePdf.
    /// </summary>
    /// <seealso cref="AsposePdfOverlay" />
    /// <seealso cref="ISignature" />
    /// <remarks>
    /// Abstract class has two subclasses: <see cref="AsposePdfSignatureImage"/> and <see cref="AsposePdfSignatureText"/>.
    /// </remarks>
    public abstract class AsposePdfSignature : AsposePdfOverlay, ISignature
    {
        /// <summary>
        /// Gets the placement.
        /// </summary>
        /// <value>Placement.</value>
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
        /// Initializes a new instance of the <see cref="AsposePdfSignature"/> class for Placeholder placement.
        /// </summary>
        /// <param name="placeholder">Placeholder.</param>
        protected AsposePdfSignature(string placeholder)
            : base(PageFilter.All)
        {
            // Placeholder placement is tied to PageFilter.All, because the placeholder may be on
            // any page.
            Placement = SignaturePlacement.Placeholder;
            Placeholder = placeholder;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsposePdfSignature"/> class for Location placement.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        /// <param name="offsetX">The offset x.</param>
        /// <param name="offsetY">The offset y.</param>
        /// <param name="pageFilter">The page filter.</param>
        protected AsposePdfSignature(Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
            : base(pageFilter)
        {
            // Location placement leaves Placeholder null, and the subclasses choose which fields
            // to read through Placement.
            Placement = SignaturePlacement.Location;
            Anchor = anchor;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        /// <summary>
        /// Method to be called when the signature should be drawn on the given page.
        /// </summary>
        /// <param name="page">Page in which the signature will be inserted.</param>
        public override void Draw(Page page)
        {
            // Draw is called once for each page that reaches it, so both branches work on one page
            // at a time. An unknown placement draws nothing.
            switch (Placement)
            {
                case SignaturePlacement.Location:
                    DrawAtLocation(page);
                    break;
                case SignaturePlacement.Placeholder:
                    DrawAtPlaceholder(page);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Method to be implemented in child class to draw overlay at placeholder.
        /// </summary>
        /// <param name="page">Page in which the overlay will be inserted.</param>
        protected abstract void DrawAtPlaceholder(Page page);

        /// <summary>
        /// Method to be implemented in child class to draw overlay at specific document location.
        /// </summary>
        /// <param name="page">Page in which the overlay will be inserted.</param>
        protected abstract void DrawAtLocation(Page page);
    }
}
