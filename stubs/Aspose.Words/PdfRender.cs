// Stand-in for Aspose.Words' page layout and PDF rendering: a simple flow layout (text lines, explicit page
// breaks, new-page sections) shared by PageCount/LayoutCollector/GetPageInfo, drawn to PDF with PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Aspose.Words.Layout
{
    internal partial class LaidLine { public string Text; public double Size; public bool Bold; public bool Italic; public double X; public double Y; public ParagraphAlignment Align; public double Width; }
    internal partial class LaidPage { public Section Section; public int IndexInSection; public double Width, Height, Left, Right, Top, Bottom; public List<LaidLine> Lines = new List<LaidLine>(); public List<(Drawing.Shape shape, double x, double y)> Images = new List<(Drawing.Shape, double, double)>(); }

    internal partial class DocumentLayout
    {
        public List<LaidPage> Pages = new List<LaidPage>();
        private readonly Dictionary<Node, (int start, int end)> _spans = new Dictionary<Node, (int, int)>();
        private LaidPage _page; private double _y; private PageSetup _ps; private Section _section; private int _inSection;

        public static DocumentLayout Build(Document doc)
        {
            var l = new DocumentLayout();
            foreach (Section s in doc.Sections)
            {
                l._ps = s.PageSetup; l._section = s; l._inSection = 0;
                // Only Continuous keeps the current page, and every other SectionStart begins
                // exactly one new page, so OddPage and EvenPage never add the blank page that
                // Aspose.Words inserts to reach the required page parity.
                if (l._page == null || s.PageSetup.SectionStart != SectionStart.Continuous) l.NewPage();
                int sStart = l.Pages.Count - 1;
                if (s.Body != null) l.Blocks(s.Body);
                l.Mark(s, sStart);
            }
            if (l.Pages.Count == 0) { l._ps = new PageSetup(); l.NewPage(); }
            return l;
        }

        private void NewPage()
        {
            _page = new LaidPage { Section = _section, IndexInSection = _inSection++, Width = _ps.PageWidth, Height = _ps.PageHeight, Left = _ps.LeftMargin, Right = _ps.RightMargin, Top = _ps.TopMargin, Bottom = _ps.BottomMargin };
            Pages.Add(_page); _y = _page.Top;
        }
        private void Mark(Node n, int start) { _spans[n] = (start, Pages.Count - 1); }

        private void Blocks(CompositeNode story)
        {
            foreach (var b in story.Children)
            {
                int start = Pages.Count - 1;
                if (b is Paragraph p) Para(p, _page.Left, _page.Width - _page.Right);
                else if (b is Tables.Table t)
                {
                    foreach (Tables.Row r in t.Rows)
                    {
                        int rs = Pages.Count - 1;
                        var cells = r.Cells.ToArray();
                        double left = _page.Left, avail = _page.Width - _page.Left - _page.Right;
                        double w = cells.Length == 0 ? avail : avail / cells.Length;
                        double y0 = _y, maxY = _y; int page0 = Pages.Count;
                        for (int i = 0; i < cells.Length; i++)
                        {
                            if (Pages.Count != page0) { /* a cell overflowed: continue on the new page */ y0 = _y; page0 = Pages.Count; }
                            _y = y0;
                            int cs = Pages.Count - 1;
                            foreach (var cp in cells[i].Children.OfType<Paragraph>()) Para(cp, left + i * w + 2, left + (i + 1) * w - 2);
                            Mark(cells[i], cs);
                            maxY = Math.Max(maxY, _y);
                        }
                        _y = maxY + 2;
                        Mark(r, rs);
                    }
                }
                Mark(b, start);
            }
        }

        private void Para(Paragraph p, double left, double right)
        {
            int start = Pages.Count - 1;
            double size = p.Runs.ToArray().Select(r => r.Font.Size).DefaultIfEmpty(p.ParagraphBreakFont.Size).Max();
            bool bold = p.Runs.ToArray().Any(r => r.Font.Bold) && p.Runs.ToArray().All(r => r.Font.Bold || string.IsNullOrWhiteSpace(r.Text));
            // Line height and wrap width are estimated from the largest run size, at 1.2 times the
            // size per line and half the size per character, instead of being measured from glyphs
            // as in the Aspose.Words layout, so page counts can differ; for example, 12 pt text in
            // a 468 pt column wraps at 468 / 6 = 78 characters.
            double lineH = size * 1.2, maxChars = Math.Max(1, (right - left) / (size * 0.5));
            if (p.ParagraphFormat.PageBreakBefore && _y > _page.Top) NewPage();
            var segments = new List<string> { "" };
            foreach (var n in p.Children)
            {
                if (n is Run r)
                {
                    int st = Pages.Count - 1;
                    foreach (var ch in r.Text ?? "")
                    {
                        if (ch == '\f') { Emit(segments, p, size, bold, left, right, lineH, maxChars); segments = new List<string> { "" }; NewPage(); }
                        else if (ch == '\v' || ch == '\n') segments.Add("");
                        else segments[segments.Count - 1] += ch == '\t' ? "    " : ch.ToString();
                    }
                    Mark(r, st);
                }
                else if (n is Drawing.Shape sh && sh.ImageData.HasImage && sh.IsInline)
                {
                    Emit(segments, p, size, bold, left, right, lineH, maxChars); segments = new List<string> { "" };
                    if (_y + sh.Height > _page.Height - _page.Bottom && _y > _page.Top) NewPage();
                    _page.Images.Add((sh, left, _y)); _y += sh.Height; Mark(sh, Pages.Count - 1);
                }
                else if (n is Drawing.Shape fsh && fsh.ImageData.HasImage) { _page.Images.Add((fsh, _page.Left + fsh.Left, fsh.RelativeVerticalPosition == Drawing.RelativeVerticalPosition.Page ? fsh.Top : _y + fsh.Top)); Mark(fsh, Pages.Count - 1); }
                else Mark(n, Pages.Count - 1);
            }
            Emit(segments, p, size, bold, left, right, lineH, maxChars);
            _y += p.ParagraphFormat.SpaceAfter;
            Mark(p, start);
        }

        private void Emit(List<string> segments, Paragraph p, double size, bool bold, double left, double right, double lineH, double maxChars)
        {
            foreach (var seg in segments)
                foreach (var line in Wrap(seg, (int)maxChars))
                {
                    if (_y + lineH > _page.Height - _page.Bottom && _y > _page.Top) NewPage();
                    _page.Lines.Add(new LaidLine { Text = line, Size = size, Bold = bold, X = left, Y = _y, Width = right - left, Align = p.ParagraphFormat.Alignment });
                    _y += lineH;
                }
        }

        private static IEnumerable<string> Wrap(string text, int max)
        {
            if (text.Length <= max) { yield return text; yield break; }
            var words = text.Split(' '); var cur = "";
            foreach (var w in words)
            {
                var cand = cur.Length == 0 ? w : cur + " " + w;
                if (cand.Length > max && cur.Length > 0) { yield return cur; cur = w; }
                else cur = cand;
                while (cur.Length > max) { yield return cur.Substring(0, max); cur = cur.Substring(max); }
            }
            yield return cur;
        }

        public int StartPageOf(Node n) { var x = Find(n); return x.start; }
        public int EndPageOf(Node n) { var x = Find(n); return x.end; }
        private (int start, int end) Find(Node n)
        {
            if (_spans.TryGetValue(n, out var s)) return s;
            for (var src = n.CloneSource; src != null; src = src.CloneSource) if (_spans.TryGetValue(src, out s)) return s;
            for (var p = n.ParentNode; p != null; p = p.ParentNode) if (_spans.TryGetValue(p, out s)) return s;   // headers/footers etc.: first page of their section
            // A node found neither directly, nor through its clone sources, nor through an
            // ancestor gives (0, 0), which LayoutCollector turns into page 1; the Aspose.Words
            // collector returns 0 for a node it cannot map to a page.
            return (0, 0);
        }
    }
}

