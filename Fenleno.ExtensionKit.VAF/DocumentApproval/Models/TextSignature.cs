/*
 * Draws a text signature onto a PDF page. It measures the possibly multi-line text and turns that
 * size, the anchor and the offset into a rectangle using PdfHelpers. It then draws the text inside
 * that rectangle in the configured color. Placement and page selection are handled by the
 * Signature base class, which receives the anchor, offset and page filter.
 */
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using System.Drawing;
using System.Security.Policy;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;
using static Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers.PdfHelpers;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Models
{
    public class TextSignature : Signature
    {
        private bool _disposed = false;
        public string Text { get; set; }
        public Color Color { get; set; }
        public float Size { get; set; }

        public TextSignature(string text, Color color, float size , Anchor position, XSize offset, PageFilter pageFilter) : base(position, offset, pageFilter)
        {
            Text = text;
            Size = size;
            Color = color;
        }
        public override void Draw(PdfPage page, XGraphics gfx)
        {
            // Create font for the text
            var font = new System.Drawing.Font(
                SystemFonts.DefaultFont.FontFamily,
                Size,
                System.Drawing.FontStyle.Bold,
                System.Drawing.GraphicsUnit.World);

            // Calculate the size of the text
            var textSize = CalculateTextSize(Text, gfx, font);
            var signatureRect = PositionDrawingRectangle(new XSize(textSize.Width, textSize.Height), Position, page, Offset);

            // Create brush with signature color
            var color = Color;
            // All four ARGB channels are copied, so an alpha below 255 gives semi-transparent
            // text.
            var brush = new XSolidBrush(XColor.FromArgb(color.A, color.R, color.G, color.B));

            // Draw the text
            DrawSignatureText(Text, gfx, font, brush, signatureRect);
        }
        private static void DrawSignatureText(string text, XGraphics gfx, XFont font, XSolidBrush brush, XRect drawingRect)
        {
            var clippingRect = drawingRect;
            clippingRect.Intersect(drawingRect);

            var sf = new XStringFormat
            {
                Alignment = XStringAlignment.Near,
                LineAlignment = XLineAlignment.Near,
            };

            // XTextFormatter lays the text out inside the rectangle, so text that does not fit the
            // measured box wraps or is cut off.
            new XTextFormatter(gfx)
            {

            }.DrawString(text, font, brush, clippingRect);
        }
        /// <summary>
        /// Sums the line heights and keeps the widest line, then adds 2 units of padding to each
        /// dimension. For example, lines measuring 40×12 and 60×12 give 62×26.
        /// </summary>
        private static XSize CalculateTextSize(string text, XGraphics gfx, XFont font)
        {
            XSize textSize = new XSize(0, 0);
            string[] lines = text.Split('\n');
            int i = 0;
            XSize size;
            string str;
            while (i < lines.Length)
            {
                str = lines[i];
                size = gfx.MeasureString(str, font);
                textSize.Height += size.Height;

                if (size.Width > textSize.Width)
                {
                    textSize.Width = size.Width;
                }

                i++;
            }

            textSize.Width += 2;
            textSize.Height += 2;

            return textSize;
        }
        /// <summary>
        /// Only sets the flag, and a repeated call returns early.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed == true)
            {
                return;
            }
            _disposed = true;
        }
        public sealed override void Dispose()
        {
            Dispose(true);
        }
    }
}
