/*
 * Draws a watermark string centered on a PDF page and tilted along the page diagonal. The pages it
 * applies to are selected through the PdfOverlay page filter. Text, color and size are plain
 * settable properties that are read on each Draw call.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Drawing;
using static Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers.PdfHelpers;
using XSolidBrush = PdfSharp.Drawing.XSolidBrush;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Models
{
    public sealed class Watermark : PdfOverlay, IDisposable
    {
        private bool _disposed = false;
        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        private Color color;
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
        private float size;
        public float Size
        {
            get { return size; }
            set { size = value; }
        }
        public Watermark(PageFilter pageFilter, string text, Color color, float size) : base(pageFilter)
        {
            PageFilter = pageFilter;
            Text = text;
            Size = size;
            Color = color;
        }
        public override void Draw(PdfPage page, XGraphics gfx)
        {
            // This translate, rotate, translate-back sequence rotates about the page center. The
            // transform stays on gfx after Draw returns.
            gfx.TranslateTransform(page.Width / 2, page.Height / 2);
            // The angle is the page diagonal's slope in degrees, negated so the text rises toward
            // the upper right. For a square page, atan(1) gives 45°, so the rotation is -45°.
            gfx.RotateTransform(-Math.Atan(page.Height / page.Width) * 180 / Math.PI);
            gfx.TranslateTransform(-page.Width / 2, -page.Height / 2);

            var font = new System.Drawing.Font(SystemFonts.DefaultFont.FontFamily, Size, System.Drawing.FontStyle.Bold, GraphicsUnit.World);
            var sf = new XStringFormat { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Near };
            var textSize = gfx.MeasureString(Text, font);
            var color = Color;
            var brush = new XSolidBrush(XColor.FromArgb(color.A, color.R, color.G, color.B));

            // Watermarking
            gfx.DrawString(
               Text,
               font,
               brush,
               new XPoint((page.Width - textSize.Width) / 2, (page.Height - textSize.Height) / 2),
               sf);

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
