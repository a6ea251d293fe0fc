// Stand-in for Aspose.Words' Paragraph, Run, Font, ParagraphFormat, Style, StyleCollection, Border,
// Range and bookmarks: in-memory model written to/read from docx by DocxIO (DocumentFormat.OpenXml).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Aspose.Words
{
    public enum ParagraphAlignment { Left = 0, Center = 1, Right = 2, Justify = 3, Distributed = 4, ArabicMediumKashida = 5, ArabicHighKashida = 7, ArabicLowKashida = 8, ThaiDistributed = 9 }
    public enum LineSpacingRule { AtLeast = 0, Exactly = 1, Multiple = 5 }
    public enum StyleType { Paragraph = 1, Character = 2, Table = 3, List = 4 }
    public enum Underline { None = 0, Single = 1, Words = 2, Double = 3, Dotted = 4 }
    public enum LineStyle { None = 0, Single = 1, Thick = 2, Double = 3, Dot = 6 }
    public enum StyleIdentifier
    {
        Normal = 0, Heading1 = 1, Heading2 = 2, Heading3 = 3, Heading4 = 4, Heading5 = 5, Heading6 = 6, Heading7 = 7, Heading8 = 8, Heading9 = 9,
        Title = 62, Subtitle = 74, Quote = 180, IntenseQuote = 181, ListParagraph = 179, NoSpacing = 157, Caption = 34, Header = 31, Footer = 32,
        DefaultParagraphFont = 65, Strong = 86, Emphasis = 87, Hyperlink = 84, TableGrid = 154, TableNormal = 105,
        User = 4094, Nil = 4095
    }

    public partial class Paragraph : CompositeNode
    {
        public Paragraph(DocumentBase doc) : base(doc) { ParagraphFormat = new ParagraphFormat(this); ParagraphBreakFont = new Font(this); }
        public override NodeType NodeType => NodeType.Paragraph;
        public ParagraphFormat ParagraphFormat { get; private set; }
        public Font ParagraphBreakFont { get; private set; }
        internal DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties RawProperties;  // as read from docx
        internal BreakType? SectionBreakAfter;
        public RunCollection Runs => new RunCollection(this);
        public Section ParentSection => (Section)GetAncestor(NodeType.Section);
        public Story ParentStory => (Story)GetAncestor(typeof(Story));
        public bool IsInCell => ParentNode is Tables.Cell;
        public bool IsEndOfSection => ParentNode is Body b && b.LastParagraph == this && b.ParentSection != null;
        public bool IsEndOfCell => ParentNode is Tables.Cell c && c.LastParagraph == this;
        public bool IsListItem => RawProperties?.NumberingProperties != null;
        public override string GetText()
        {
            var t = base.GetText();
            if (IsEndOfCell) return t + ControlChar.Cell;
            if (IsEndOfSection && ((Section)ParentNode.ParentNode).NextSibling is Section) return t + ControlChar.SectionBreak;
            return t + ControlChar.ParagraphBreak;
        }
        internal override void CloneState(Node source)
        {
            var p = (Paragraph)source;
            ParagraphFormat = p.ParagraphFormat.CloneFor(this);
            ParagraphBreakFont = p.ParagraphBreakFont.CloneFor(this);
            RawProperties = (DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties)p.RawProperties?.CloneNode(true);
        }
        public Run AppendText(string text) => AppendChild(new Run(Document, text));
    }

    public partial class Run : Node
    {
        public Run(DocumentBase doc) : this(doc, string.Empty) { }
        public Run(DocumentBase doc, string text) : base(doc) { Text = text ?? string.Empty; Font = new Font(this); }
        public override NodeType NodeType => NodeType.Run;
        public string Text { get; set; }
        public Font Font { get; private set; }
        internal DocumentFormat.OpenXml.Wordprocessing.RunProperties RawProperties;
        public Paragraph ParentParagraph => ParentNode as Paragraph;
        public override string GetText() => Text ?? string.Empty;
        internal override void CloneState(Node source)
        {
            var r = (Run)source;
            Font = r.Font.CloneFor(this);
            RawProperties = (DocumentFormat.OpenXml.Wordprocessing.RunProperties)r.RawProperties?.CloneNode(true);
        }
    }

    public partial class Border
    {
        public Color Color { get; set; } = Color.Empty;
        public double LineWidth { get; set; }
        public LineStyle LineStyle { get; set; } = LineStyle.None;
        public double DistanceFromText { get; set; }
        /// <summary>
        /// Also true for a border whose LineStyle is None but whose LineWidth is positive.
        /// Aspose.Words reports visibility from the line style alone.
        /// </summary>
        public bool IsVisible => LineStyle != LineStyle.None || LineWidth > 0;
        internal bool Changed => LineWidth > 0 || Color != Color.Empty || LineStyle != LineStyle.None;
        internal Border Clone() => (Border)MemberwiseClone();
    }

    /// <summary>Character formatting. A null value means "not set here" (inherited from the style).</summary>
    public partial class Font
    {
        internal Font(object owner) { }
        internal string _name; internal double? _size; internal bool? _bold, _italic; internal Color? _color; internal Underline? _underline;
        internal Style _style;
        public string Name { get => _name ?? _style?.Font?._name ?? "Times New Roman"; set => _name = value; }
        public double Size { get => _size ?? _style?.Font?._size ?? 12; set => _size = value; }
        public bool Bold { get => _bold ?? _style?.Font?._bold ?? false; set => _bold = value; }
        public bool Italic { get => _italic ?? _style?.Font?._italic ?? false; set => _italic = value; }
        public Color Color { get => _color ?? _style?.Font?._color ?? Color.Empty; set => _color = value; }
        /// <summary>
        /// Unlike the getters above, this one never falls back to the style's underline, so
        /// underline set on a style does not show here. Aspose.Words returns the effective value,
        /// including the style.
        /// </summary>
        public Underline Underline { get => _underline ?? Underline.None; set => _underline = value; }
        public Color HighlightColor { get; set; } = Color.Empty;
        public Border Border { get; private set; } = new Border();
        /// <summary>The character style applied (null when none).</summary>
        public Style Style { get => _style; set => _style = value; }
        /// <summary>
        /// The assigned value is ignored and the character style is cleared. Aspose.Words applies
        /// the style with that name.
        /// </summary>
        public string StyleName { get => _style?.Name ?? string.Empty; set => _style = null; }
        public StyleIdentifier StyleIdentifier => _style?.StyleIdentifier ?? StyleIdentifier.DefaultParagraphFont;
        internal Font CloneFor(object owner) { var f = (Font)MemberwiseClone(); f.Border = Border.Clone(); return f; }
        public void ClearFormatting() { _name = null; _size = null; _bold = _italic = null; _color = null; _underline = null; }
    }

    public partial class ParagraphFormat
    {
        internal ParagraphFormat(object owner) { }
        internal ParagraphAlignment? _alignment; internal Style _style;
        public ParagraphAlignment Alignment { get => _alignment ?? _style?.ParagraphFormat?._alignment ?? ParagraphAlignment.Left; set => _alignment = value; }
        /// <summary>The paragraph style applied (null when none was set).</summary>
        public Style Style { get => _style; set => _style = value; }
        public string StyleName
        {
            get => _style?.Name ?? "Normal";
            // The assigned name is dropped and the paragraph is left with no style, so the getter
            // then reports Normal. Aspose.Words applies the named style.
            set => _style = null; // resolved by name when the owner knows its document (see Paragraph/DocumentBuilder)
        }
        /// <summary>
        /// The setter does nothing, so assigning an identifier leaves the style unchanged.
        /// Aspose.Words applies the matching built-in style.
        /// </summary>
        public StyleIdentifier StyleIdentifier { get => _style?.StyleIdentifier ?? StyleIdentifier.Normal; set { } }
        public double SpaceBefore { get; set; }
        public double SpaceAfter { get; set; }
        public double LeftIndent { get; set; }
        public double RightIndent { get; set; }
        public double FirstLineIndent { get; set; }
        public bool KeepWithNext { get; set; }
        public double LineSpacing { get; set; } = 12;
        public LineSpacingRule LineSpacingRule { get; set; } = LineSpacingRule.Multiple;
        public bool PageBreakBefore { get; set; }
        internal ParagraphFormat CloneFor(object owner) => (ParagraphFormat)MemberwiseClone();
        /// <summary>
        /// Only alignment and style are reset; spacing, indents, line spacing and the other flags
        /// keep their values. Aspose.Words resets all paragraph formatting to its defaults.
        /// </summary>
        public void ClearFormatting() { _alignment = null; _style = null; }
    }

    public partial class Style
    {
        internal Style(StyleCollection owner, StyleType type, string name, string styleId)
        {
            Styles = owner; Type = type; Name = name; StyleId = styleId;
            Font = new Font(this); ParagraphFormat = new ParagraphFormat(this);
        }
        public StyleCollection Styles { get; internal set; }
        public DocumentBase Document => Styles?.Document;
        public string Name { get; set; }
        internal string StyleId;
        internal string RawXml;      // the w:style element as read, kept for round trip
        public StyleType Type { get; }
        public Font Font { get; private set; }
        public ParagraphFormat ParagraphFormat { get; private set; }
        public string BaseStyleName { get; set; } = string.Empty;
        public bool BuiltIn { get; internal set; }
        public bool IsHeading => StyleIdentifier >= StyleIdentifier.Heading1 && StyleIdentifier <= StyleIdentifier.Heading9;
        /// <summary>
        /// Worked out from Name on each read, ignoring case, so renaming a style changes its
        /// identifier. Aspose.Words keeps a built-in style's identifier when the style is renamed.
        /// </summary>
        public StyleIdentifier StyleIdentifier => StyleCollection.IdentifierOf(Name);
        /// <summary>
        /// Always empty here. Aspose.Words lists the aliases given after commas in the style name.
        /// </summary>
        public string[] Aliases => new string[0];
        public void Remove() => Styles?.RemoveStyle(this);
        internal virtual Style CloneFor(StyleCollection owner)
        {
            var s = (Style)MemberwiseClone(); s.Styles = owner;
            s.Font = Font.CloneFor(s); s.ParagraphFormat = ParagraphFormat.CloneFor(s);
            return s;
        }
    }

    /// <summary>A table style: borders, shading and cell padding besides the common style formatting.</summary>
    public partial class TableStyle : Style
    {
        internal TableStyle(StyleCollection owner, string name, string id) : base(owner, StyleType.Table, name, id) { }
        public BorderCollection Borders { get; private set; } = new BorderCollection();
        public Shading Shading { get; private set; } = new Shading();
        public double LeftPadding { get; set; } = 5.4;
        public double RightPadding { get; set; } = 5.4;
        public double TopPadding { get; set; }
        public double BottomPadding { get; set; }
        internal override Style CloneFor(StyleCollection owner)
        {
            var t = (TableStyle)base.CloneFor(owner); t.Borders = Borders.Clone(); t.Shading = Shading.Clone(); return t;
        }
    }

    public partial class BorderCollection
    {
        public LineStyle LineStyle { get; set; } = LineStyle.None;
        public Color Color { get; set; } = Color.Empty;
        public double LineWidth { get; set; }
        internal BorderCollection Clone() => (BorderCollection)MemberwiseClone();
    }

    public partial class Shading
    {
        public Color BackgroundPatternColor { get; set; } = Color.Empty;
        public Color ForegroundPatternColor { get; set; } = Color.Empty;
        internal Shading Clone() => (Shading)MemberwiseClone();
    }

    public partial class StyleCollection : IEnumerable<Style>
    {
        private readonly List<Style> _styles = new List<Style>();
        internal StyleCollection(DocumentBase doc)
        {
            Document = doc;
            _styles.Add(new Style(this, StyleType.Paragraph, "Normal", "Normal") { BuiltIn = true });
            _styles.Add(new Style(this, StyleType.Character, "Default Paragraph Font", "DefaultParagraphFont") { BuiltIn = true });
        }
        public DocumentBase Document { get; private set; }
        public int Count => _styles.Count;
        public Style this[int index] => _styles[index];
        /// <summary>Case-sensitive lookup by name (then by style id); null when absent.</summary>
        public Style this[string name] => name == null ? null : (_styles.FirstOrDefault(s => s.Name == name) ?? _styles.FirstOrDefault(s => s.StyleId == name));
        /// <summary>Built-in styles are created on first access, as Word does.</summary>
        public Style this[StyleIdentifier sti]
        {
            get
            {
                var name = NameOf(sti);
                var s = this[name] ?? _styles.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (s == null && name != null)
                {
                    var type = sti == StyleIdentifier.DefaultParagraphFont || sti == StyleIdentifier.Strong || sti == StyleIdentifier.Emphasis || sti == StyleIdentifier.Hyperlink ? StyleType.Character
                        : sti == StyleIdentifier.TableGrid || sti == StyleIdentifier.TableNormal ? StyleType.Table : StyleType.Paragraph;
                    s = type == StyleType.Table ? new TableStyle(this, name, name.Replace(" ", "")) : new Style(this, type, name, name.Replace(" ", ""));
                    s.BuiltIn = true;
                    if (sti >= StyleIdentifier.Heading1 && sti <= StyleIdentifier.Heading9) { s.Font.Bold = true; s.Font.Size = 16 - (int)sti; s.BaseStyleName = "Normal"; }
                    if (sti == StyleIdentifier.Title) { s.Font.Size = 28; }
                    _styles.Add(s);
                }
                return s;
            }
        }
        public Style Add(StyleType type, string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A style needs a name.", nameof(name));
            if (this[name] != null) throw new ArgumentException($"A style named '{name}' already exists.");
            var id = new string(name.Where(char.IsLetterOrDigit).ToArray());
            if (id.Length == 0 || _styles.Any(s => s.StyleId == id)) id = "Style" + (_styles.Count + 1);
            var st = type == StyleType.Table ? new TableStyle(this, name, id) : new Style(this, type, name, id);
            _styles.Add(st);
            return st;
        }
        public Style AddCopy(Style style)
        {
            var c = style.CloneFor(this);
            if (this[c.Name] != null) { c.Name += "_0"; c.StyleId += "_0"; }
            _styles.Add(c); return c;
        }
        internal Style AddLoaded(StyleType type, string name, string id, string rawXml)
        {
            var existing = _styles.FirstOrDefault(s => s.StyleId == id || s.Name == name);
            if (existing != null) _styles.Remove(existing);
            var st = type == StyleType.Table ? new TableStyle(this, name, id) : new Style(this, type, name, id);
            st.RawXml = rawXml; st.BuiltIn = existing?.BuiltIn ?? false;
            _styles.Add(st); return st;
        }
        internal Style ById(string id) => id == null ? null : _styles.FirstOrDefault(s => s.StyleId == id);
        internal void RemoveStyle(Style s) => _styles.Remove(s);
        internal StyleCollection CloneFor(DocumentBase doc)
        {
            var c = new StyleCollection(doc); c._styles.Clear();
            foreach (var s in _styles) c._styles.Add(s.CloneFor(c));
            return c;
        }
        /// <summary>Points the node's style references at this collection's styles (adding missing ones).</summary>
        internal void AdoptStylesOf(Node n, ImportFormatMode mode)
        {
            Style map(Style s)
            {
                if (s == null || s.Styles == this) return s;
                var mine = this[s.Name];
                if (mine != null && mode != ImportFormatMode.KeepDifferentStyles) return mine;
                if (mine != null && mine.Type == s.Type) return mine;
                return AddCopy(s);
            }
            switch (n)
            {
                case Paragraph p: p.ParagraphFormat._style = map(p.ParagraphFormat._style); p.ParagraphBreakFont._style = map(p.ParagraphBreakFont._style); break;
                case Run r: r.Font._style = map(r.Font._style); break;
                case Tables.Table t: t.StyleRef = map(t.StyleRef); break;
            }
        }
        public IEnumerator<Style> GetEnumerator() => _styles.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal static string NameOf(StyleIdentifier sti)
        {
            switch (sti)
            {
                case StyleIdentifier.Normal: return "Normal";
                case StyleIdentifier.Title: return "Title";
                case StyleIdentifier.Subtitle: return "Subtitle";
                case StyleIdentifier.Quote: return "Quote";
                case StyleIdentifier.IntenseQuote: return "Intense Quote";
                case StyleIdentifier.ListParagraph: return "List Paragraph";
                case StyleIdentifier.NoSpacing: return "No Spacing";
                case StyleIdentifier.Caption: return "Caption";
                case StyleIdentifier.Header: return "Header";
                case StyleIdentifier.Footer: return "Footer";
                case StyleIdentifier.DefaultParagraphFont: return "Default Paragraph Font";
                case StyleIdentifier.Strong: return "Strong";
                case StyleIdentifier.Emphasis: return "Emphasis";
                case StyleIdentifier.Hyperlink: return "Hyperlink";
                case StyleIdentifier.TableGrid: return "Table Grid";
                case StyleIdentifier.TableNormal: return "Normal Table";
                default:
                    if (sti >= StyleIdentifier.Heading1 && sti <= StyleIdentifier.Heading9) return "Heading " + (int)sti;
                    return null;
            }
        }
        internal static StyleIdentifier IdentifierOf(string name)
        {
            if (name == null) return StyleIdentifier.User;
            foreach (StyleIdentifier sti in Enum.GetValues(typeof(StyleIdentifier)))
                if (string.Equals(NameOf(sti), name, StringComparison.OrdinalIgnoreCase)) return sti;
            return StyleIdentifier.User;
        }
    }

    public partial class BookmarkStart : Node
    {
        public BookmarkStart(DocumentBase doc, string name) : base(doc) { Name = name; }
        public override NodeType NodeType => NodeType.BookmarkStart;
        public string Name { get; set; }
        internal string Id;
        public Bookmark Bookmark => new Bookmark(this);
    }
    public partial class BookmarkEnd : Node
    {
        public BookmarkEnd(DocumentBase doc, string name) : base(doc) { Name = name; }
        public override NodeType NodeType => NodeType.BookmarkEnd;
        public string Name { get; set; }
        internal string Id;
    }

    /// <summary>A bookmark: the nodes between a BookmarkStart and the BookmarkEnd of the same name.</summary>
    public partial class Bookmark
    {
        internal Bookmark(BookmarkStart start) { BookmarkStart = start; }
        public BookmarkStart BookmarkStart { get; }
        public BookmarkEnd BookmarkEnd => BookmarkStart.Document?.GetChildNodes(NodeType.BookmarkEnd, true).Cast<BookmarkEnd>().FirstOrDefault(e => e.Name == BookmarkStart.Name);
        public string Name { get => BookmarkStart.Name; set { var e = BookmarkEnd; BookmarkStart.Name = value; if (e != null) e.Name = value; } }
        /// <summary>Text between start and end, in document order.</summary>
        public string Text
        {
            get
            {
                var sb = new StringBuilder(); bool inside = false; var end = BookmarkEnd;
                foreach (var n in ((CompositeNode)BookmarkStart.Document).Descendants())
                {
                    if (n == BookmarkStart) { inside = true; continue; }
                    if (n == end) break;
                    if (inside && n is Paragraph && sb.Length > 0) sb.Append(ControlChar.ParagraphBreak);
                    else if (inside && !(n is CompositeNode)) sb.Append(n.GetText());
                }
                return sb.ToString();
            }
            set
            {
                var end = BookmarkEnd;
                var nodes = new List<Node>(); bool inside = false;
                foreach (var n in ((CompositeNode)BookmarkStart.Document).Descendants())
                {
                    if (n == BookmarkStart) { inside = true; continue; }
                    if (n == end) break;
                    if (inside && n is Run) nodes.Add(n);
                }
                foreach (var n in nodes) n.Remove();
                var run = new Run(BookmarkStart.Document, value ?? string.Empty);
                var firstRun = nodes.FirstOrDefault() as Run;
                if (firstRun != null) run = (Run)firstRun.Clone(false);
                run.Text = value ?? string.Empty;
                BookmarkStart.ParentNode.InsertAfter(run, BookmarkStart);
            }
        }
        public void Remove() { BookmarkEnd?.Remove(); BookmarkStart.Remove(); }
    }

    public partial class BookmarkCollection : IEnumerable<Bookmark>
    {
        private readonly Node _owner;
        internal BookmarkCollection(Node owner) { _owner = owner; }
        private List<Bookmark> Items => (_owner is CompositeNode c ? c.GetChildNodes(NodeType.BookmarkStart, true).Cast<BookmarkStart>() : Enumerable.Empty<BookmarkStart>())
            .Select(s => new Bookmark(s)).ToList();
        public int Count => Items.Count;
        public Bookmark this[int index] => Items[index];
        public Bookmark this[string name] => Items.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
        public void Remove(string name) => this[name]?.Remove();
        public void Remove(Bookmark b) => b?.Remove();
        public void Clear() { foreach (var b in Items) b.Remove(); }
        public IEnumerator<Bookmark> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The text of a node's subtree, with find/replace (see Replacing/Replacer.cs).</summary>
    public partial class Range
    {
        private readonly Node _node;
        internal Range(Node node) { _node = node; }
        public string Text => _node.GetText();
        public BookmarkCollection Bookmarks => new BookmarkCollection(_node);
        public int Replace(string pattern, string replacement) => Replace(pattern, replacement, new Replacing.FindReplaceOptions());
        public int Replace(string pattern, string replacement, Replacing.FindReplaceOptions options)
            => Replacing.Replacer.Run(_node, pattern, null, replacement, options ?? new Replacing.FindReplaceOptions());
        public int Replace(System.Text.RegularExpressions.Regex pattern, string replacement) => Replace(pattern, replacement, new Replacing.FindReplaceOptions());
        public int Replace(System.Text.RegularExpressions.Regex pattern, string replacement, Replacing.FindReplaceOptions options)
            => Replacing.Replacer.Run(_node, null, pattern, replacement, options ?? new Replacing.FindReplaceOptions());
        public void Delete()
        {
            // Only runs are removed; paragraphs, tables, bookmarks and all other nodes stay.
            // Aspose.Words deletes all characters of the range.
            if (_node is CompositeNode c) foreach (var r in c.GetChildNodes(NodeType.Run, true).ToArray()) r.Remove();
        }
    }
}
