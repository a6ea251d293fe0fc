// Stand-in for Aspose.Html's converters, save options, stream providers and SVGDocument. HTML is turned
// into text blocks (paragraphs, table rows) and drawn with System.Drawing (images) or handed on to the
// Aspose.Words stand-in (PDF, DOCX); SVG is rendered by the Svg package.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using HtmlAgilityPack;
using Aspose.Html.Dom.Svg;
using Aspose.Html.IO;
using Aspose.Html.Rendering;
using Aspose.Html.Rendering.Image;
using Aspose.Html.Saving;

namespace Aspose.Html.IO
{
    public interface ICreateStreamProvider : IDisposable
    {
        Stream GetStream(string name, string extension);
        Stream GetStream(string name, string extension, int page);
        void ReleaseStream(Stream stream);
    }
}

namespace Aspose.Html.Rendering
{
    [Flags]
    public enum PageLayoutOptions { None = 0, FitToContentWidth = 1, FitToWidestContentWidth = 2, FitToContentHeight = 4, ScaleToPageWidth = 8, ScaleToPageHeight = 16 }

    public partial class Size { public Size(float width, float height) { Width = width; Height = height; } public float Width { get; set; } public float Height { get; set; } }

    public partial class Page
    {
        public Page() { }
        public Page(Size size) { Size = size; }
        public Size Size { get; set; } = new Size(595, 842);
    }

    public partial class PageSetup
    {
        public PageLayoutOptions PageLayoutOptions { get; set; }
        public Page AnyPage { get; set; } = new Page();
    }
}

namespace Aspose.Html.Rendering.Image
{
    public enum ImageFormat { Png, Jpeg, Bmp, Gif, Tiff, Webp }
}

namespace Aspose.Html.Saving
{
    public abstract partial class RenderingOptions
    {
        public PageSetup PageSetup { get; set; } = new PageSetup();
        public Color BackgroundColor { get; set; } = Color.White;
    }
    public partial class ImageSaveOptions : RenderingOptions
    {
        public ImageSaveOptions() { }
        public ImageSaveOptions(ImageFormat format) { Format = format; }
        public ImageFormat Format { get; set; } = ImageFormat.Png;
        public float HorizontalResolution { get; set; } = 96;
        public float VerticalResolution { get; set; } = 96;
    }
    public partial class PdfSaveOptions : RenderingOptions { }
    public partial class DocSaveOptions : RenderingOptions { }
}

namespace Aspose.Html.Dom.Svg
{
    public partial class SVGDocument : IDisposable
    {
        internal readonly global::Svg.SvgDocument Native;
        public SVGDocument(Stream stream, string baseUri) { Native = global::Svg.SvgDocument.Open<global::Svg.SvgDocument>(stream); }
        public SVGDocument(string content, string baseUri)
        {
            using (var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content ?? ""))) Native = global::Svg.SvgDocument.Open<global::Svg.SvgDocument>(ms);
        }
        public void Dispose() { }
    }
}

namespace Aspose.Html.Converters
{
    public static partial class Converter
    {
        // ---- images
        public static void ConvertHTML(HTMLDocument document, ImageSaveOptions options, ICreateStreamProvider provider)
        {
            // The bitmap holds only the document's flattened text lines, not its CSS, images or
            // layout, and it goes to page 1 of the provider as a single image; Aspose.Html renders
            // the laid-out page and writes one image per page.
            var bmp = HtmlText.Draw(document, options ?? new ImageSaveOptions());
            using (bmp) WriteImage(bmp, options, provider.GetStream("document", Ext(options), 1));
        }
        public static void ConvertHTML(HTMLDocument document, ImageSaveOptions options, string outputPath)
        {
            using (var bmp = HtmlText.Draw(document, options ?? new ImageSaveOptions()))
            using (var fs = File.Create(outputPath)) WriteImage(bmp, options, fs);
        }
        public static void ConvertHTML(string content, string baseUri, ImageSaveOptions options, string outputPath)
        { using (var d = new HTMLDocument(content, baseUri)) ConvertHTML(d, options, outputPath); }