namespace Aspose.Words
{
    internal static partial class PdfRender
    {
        /// <summary>
        /// Unlike Aspose.Words, which renders the document's formatting, this stub draws body lines
        /// in black in one font family, bold or regular but never italic, plus header and footer
        /// text and pictures; it draws no table borders or shading and no shapes other than
        /// pictures.
        /// </summary>
        public static void Save(Document doc, Stream stream, Saving.PdfSaveOptions options)
        {
            FontSetup.Ensure();
            var layout = Layout.DocumentLayout.Build(doc);
            var pdf = new PdfDocument();
            pdf.Info.Title = doc.BuiltInDocumentProperties.Title ?? string.Empty;
            var wanted = options?.PageSet?.Pages;
            for (int i = 0; i < layout.Pages.Count; i++)
            {
                if (wanted != null && wanted.Length > 0 && !wanted.Contains(i)) continue;
                var lp = layout.Pages[i];
                var page = pdf.AddPage();
                page.Width = XUnit.FromPoint(lp.Width); page.Height = XUnit.FromPoint(lp.Height);
                using (var g = XGraphics.FromPdfPage(page))
                {
                    foreach (var l in lp.Lines)
                    {
                        if (string.IsNullOrEmpty(l.Text)) continue;
                        var font = new XFont(FontSetup.Family, l.Size, l.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
                        double x = l.X;
                        if (l.Align == ParagraphAlignment.Center || l.Align == ParagraphAlignment.Right)
                        {
                            var w = g.MeasureString(l.Text, font).Width;
                            x = l.Align == ParagraphAlignment.Center ? l.X + (l.Width - w) / 2 : l.X + l.Width - w;
                        }
                        g.DrawString(l.Text, font, XBrushes.Black, new XPoint(x, l.Y + l.Size));
                    }
                    DrawHeaderFooter(g, lp, i, true);
                    DrawHeaderFooter(g, lp, i, false);
                    foreach (var (shape, x, y) in lp.Images)
                    {
                        try
                        {
                            using (var img = XImage.FromStream(new MemoryStream(shape.ImageData.Bytes)))
                                g.DrawImage(img, x, y, shape.Width, shape.Height);
                        }
                        catch (Exception) { /* a picture format PDFsharp cannot read is left out */ }
                    }
                }
            }
            if (pdf.PageCount == 0) pdf.AddPage();
            pdf.Save(stream, false);
        }

        /// <summary>Draws the header (top) or footer (bottom) text that applies to the page, one line per paragraph.</summary>
        private static void DrawHeaderFooter(XGraphics g, Layout.LaidPage lp, int pageIndex, bool header)
        {
            var s = lp.Section; if (s == null) return;
            var ps = s.PageSetup;
            HeaderFooterType first = header ? HeaderFooterType.HeaderFirst : HeaderFooterType.FooterFirst;
            HeaderFooterType even = header ? HeaderFooterType.HeaderEven : HeaderFooterType.FooterEven;
            HeaderFooterType primary = header ? HeaderFooterType.HeaderPrimary : HeaderFooterType.FooterPrimary;
            HeaderFooter hf = null;
            if (lp.IndexInSection == 0 && ps.DifferentFirstPageHeaderFooter) hf = s.HeadersFooters[first];
            else if (ps.OddAndEvenPagesHeaderFooter && (pageIndex + 1) % 2 == 0) hf = s.HeadersFooters[even];
            else hf = s.HeadersFooters[primary];
            if (hf == null) return;
            var lines = hf.Paragraphs.ToArray().Select(p => new { Text = string.Concat(p.Runs.ToArray().Select(r => r.Text)).Replace("\t", "    "), Size = p.Runs.ToArray().Select(r => r.Font.Size).DefaultIfEmpty(10).Max(), Align = p.ParagraphFormat.Alignment })
                .Where(l => l.Text.Trim().Length > 0).ToList();
            double y = header ? ps.HeaderDistance : lp.Height - ps.FooterDistance - lines.Sum(l => l.Size * 1.2);
            foreach (var l in lines)
            {
                var font = new XFont(FontSetup.Family, l.Size, XFontStyleEx.Regular);
                double width = lp.Width - lp.Left - lp.Right, x = lp.Left;
                var w = g.MeasureString(l.Text, font).Width;
                if (l.Align == ParagraphAlignment.Center) x += (width - w) / 2; else if (l.Align == ParagraphAlignment.Right) x += width - w;
                g.DrawString(l.Text, font, XBrushes.Black, new XPoint(x, y + l.Size));
                y += l.Size * 1.2;
            }
        }
    }

