// Stand-in for Aspose.Pdf.Text: text fragments (new text drawn with PDFsharp; found text read from the
// page's content stream), text search (TextFragmentAbsorber: exact phrase or all text in a rectangle),
// plain text extraction (TextAbsorber), fonts (FontRepository) and paragraphs (TextParagraph/TextBuilder).
// Setting Text of a found fragment blanks the old glyphs in the content stream and draws the new text
// at the same baseline. A phrase is matched on one page's glyphs in content order, with a space assumed
// at gaps and line changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aspose.Pdf.Internal;
using PdfSharp.Drawing;

namespace Aspose.Pdf.Text
{
    [Flags]
    public enum FontStyles
    {
        Regular = 0,
        Bold = 1,
        Italic = 2
    }

    public sealed partial class Font
    {
        internal Font(string name) { FontName = name; }
        public string FontName { get; }
    }

    public static partial class FontRepository
    {
        /// <summary>Any family name is accepted; the drawing maps it to a TrueType font of this machine.</summary>
        public static Font FindFont(string fontName) => new Font(string.IsNullOrWhiteSpace(fontName) ? "Arial" : fontName);
    }

    public partial class TextState
    {
        public Font Font { get; set; } = new Font("Arial");
        public float FontSize { get; set; } = 12;
        public FontStyles FontStyle { get; set; } = FontStyles.Regular;
        public Color ForegroundColor { get; set; } = Color.Black;
        public float LineSpacing { get; set; }

        internal XFont ToXFont() => PageDrawing.Font(Font?.FontName, FontSize, FontStyle);

        /// <summary>Width of the text in points with this font and size.</summary>
        public double MeasureString(string str) => PageDrawing.Measure(str ?? "", ToXFont()).Width;

        internal TextState Clone() => (TextState)MemberwiseClone();
    }

    public partial class TextFragment : BaseParagraph
    {
        private string _text;
        internal Page BoundPage;
        internal List<Glyph> Glyphs;

        public TextFragment() { _text = ""; }
        public TextFragment(string text) { _text = text ?? ""; }

        internal TextFragment(Page page, List<Glyph> glyphs)
        {
            BoundPage = page;
            Glyphs = glyphs;
            _text = string.Concat(glyphs.Select(g => g.Unicode));
            var first = glyphs[0];
            Position = new Position(first.X, first.Y);
            double h = glyphs.Max(g => g.Height);
            Rectangle = new Rectangle(glyphs.Min(g => g.X), glyphs.Min(g => g.Y) - 0.21 * h, glyphs.Max(g => g.X + g.Width), glyphs.Max(g => g.Y) + 0.79 * h);
            TextState.FontSize = (float)h;
        }

        public TextState TextState { get; } = new TextState();

        public Position Position { get; set; }

        public Rectangle Rectangle { get; private set; }

        public Page Page => BoundPage;

        /// <summary>For text found on a page, setting this replaces it on the page (old glyphs blanked, the
        /// new text drawn at the same baseline with this fragment's TextState).</summary>
        public string Text
        {
            get => _text;
            set
            {
                value = value ?? "";
                if (BoundPage != null && Glyphs != null && Glyphs.Count > 0)
                {
                    var pdfPage = BoundPage.PdfPage;
                    var fresh = PdfTextEngine.Read(pdfPage);
                    var all = fresh.Runs.SelectMany(r => r.Glyphs).ToList();
                    var toErase = new List<Glyph>();
                    foreach (var g in Glyphs)
                    {
                        var match = all.FirstOrDefault(x => x.Unicode == g.Unicode && Math.Abs(x.X - g.X) < 0.01 && Math.Abs(x.Y - g.Y) < 0.01);
                        if (match != null) toErase.Add(match);
                    }
                    if (toErase.Count > 0) PdfTextEngine.Erase(pdfPage, fresh, toErase);
                    if (value.Trim().Length > 0)
                    {
                        double h = PageDrawing.Height(pdfPage);
                        var font = TextState.ToXFont();
                        var brush = new XSolidBrush(PageDrawing.ToX(TextState.ForegroundColor.Value));
                        double x = Position?.XIndent ?? Glyphs[0].X, y = Position?.YIndent ?? Glyphs[0].Y;
                        PageDrawing.Draw(pdfPage, gfx => gfx.DrawString(value, font, brush, x, h - y, XStringFormats.BaseLineLeft), false);
                        // Bind to the glyphs just drawn, so a later change replaces them in turn.
                        var drawn = PdfTextEngine.Read(pdfPage).Runs
                            .LastOrDefault(r => Math.Abs(r.Glyphs[0].X - x) < 0.5 && Math.Abs(r.Glyphs[0].Y - y) < 0.5);
                        Glyphs = drawn?.Glyphs;
                    }
                    else Glyphs = null;
                    BoundPage.Document.Touch();
                    var w = PageDrawing.Measure(value, TextState.ToXFont()).Width;
                    if (Rectangle != null) Rectangle = new Rectangle(Rectangle.LLX, Rectangle.LLY, Rectangle.LLX + w, Rectangle.URY);
                }
                _text = value;
            }
        }

