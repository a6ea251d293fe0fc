/*
 * Draws a text signature onto a PDF page with PdfSharp. On each Draw it builds a bold font from
 * the default system font family at Size and measures the text line by line. It then asks the base
 * class for a rectangle of that size, placed by anchor and offsets, and renders the text into it
 * in the configured colour. Disposal only sets a flag.
 */
using System.Drawing;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature
{
    /// <summary>
    ///     PdfSharp signature implementation for text.
    /// </summary>
    public class PdfSharpSignatureText : PdfSharpSignature, ISignatureText
    {
        #region fields

        /// <summary>
        /// Set by Dispose and checked there so that repeated calls return early.
        /// </summary>
        private bool _disposed;

        #endregion fields

        #region properties

        /// <summary>
        ///     (ISignatureText) Source text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        ///     (ISignatureText) Text color.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        ///     (ISignatureText) Text font size.
        /// </summary>
        public float Size { get; set; }

        #endregion properties

        #region constructors

        /// <summary>
        ///     Initialises an instance of class PdfSharpSignatureText.
        /// </summary>
        public PdfSharpSignatureText(
            string text,
            Color color,
            float size,
            BorderConfig border,
            Anchor position,
            float offsetX,
            float offsetY,
            PageFilter pageFilter)
            : base(position, offsetX, offsetY, pageFilter)
        {
            Text = text;

            Size = size;
            Color = color;
        }

        #endregion constructors

        #region methods

        /// <inheritdoc />
        public override void Draw(
            PdfPage page,
            XGraphics gfx)
        {
            // Uses the default system font family in bold, with Size read in world units.
            var font = new Font(
                SystemFonts.DefaultFont.FontFamily,
                Size,
                FontStyle.Bold,
                GraphicsUnit.World);

            // Measuring first gives the size of the rectangle that the formatter draws into.
            var textSize = CalculateTextSize(Text, gfx, font);

            var textRectangle = new XSize(textSize.Width, textSize.Height);
            // The alpha channel is kept, so a semi-transparent Color gives a semi-transparent
            // signature.
            var brush = new XSolidBrush(XColor.FromArgb(Color.A, Color.R, Color.G, Color.B));

            // The measurement supplies only the size; the base class decides the position from
            // Anchor, OffsetX and OffsetY.
            var drawingRect = OffsetDrawingRectangle(textRectangle, Anchor, page, OffsetX, OffsetY);

            DrawSignatureText(Text, gfx, font, brush, drawingRect);
        }

        private static void DrawSignatureText(
            string text,
            XGraphics gfx,
            XFont font,
            XSolidBrush brush,
            XRect drawingRect)
        {
            var textlayout = drawingRect;
            textlayout.Intersect(drawingRect);
            var format = new XStringFormat { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Near };

            // XTextFormatter lays the text out within the rectangle and starts a new line at each
            // '\n', which matches the per-line measurement.
            new XTextFormatter(gfx).DrawString(text, font, brush, textlayout);
        }

        /// <summary>
        /// Height is the sum of the line heights and width is the widest line, each plus 2; for
        /// example, lines measuring 40×10 and 60×10 give 62×22.
        /// </summary>
        private static XSize CalculateTextSize(
            string text,
            XGraphics gfx,
            XFont font)
        {
            var size = new XSize(0, 0);
            // An empty text still yields one empty line to measure.
            var lines = text.Split('\n');
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                var lineSize = gfx.MeasureString(line, font);

                size.Height += lineSize.Height;

                if (lineSize.Width > size.Width) size.Width = lineSize.Width;
            }

            size.Width += 2;
            size.Height += 2;

            return size;
        }

        /// <inheritdoc />
        protected sealed override void Dispose(
            bool safeToDispose)
        {
            // The fields here hold no disposable objects, so Dispose only records that it has run.
            if (_disposed)
                return;

            if (safeToDispose)
            {
                _disposed = true;
            }

            _disposed = true;
        }

        #endregion methods
    }
}
