/*
 * Places a fixed-size overlay on a page. PositionDrawingRectangle turns an anchor, the drawn size
 * and an offset into the rectangle a subclass draws into.
 */
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using static Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers.PdfHelpers;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Models
{
    public abstract class Signature : PdfOverlay
    {
        public Anchor Position { get; set; }
        public XSize Offset { get; set; }

        public Signature(Anchor position, XSize offset, PageFilter pageFilter) : base(pageFilter)
        {
            Position = position;
            Offset = offset;
        }

        /// <summary>
        /// Offsets push inward from the anchored edges, with y growing downward from the top of the
        /// page. For example, a page 600 wide with size width 100 and offset width 20 gives
        /// TopRight x = 600 - 100 - 20 = 480. The center anchors ignore offset.Width.
        /// </summary>
        protected static XRect PositionDrawingRectangle(XSize size, Anchor position, PdfPage page, XSize offset)
        {
            XRect rect;
            XPoint initialPoint = new XPoint();
            XSize initialSize = size;

            rect = new XRect(initialPoint, initialSize);

            switch (position)
            {
                case Anchor.TopLeft:
                    rect.Offset(offset.Width, offset.Height);
                    break;
                case Anchor.TopCenter:
                    rect.Offset((double)page.Width / 2 - size.Width / 2, offset.Height);
                    break;
                case Anchor.TopRight:
                    rect.Offset((double)page.Width - size.Width - offset.Width, offset.Height);
                    break;
                case Anchor.BottomLeft:
                    rect.Offset(offset.Width, (double)page.Height - size.Height - offset.Height);
                    break;
                case Anchor.BottomCenter:
                    rect.Offset((double)page.Width / 2 - size.Width / 2, (double)page.Height - size.Height - offset.Height);
                    break;
                case Anchor.BottomRight:
                    rect.Offset((double)page.Width - size.Width - offset.Width, (double)page.Height - size.Height - offset.Height);
                    break;
                // An anchor not listed leaves the rectangle at the page origin, with no offset
                // applied.
                default:
                    break;
            }
            return rect;
        }
    }
}