        public static void ConvertSVG(SVGDocument document, ImageSaveOptions options, ICreateStreamProvider provider)
        {
            // Only Format is taken from options here, and the Svg package draws at the document's
            // own size; Aspose.Html applies the options' page setup and background colour.
            using (var bmp = document.Native.Draw()) WriteImage(bmp, options, provider.GetStream("document", Ext(options), 1));
        }
        public static void ConvertSVG(SVGDocument document, ImageSaveOptions options, string outputPath)
        {
            using (var bmp = document.Native.Draw()) using (var fs = File.Create(outputPath)) WriteImage(bmp, options, fs);
        }

        // ---- PDF / DOCX, handed on to the Aspose.Words stand-in
        public static void ConvertHTML(HTMLDocument document, PdfSaveOptions options, string outputPath) => HtmlText.ToWords(document).Save(outputPath, Aspose.Words.SaveFormat.Pdf);
        public static void ConvertHTML(HTMLDocument document, PdfSaveOptions options, ICreateStreamProvider provider) => HtmlText.ToWords(document).Save(provider.GetStream("document", ".pdf", 1), Aspose.Words.SaveFormat.Pdf);
        public static void ConvertHTML(HTMLDocument document, DocSaveOptions options, string outputPath) => HtmlText.ToWords(document).Save(outputPath, Aspose.Words.SaveFormat.Docx);
        public static void ConvertHTML(HTMLDocument document, DocSaveOptions options, ICreateStreamProvider provider) => HtmlText.ToWords(document).Save(provider.GetStream("document", ".docx", 1), Aspose.Words.SaveFormat.Docx);
        public static void ConvertHTML(string content, string baseUri, PdfSaveOptions options, string outputPath) { using (var d = new HTMLDocument(content, baseUri)) ConvertHTML(d, options, outputPath); }

        private static string Ext(ImageSaveOptions o) => "." + (o?.Format ?? ImageFormat.Png).ToString().ToLowerInvariant();
        private static void WriteImage(Bitmap bmp, ImageSaveOptions options, Stream s)
        {
            var f = options?.Format ?? ImageFormat.Png;
            // Webp has no branch here and is written as PNG, while Aspose.Html writes real WebP.
            var gf = f == ImageFormat.Bmp ? System.Drawing.Imaging.ImageFormat.Bmp : f == ImageFormat.Jpeg ? System.Drawing.Imaging.ImageFormat.Jpeg
                : f == ImageFormat.Gif ? System.Drawing.Imaging.ImageFormat.Gif : f == ImageFormat.Tiff ? System.Drawing.Imaging.ImageFormat.Tiff : System.Drawing.Imaging.ImageFormat.Png;
            bmp.Save(s, gf);
            if (s.CanSeek) s.Position = 0;
        }
    }

    /// <summary>Flattens HTML into text blocks: block elements start new lines, table cells are joined by tabs.</summary>
    internal static partial class HtmlText
    {
        private static readonly HashSet<string> Blocks = new HashSet<string> { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "tr", "table", "br", "section", "article", "header", "footer", "ul", "ol", "pre", "blockquote", "hr" };
        internal partial class Line { public string Text = ""; public bool Bold; public float Scale = 1; }

