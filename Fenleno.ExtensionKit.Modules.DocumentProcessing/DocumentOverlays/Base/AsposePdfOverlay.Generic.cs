/*
 * Computes where an overlay rectangle sits on a PDF page for overlays that draw from a resource of
 * type T.
 */
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base
{
    public abstract class AsposePdfOverlay<T> : PdfOverlay
    {
        protected AsposePdfOverlay(PageFilter pageFilter = PageFilter.All) : base(pageFilter) { }

        public abstract void Draw(T resource);

        protected override (float x, float y) GetRectPosition(
            float width, 
            float height, 
            Anchor position,
            float offsetX, 
            float offsetY, 
            float pageWidth, 
            float pageHeight
        )
        {
            // The origin is the bottom-left corner. Bottom anchors use offsetY directly, top
            // anchors subtract height and offsetY from pageHeight, and centre anchors ignore
            // offsetX. For example, on a 600x800 page a 100x50 box with offsets 20,30 anchored
            // TopRight lands at (480, 720). An unknown anchor yields (0, 0).
            return position switch
            {
                Anchor.BottomLeft => (offsetX, offsetY),
                Anchor.BottomCenter => (pageWidth / 2 - width / 2, offsetY),
                Anchor.BottomRight => (pageWidth - width - offsetX, offsetY),
                Anchor.TopLeft => (offsetX, pageHeight - height - offsetY),
                Anchor.TopCenter => (pageWidth / 2 - width / 2, pageHeight - height - offsetY),
                Anchor.TopRight => (pageWidth - width - offsetX, pageHeight - height - offsetY),
                _ => default
            };
        }
    }
}