        internal override void Render(Page page)
        {
            if (Position != null) TextLayout.DrawBlock(page, Lines(_text), TextState, Position.XIndent, Position.YIndent);
            else TextLayout.Flow(page, _text, TextState);
        }

        internal static string[] Lines(string text) => (text ?? "").Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
    }

    internal static partial class TextLayout
    {
        /// <summary>Draws lines as a block whose last line sits at (x, bottomY); earlier lines go above.</summary>
        public static void DrawBlock(Page page, IList<string> lines, TextState state, double x, double bottomY, double extraSpacing = -1)
        {
            var font = state.ToXFont();
            double lineHeight = state.FontSize + (extraSpacing >= 0 ? extraSpacing : state.LineSpacing);
            double h = PageDrawing.Height(page.PdfPage);
            double descent = state.FontSize * 0.21;
            var brush = new XSolidBrush(PageDrawing.ToX(state.ForegroundColor.Value));
            PageDrawing.Draw(page.PdfPage, gfx =>
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    double baseline = bottomY + descent + (lines.Count - 1 - i) * lineHeight;
                    gfx.DrawString(lines[i], font, brush, x, h - baseline, XStringFormats.BaseLineLeft);
                }
            }, false);
        }

        /// <summary>Flows text from the top margin down, wrapping at the margins and adding pages.</summary>
        public static void Flow(Page page, string text, TextState state)
        {
            var font = state.ToXFont();
            var margin = page.PageInfo.Margin;
            double lineHeight = state.FontSize * 1.15 + state.LineSpacing;
            double maxWidth = Math.Max(10, page.PageInfo.Width - margin.Left - margin.Right);
            var lines = new List<string>();
            foreach (var para in TextFragment.Lines(text))
                lines.AddRange(Wrap(para.Replace("\t", "    "), font, maxWidth));
            var current = page;
            int idx = 0;
            while (idx < lines.Count)
            {
                double h = PageDrawing.Height(current.PdfPage);
                double y = double.IsNaN(current.FlowY) ? margin.Top : current.FlowY;
                var brush = new XSolidBrush(PageDrawing.ToX(state.ForegroundColor.Value));
                var chunk = new List<string>();
                double yy = y;
                while (idx < lines.Count && (yy + lineHeight <= h - margin.Bottom || chunk.Count == 0))
                {
                    chunk.Add(lines[idx++]);
                    yy += lineHeight;
                }
                double startY = y;
                PageDrawing.Draw(current.PdfPage, gfx =>
                {
                    double ly = startY;
                    foreach (var l in chunk)
                    {
                        gfx.DrawString(l, font, brush, margin.Left, ly + state.FontSize, XStringFormats.BaseLineLeft);
                        ly += lineHeight;
                    }
                }, false);
                current.FlowY = yy;
                if (idx < lines.Count)
                {
                    var next = current.Document.Pages.Add();
                    next.PageInfo.Margin = current.PageInfo.Margin;
                    current = next;
                }
            }
        }

        public static IEnumerable<string> Wrap(string line, XFont font, double maxWidth)
        {
            if (PageDrawing.Measure(line, font).Width <= maxWidth) { yield return line; yield break; }
            var words = line.Split(' ');
            var cur = "";
            foreach (var w in words)
            {
                var candidate = cur.Length == 0 ? w : cur + " " + w;
                if (PageDrawing.Measure(candidate, font).Width <= maxWidth || cur.Length == 0)
                {
                    if (PageDrawing.Measure(candidate, font).Width > maxWidth && cur.Length == 0)
                    {
                        // A single word wider than the line is cut by characters.
                        var part = "";
                        foreach (var ch in w)
                        {
                            if (PageDrawing.Measure(part + ch, font).Width > maxWidth && part.Length > 0) { yield return part; part = ""; }
                            part += ch;
                        }
                        cur = part;
                    }
                    else cur = candidate;
                }
                else
                {
                    yield return cur;
                    cur = w;
                }
            }
            yield return cur;
        }
    }

    public sealed partial class TextSearchOptions
    {
        public TextSearchOptions(Rectangle rectangle) { Rectangle = rectangle; LimitToPageBounds = true; }
        public TextSearchOptions(bool isRegularExpressionUsed) { IsRegularExpressionUsed = isRegularExpressionUsed; }
        public Rectangle Rectangle { get; set; }
        public bool LimitToPageBounds { get; set; }
        public bool IsRegularExpressionUsed { get; set; }
    }

    public sealed partial class TextFragmentCollection : IEnumerable<TextFragment>
    {
        private readonly List<TextFragment> _items = new List<TextFragment>();
        internal void Add(TextFragment f) => _items.Add(f);
        public int Count => _items.Count;
        /// <summary>1-based.</summary>
        public TextFragment this[int index] => _items[index - 1];
        public IEnumerator<TextFragment> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class TextFragmentAbsorber
    {
        public TextFragmentAbsorber() { }
        public TextFragmentAbsorber(string phrase) { Phrase = phrase; }

        public string Phrase { get; set; }
        public TextSearchOptions TextSearchOptions { get; set; }
        public TextFragmentCollection TextFragments { get; private set; } = new TextFragmentCollection();

        internal void Visit(Page page)
        {
            var text = PdfTextEngine.Read(page.PdfPage);
            var rect = TextSearchOptions?.Rectangle;
            bool Inside(Glyph g) => rect == null || rect.Contains(g.X + g.Width / 2, g.Y + g.Height * 0.3);

            // Characters in content order; null glyph = assumed space between distant glyphs or at a line change.
            var chars = new List<(string ch, Glyph g)>();
            Glyph prev = null;
            foreach (var g in text.Runs.SelectMany(r => r.Glyphs))
            {
                if (!Inside(g)) { prev = null; continue; }
                if (prev != null && g.Unicode != " " && chars.Count > 0 && chars[chars.Count - 1].ch != " ")
                {
                    bool newLine = Math.Abs(g.Y - prev.Y) > Math.Max(prev.Height, 1) * 0.5;
                    bool gap = g.X - (prev.X + prev.Width) > Math.Max(prev.Height, 1) * 0.15;
                    if (newLine || gap) chars.Add((" ", null));
                }
                chars.Add((g.Unicode, g));
                prev = g;
            }

            if (string.IsNullOrEmpty(Phrase))
            {
                // All text (in the rectangle), one fragment per text run.
                foreach (var grp in chars.Where(c => c.g != null).GroupBy(c => c.g.Run))
                {
                    var glyphs = grp.Select(c => c.g).ToList();
                    if (glyphs.Count > 0) TextFragments.Add(new TextFragment(page, glyphs));
                }
                return;
            }

            var s = string.Concat(chars.Select(c => c.ch));
            // Map string index -> char entry (a Unicode value may be more than one UTF-16 unit).
            var map = new List<int>();
            for (int i = 0; i < chars.Count; i++) foreach (var _ in chars[i].ch) map.Add(i);
            int pos = 0;
            // IsRegularExpressionUsed is never read, so the phrase is always matched as literal
            // text with an ordinal comparison, whereas Aspose.Pdf treats the phrase as a regular
            // expression when that option is set.
            while ((pos = s.IndexOf(Phrase, pos, StringComparison.Ordinal)) >= 0)
            {
                int first = map[pos], last = map[pos + Phrase.Length - 1];
                var glyphs = chars.Skip(first).Take(last - first + 1).Where(c => c.g != null).Select(c => c.g).ToList();
                if (glyphs.Count > 0)
                {
                    var f = new TextFragment(page, glyphs);
                    TextFragments.Add(f);
                }
                pos += Phrase.Length;
            }
        }
    }

    /// <summary>Plain text of the visited pages (lines separated by new lines).</summary>
    public partial class TextAbsorber
    {
        private readonly System.Text.StringBuilder _sb = new System.Text.StringBuilder();
        public string Text => _sb.ToString();

        internal void Visit(Page page)
        {
            var t = PdfTextEngine.Read(page.PdfPage);
            if (_sb.Length > 0) _sb.Append(Environment.NewLine);
            _sb.Append(PdfTextEngine.PlainText(t));
        }
    }

    public sealed partial class TextParagraph
    {
        internal readonly List<(TextFragment fragment, TextState state, float spacing)> Lines = new List<(TextFragment, TextState, float)>();
        public Position Position { get; set; }

        public void AppendLine(TextFragment line, TextState textState, float lineSpacing)
        {
            Lines.Add((line, (textState ?? line?.TextState ?? new TextState()).Clone(), lineSpacing));
        }

        public void AppendLine(TextFragment line) => AppendLine(line, line?.TextState, 0);

        public void AppendLine(string line) => AppendLine(new TextFragment(line));
    }

    public sealed partial class TextBuilder
    {
        private readonly Page _page;
        public TextBuilder(Page page) { _page = page ?? throw new ArgumentNullException(nameof(page)); }

        /// <summary>Draws the paragraph with its last line at Position (lower-left), earlier lines above.</summary>
        public void AppendParagraph(TextParagraph paragraph)
        {
            if (paragraph == null) throw new ArgumentNullException(nameof(paragraph));
            var pos = paragraph.Position ?? new Position(_page.PageInfo.Margin.Left, _page.PageInfo.Margin.Bottom);
            var all = new List<(string text, TextState st, float sp)>();
            foreach (var (f, st, sp) in paragraph.Lines)
                foreach (var l in TextFragment.Lines(f?.Text)) all.Add((l, st, sp));
            if (all.Count == 0) return;
            double y = pos.YIndent;
            for (int i = all.Count - 1; i >= 0; i--)
            {
                TextLayout.DrawBlock(_page, new[] { all[i].text }, all[i].st, pos.XIndent, y, all[i].sp);
                y += all[i].st.FontSize + all[i].sp;
            }
            _page.Document.Touch();
        }

        public void AppendText(TextFragment fragment) => fragment?.Render(_page);
    }
}
