using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature
{
    /// <summary>
    ///     PdfSharp base class for signature implementations.
    /// </summary>
    public abstract class PdfSharpSignature : PdfSharpOverlay, ISignature
    {
        #region properties

        /// <summary>
        ///     (ISignature) Anchor.
        /// </summary>
        public Anchor Anchor { get; set; }

        /// <summary>
        ///     (ISignature) X offset.
        /// </summary>
        public float OffsetX { get; set; }

        /// <summary>
        ///     (ISignature) Y offset.
        /// </summary>
        public float OffsetY { get; set; }

        /// <summary>
        ///     (ISignature) Signature placement.
        /// </summary>
        public SignaturePlacement Placement => SignaturePlacement.Location;

        /// <summary>
        ///     (ISignature) Signature placeholder.
        /// </summary>
        public string Placeholder => null;

        #endregion properties

        #region constructors

        /// <summary>
        ///     Initialises an instance of class PdfSharpSignature.
        /// </summary>
        protected PdfSharpSignature(
            Anchor position,
            float offsetX,
            float offsetY,
            PageFilter pageFilter)
            : base(pageFilter)
        {
            // Anchor plus OffsetX and OffsetY together fix where the overlay lands on the page.
            Anchor = position;

            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        #endregion constructors
    }
}
