// Stand-in for Aspose.Pdf stamps (Stamp, TextStamp, ImageStamp). A stamp is drawn on the page with
// PDFsharp as a watermark artifact (so PdfContentEditor.GetStamps/DeleteStamp find it again).
// Placement: with an alignment other than None the stamp is aligned on the page, otherwise it is put
// at XIndent/YIndent (lower-left, PDF coordinates). RotateAngle turns it about its centre.
using System;
using System.IO;
using System.Linq;
using Aspose.Pdf.Facades;
using Aspose.Pdf.Internal;
using Aspose.Pdf.Text;
using PdfSharp.Drawing;

namespace Aspose.Pdf
{
    public abstract partial class Stamp
    {
        public double XIndent { get; set; }
        public double YIndent { get; set; }
        public double RotateAngle { get; set; }
        public double Opacity { get; set; } = 1.0;
        public double Width { get; set; }
        public double Height { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.None;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.None;
        /// <summary>
        /// Background is not read anywhere in this stub, so the stamp is drawn the same way whether
        /// it is set or not, whereas Aspose.Pdf puts a background stamp behind the page's existing
        /// content.
        /// </summary>
        public bool Background { get; set; }
        /// <summary>Kept for callers; the content is never scaled to Width/Height.</summary>
        public bool Scale { get; set; }

        internal abstract XSize Size();
        internal abstract void DrawAt(XGraphics gfx, double left, double top, double width, double height);

        internal void Put(Page page)
        {
            var size = Size();
            double w = Width > 0 ? Width : size.Width, hgt = Height > 0 ? Height : size.Height;
            double pw = PageDrawing.Width(page.PdfPage), ph = PageDrawing.Height(page.PdfPage);
            double llx, lly;
            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Left: llx = 0; break;
                case HorizontalAlignment.Center: llx = (pw - w) / 2; break;
                case HorizontalAlignment.Right: llx = pw - w; break;
                default: llx = XIndent; break;
            }
            switch (VerticalAlignment)
            {
                case VerticalAlignment.Bottom: lly = 0; break;
                case VerticalAlignment.Center: lly = (ph - hgt) / 2; break;
                case VerticalAlignment.Top: lly = ph - hgt; break;
                default: lly = YIndent; break;
            }
            double cx = llx + w / 2, cyTop = ph - (lly + hgt / 2);
            PageDrawing.Draw(page.PdfPage, gfx =>
            {
                var state = gfx.Save();
                gfx.TranslateTransform(cx, cyTop);
                if (Math.Abs(RotateAngle) > 1e-9) gfx.RotateTransform(-RotateAngle);
                DrawAt(gfx, -w / 2, -hgt / 2, w, hgt);
                gfx.Restore(state);
            }, true);
        }
    }

    public sealed partial class TextStamp : Stamp
    {
        private readonly string _value;

        public TextStamp(string value) { _value = value ?? ""; }

        public TextStamp(FormattedText formattedText)
        {
            if (formattedText == null) throw new ArgumentNullException(nameof(formattedText));
            _value = string.Join("\n", formattedText.Lines);
            TextState.Font = FontRepository.FindFont(formattedText.FontName);
            TextState.FontSize = formattedText.FontSize;
            TextState.FontStyle = formattedText.Styles;
            TextState.ForegroundColor = Color.FromRgb(formattedText.Color);
        }

        public string Value => _value;

        public TextState TextState { get; } = new TextState();

        /// <summary>With a Width set, long lines are wrapped at that width.</summary>
        public bool WordWrap { get; set; }

        private string[] Lines => WordWrap && Width > 0
            ? TextFragment.Lines(_value).SelectMany(l => TextLayout.Wrap(l, TextState.ToXFont(), Width)).ToArray()
            : TextFragment.Lines(_value);

        internal override XSize Size()
        {
            var font = TextState.ToXFont();
            var lines = Lines;
            double w = lines.Max(l => PageDrawing.Measure(l, font).Width);
            return new XSize(w, lines.Length * TextState.FontSize * 1.15);
        }

        internal override void DrawAt(XGraphics gfx, double left, double top, double width, double height)
        {
            var font = TextState.ToXFont();
            var brush = new XSolidBrush(PageDrawing.ToX(TextState.ForegroundColor.Value, Opacity));
            double lineHeight = TextState.FontSize * 1.15;
            var lines = Lines;
            for (int i = 0; i < lines.Length; i++)
                gfx.DrawString(lines[i], font, brush, left, top + i * lineHeight + TextState.FontSize, XStringFormats.BaseLineLeft);
        }
    }

    public sealed partial class ImageStamp : Stamp
    {
        private readonly byte[] _data;

        public ImageStamp(Stream image)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            if (image.CanSeek) image.Position = 0;
            var ms = new MemoryStream();
            image.CopyTo(ms);
            _data = ms.ToArray();
        }

        public ImageStamp(string imageFile) { _data = File.ReadAllBytes(imageFile); }

        /// <summary>Without Width/Height the image is placed one point per pixel.</summary>
        internal override XSize Size()
        {
            using (var img = System.Drawing.Image.FromStream(new MemoryStream(_data)))
                return new XSize(img.Width, img.Height);
        }

        internal override void DrawAt(XGraphics gfx, double left, double top, double width, double height)
        {
            var data = Opacity < 1.0 ? WithOpacity(_data, Math.Max(0, Opacity)) : _data;
            gfx.DrawImage(PdfSharp.Drawing.XImage.FromStream(new MemoryStream(data)), left, top, width, height);
        }

        /// <summary>Scales the image's alpha channel (PNG result).</summary>
        private static byte[] WithOpacity(byte[] data, double opacity)
        {
            using (var src = System.Drawing.Image.FromStream(new MemoryStream(data)))
            using (var dst = new System.Drawing.Bitmap(src.Width, src.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (var g = System.Drawing.Graphics.FromImage(dst))
                using (var attrs = new System.Drawing.Imaging.ImageAttributes())
                {
                    var cm = new System.Drawing.Imaging.ColorMatrix { Matrix33 = (float)opacity };
                    attrs.SetColorMatrix(cm);
                    g.DrawImage(src, new System.Drawing.Rectangle(0, 0, src.Width, src.Height), 0, 0, src.Width, src.Height, System.Drawing.GraphicsUnit.Pixel, attrs);
                }
                var ms = new MemoryStream();
                dst.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
