// Stand-in helper for Aspose.Pdf (not served here): fonts for PDFsharp (TrueType files of this
// machine, e.g. Debian's fonts-dejavu-core / fonts-liberation; "Arial"/"Helvetica" map to Liberation
// Sans or DejaVu Sans) and drawing on a PDFsharp page in PDF (bottom-left) coordinates. Drawn
// stamps are wrapped in "/Artifact <</Subtype /Watermark>> BDC ... EMC" so PdfContentEditor can find
// and delete them again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace Aspose.Pdf.Internal
{
    internal sealed partial class SystemFontResolver : IFontResolver
    {
        private static readonly string[] Dirs =
        {
            "/usr/share/fonts", "/usr/local/share/fonts",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows) ?? "", "Fonts")
        };

        private static Dictionary<string, string> _files;

        private static Dictionary<string, string> Files()
        {
            if (_files != null) return _files;
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var dir in Dirs.Where(x => !string.IsNullOrEmpty(x) && Directory.Exists(x)))
            {
                try
                {
                    // Only files ending in .ttf under the listed folders are indexed. They are
                    // keyed case-insensitively by file name without extension, so a later file
                    // with the same name replaces an earlier one, and .otf or .ttc fonts are never
                    // offered. An error while enumerating a folder stops that folder's scan but
                    // keeps the files already found.
                    foreach (var f in Directory.EnumerateFiles(dir, "*.*", SearchOption.AllDirectories)
                                 .Where(f => f.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase)))
                        d[Path.GetFileNameWithoutExtension(f)] = f;
                }
                catch (Exception) { }
            }
            return _files = d;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            var fam = (familyName ?? "").Replace(" ", "");
            var candidates = new List<string>();
            string suffix = isBold && isItalic ? "BoldItalic" : isBold ? "Bold" : isItalic ? "Italic" : "Regular";
            string dvSuffix = isBold && isItalic ? "-BoldOblique" : isBold ? "-Bold" : isItalic ? "-Oblique" : "";
            candidates.Add(fam + "-" + suffix);
            if (suffix == "Regular") candidates.Add(fam);
            if (fam.Equals("Arial", StringComparison.OrdinalIgnoreCase) || fam.Equals("Helvetica", StringComparison.OrdinalIgnoreCase))
                candidates.Add("LiberationSans-" + suffix);
            if (fam.StartsWith("Times", StringComparison.OrdinalIgnoreCase)) candidates.Add("LiberationSerif-" + suffix);
            if (fam.StartsWith("Courier", StringComparison.OrdinalIgnoreCase)) candidates.Add("LiberationMono-" + suffix);
            candidates.Add("DejaVuSans" + dvSuffix);
            candidates.Add("LiberationSans-" + suffix);
            candidates.Add("DejaVuSans");
            candidates.Add("LiberationSans-Regular");
            var files = Files();
            foreach (var c in candidates)
                if (files.ContainsKey(c)) return new FontResolverInfo(c);
            // When none of the candidate names is installed, the first indexed font is used, so
            // text comes out in some other face instead of failing. Null is returned only when no
            // .ttf file was found at all.
            var any = files.Keys.FirstOrDefault();
            return any == null ? null : new FontResolverInfo(any);
        }

        public byte[] GetFont(string faceName) => Files().TryGetValue(faceName, out var f) ? File.ReadAllBytes(f) : null;

        private static readonly object Lock = new object();
        private static bool _installed;

        public static void Install()
        {
            lock (Lock)
            {
                if (_installed) return;
                _installed = true;
                try
                {
                    if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new SystemFontResolver();
                }
                catch (Exception)
                {
                    // Another component already chose the font resolver.
                }
            }
        }
    }

    internal static partial class PageDrawing
    {
        public const string StampBegin = "/Artifact <</Subtype /Watermark /Type /Pagination>> BDC";

        public static double Height(PdfPage page) => page.MediaBox.Height;
        public static double Width(PdfPage page) => page.MediaBox.Width;

        /// <summary>Draws with PDFsharp on top of the page; y of the callback is PDF (bottom-left) based
        /// when the callback converts with ToTop.</summary>
        public static void Draw(PdfPage page, Action<XGraphics> draw, bool asStamp)
        {
            SystemFontResolver.Install();
            int before = page.Contents.Elements.Count;
            using (var gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
            {
                draw(gfx);
            }
            if (!asStamp) return;
            // Wrap the newly appended content stream as a watermark artifact.
            var items = page.Contents.Elements;
            for (int i = items.Count - 1; i >= 0 && i >= before - 1; i--)
            {
                var dict = (items[i] is PdfReference r ? r.Value : items[i]) as PdfDictionary;
                if (dict?.Stream == null) continue;
                var text = Encoding.GetEncoding(28591).GetString(dict.Stream.UnfilteredValue);
                if (text.Trim().Length <= 2) continue; // the "q"/"Q" wrappers PDFsharp adds
                var wrapped = StampBegin + "\n" + text + "\nEMC\n";
                dict.Elements.Remove("/Filter");
                dict.Elements.Remove("/DecodeParms");
                dict.Stream.Value = Encoding.GetEncoding(28591).GetBytes(wrapped);
                dict.Elements.SetInteger("/Length", dict.Stream.Value.Length);
                break;
            }
        }

        public static XColor ToX(System.Drawing.Color c, double opacity = 1.0)
            => XColor.FromArgb((int)Math.Round(Math.Max(0, Math.Min(1, opacity)) * 255), c.R, c.G, c.B);

        public static XFont Font(string family, double size, Text.FontStyles style)
        {
            SystemFontResolver.Install();
            var st = XFontStyleEx.Regular;
            if ((style & Text.FontStyles.Bold) != 0) st |= XFontStyleEx.Bold;
            if ((style & Text.FontStyles.Italic) != 0) st |= XFontStyleEx.Italic;
            return new XFont(string.IsNullOrEmpty(family) ? "Arial" : family, size <= 0 ? 12 : size, st);
        }

        private static XGraphics _measure;

        public static XSize Measure(string text, XFont font)
        {
            SystemFontResolver.Install();
            if (_measure == null) _measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
            return _measure.MeasureString(text ?? "", font);
        }
    }
}
