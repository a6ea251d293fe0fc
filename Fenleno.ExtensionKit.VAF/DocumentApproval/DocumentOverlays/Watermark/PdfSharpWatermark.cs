/*
 * Draws a bold text watermark diagonally across a PDFsharp page, centred on the page, using the
 * text, colour and size given at construction. Draw rotates the supplied graphics around the page
 * centre, then measures the string and centres it in the rotated frame. The transforms stay
 * applied to gfx after Draw returns, so later drawing on the same graphics is rotated too.
 * Disposal only sets a flag.
 */
using System;
using System.Drawing;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;
using XColor = PdfSharp.Drawing.XColor;
using XFont = PdfSharp.Drawing.XFont;
using XGraphics = PdfSharp.Drawing.XGraphics;
using XPoint = PdfSharp.Drawing.XPoint;
using XSolidBrush = PdfSharp.Drawing.XSolidBrush;
using XStringFormat = PdfSharp.Drawing.XStringFormat;
using XStringAlignment = PdfSharp.Drawing.XStringAlignment;
using XLineAlignment = PdfSharp.Drawing.XLineAlignment;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Watermark
{
    public sealed class PdfSharpWatermark : PdfSharpOverlay
    {
        public string Text { get; set; }
        public Color Color { get; set; }
        public float Size { get; set; }

        private bool _isDisposed;

        public PdfSharpWatermark(PageFilter pageFilter, string text, Color color, float size) : base(pageFilter)
        {
            PageFilter = pageFilter;
            Text = text;
            Color = color;
            Size = size;
        }

        public override void Draw(PdfSharp.Pdf.PdfPage page, XGraphics gfx)
        {
            // Set the watermark font and color.
            var font = new Font(SystemFonts.DefaultFont.FontFamily, Size, FontStyle.Bold,
                GraphicsUnit.World);
            var brush = new XSolidBrush(XColor.FromArgb(Color.A, Color.R, Color.G, Color.B));

            // Rotate the drawing around the page center along the page diagonal.
            gfx.TranslateTransform(page.Width / 2.0, page.Height / 2.0);
            // The angle follows the page diagonal; for a 612 x 792 page, atan(792/612) is about
            // 52.3 degrees, so the text is turned by about -52.3 degrees.
            gfx.RotateTransform(-Math.Atan(page.Height / (double)page.Width) * 180 / Math.PI);
            gfx.TranslateTransform(-page.Width / 2.0, -page.Height / 2.0);

            // Measure the string and offset it by half the size to center it on the page.
            var size = gfx.MeasureString(Text, font);

            // Set the watermark text.
            var format = new XStringFormat { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Near };
            // With Near alignment the point is the top-left of the text box, so subtracting half
            // the measured size places the text's centre on the page centre, which is also the
            // rotation pivot.
            gfx.DrawString(Text, font, brush,
                new XPoint((page.Width - size.Width) / 2.0, (page.Height - size.Height) / 2.0), format);
        }
        
        #region IDisposable
        
        protected sealed override void Dispose(bool safeToDispose)
        {
            // Dont dispose more than once.
            if (_isDisposed)
                return;
            
            // No resources are held, so marking the instance disposed is all this does.
            _isDisposed = true;
        }
        
        #endregion
        
    }
}