        public static List<Line> Lines(HTMLDocument doc)
        {
            var lines = new List<Line> { new Line() };
            var body = doc.Native.DocumentNode.SelectSingleNode("//body") ?? doc.Native.DocumentNode;
            Walk(body, lines, false, 1);
            return lines.Where(l => l.Text.Trim().Length > 0).ToList();
        }
        private static void Walk(HtmlNode n, List<Line> lines, bool bold, float scale)
        {
            foreach (var c in n.ChildNodes)
            {
                if (c.NodeType == HtmlNodeType.Text)
                {
                    var t = System.Text.RegularExpressions.Regex.Replace(HtmlEntity.DeEntitize(c.InnerText), "\\s+", " ");
                    var cur = lines[lines.Count - 1];
                    if (cur.Text.Length == 0) t = t.TrimStart();
                    cur.Text += t; cur.Bold |= bold; cur.Scale = Math.Max(cur.Scale, scale);
                    continue;
                }
                if (c.NodeType != HtmlNodeType.Element) continue;
                var name = c.Name.ToLowerInvariant();
                if (name == "style" || name == "script" || name == "head" || name == "title") continue;
                bool block = Blocks.Contains(name);
                if (block && lines[lines.Count - 1].Text.Length > 0) lines.Add(new Line());
                if ((name == "td" || name == "th") && c.PreviousSibling != null && lines[lines.Count - 1].Text.Length > 0) lines[lines.Count - 1].Text += "\t";
                bool b = bold || name == "b" || name == "strong" || name == "th" || name.Length == 2 && name[0] == 'h' && char.IsDigit(name[1]);
                // Only hN tags change the size, by 1 + (7 − N) × 0.15: h1 gives 1.9 × 12 = 22.8 pt
                // and h6 gives 1.15 × 12 = 13.8 pt; no CSS font sizes are read.
                float sc = name.Length == 2 && name[0] == 'h' && char.IsDigit(name[1]) ? 1 + (7 - (name[1] - '0')) * 0.15f : scale;
                Walk(c, lines, b, sc);
                if (block && lines[lines.Count - 1].Text.Length > 0) lines.Add(new Line());
            }
        }

        public static Bitmap Draw(HTMLDocument doc, ImageSaveOptions options)
        {
            var lines = Lines(doc);
            float basePt = 12;
            var fit = options.PageSetup.PageLayoutOptions;
            using (var probe = new Bitmap(1, 1))
            using (var g0 = Graphics.FromImage(probe))
            {
                var fonts = lines.Select(l => new Font(FontFamily.GenericSansSerif, basePt * l.Scale, l.Bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point)).ToList();
                var sizes = lines.Select((l, i) => g0.MeasureString(l.Text.Replace("\t", "    "), fonts[i])).ToList();
                float pad = 4;
                int w = (int)Math.Ceiling(sizes.Select(s => s.Width).DefaultIfEmpty(1).Max() + 2 * pad);
                int h = (int)Math.Ceiling(sizes.Select(s => s.Height).Sum() + 2 * pad);
                var page = options.PageSetup.AnyPage?.Size;
                // With the default 595 × 842 page at 96 dpi the bitmap is 793 × 1122 pixels (595 ×
                // 96 / 72 = 793.3, truncated), and text below that height is cut off rather than
                // moved to a further page.
                if (!fit.HasFlag(PageLayoutOptions.FitToContentWidth) && !fit.HasFlag(PageLayoutOptions.FitToWidestContentWidth) && page != null) w = (int)(page.Width * options.HorizontalResolution / 72);
                if (!fit.HasFlag(PageLayoutOptions.FitToContentHeight) && page != null) h = (int)(page.Height * options.VerticalResolution / 72);
                var bmp = new Bitmap(Math.Max(1, w), Math.Max(1, h));
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(options.BackgroundColor);
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    float y = pad;
                    for (int i = 0; i < lines.Count; i++) { g.DrawString(lines[i].Text.Replace("\t", "    "), fonts[i], Brushes.Black, pad, y); y += sizes[i].Height; }
                }
                foreach (var f in fonts) f.Dispose();
                return bmp;
            }
        }

        public static Aspose.Words.Document ToWords(HTMLDocument doc)
        {
            var wd = new Aspose.Words.Document();
            var b = new Aspose.Words.DocumentBuilder(wd);
            b.MoveToDocumentEnd();
            var lines = Lines(doc);
            for (int i = 0; i < lines.Count; i++)
            {
                b.Font.Bold = lines[i].Bold; b.Font.Size = 12 * lines[i].Scale;
                if (i < lines.Count - 1) b.Writeln(lines[i].Text); else b.Write(lines[i].Text);
            }
            return wd;
        }
    }
}