    /// <summary>PDFsharp needs a font resolver on Linux/Mono: DejaVu Sans from the system fonts.</summary>
    internal static partial class FontSetup
    {
        public const string Family = "DejaVu Sans";
        private static readonly object Lock = new object();
        public static void Ensure()
        {
            lock (Lock)
            {
                if (GlobalFontSettings.FontResolver != null) return;
                try { GlobalFontSettings.FontResolver = new SystemFontResolver(); } catch (InvalidOperationException) { }
            }
        }
    }

    internal partial class SystemFontResolver : IFontResolver
    {
        private static readonly string[] Dirs = { "/usr/share/fonts", "/usr/local/share/fonts", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) };
        private static string FindFile(string name)
        {
            foreach (var d in Dirs.Where(d => !string.IsNullOrEmpty(d) && Directory.Exists(d)))
            {
                var f = Directory.EnumerateFiles(d, name, SearchOption.AllDirectories).FirstOrDefault();
                if (f != null) return f;
            }
            return null;
        }
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans");
        public byte[] GetFont(string faceName)
        {
            var f = FindFile(faceName + ".ttf") ?? FindFile("DejaVuSans.ttf") ?? FindFile("arial.ttf") ?? FindFile("LiberationSans-Regular.ttf");
            if (f == null) throw new FileNotFoundException("No TrueType font found for PDF output (install fonts-dejavu-core).");
            return File.ReadAllBytes(f);
        }
    }
}
