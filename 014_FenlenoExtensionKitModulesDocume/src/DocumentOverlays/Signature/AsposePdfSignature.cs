using Aspose.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Signature
{
    /// <summary>
    /// Signature overlay drawn by Aspose.Pdf, either at an anchored location or over a placeholder
    /// text, on this part's base and enums, for AsposePdfSignatureText and AsposePdfSignatureImage (007 holds
    /// an older copy in DocumentApproval/DocumentOverlays/Signature/AsposePdfSignature.cs).
    /// </summary>
    public abstract class AsposePdfSignature : AsposePdfOverlay, ISignature
    {
        public SignaturePlacement Placement { get; }

        public Anchor Anchor { get; }

        public float OffsetX { get; }

        public float OffsetY { get; }

        public string Placeholder { get; }

        /// <summary>
        /// Placeholder placement: the placeholder may be on any page, so every page is searched.
        /// </summary>
        protected AsposePdfSignature(string placeholder)
            : base(PageFilter.All)
        {
            Placement = SignaturePlacement.Placeholder;
            Placeholder = placeholder;
        }

        /// <summary>
        /// Location placement: anchored on the filtered pages, moved by the offsets.
        /// </summary>
        protected AsposePdfSignature(Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
            : base(pageFilter)
        {
            Placement = SignaturePlacement.Location;
            Anchor = anchor;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        public override void Draw(Page page)
        {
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

        protected abstract void DrawAtPlaceholder(Page page);

        protected abstract void DrawAtLocation(Page page);
    }
}
