// Stand-in for Aspose.Words.DocumentBuilder (and ConvertUtil): a cursor over the in-memory model that
// inserts text, breaks, pictures, shapes and whole documents.
using System;
using System.IO;
using System.Linq;
using Aspose.Words.Drawing;

namespace Aspose.Words
{
    public partial class DocumentBuilder
    {
        private Paragraph _para;     // paragraph holding the cursor
        private Node _before;        // inline node the cursor stands before; null = end of paragraph

        public DocumentBuilder() : this(new Document()) { }
        public DocumentBuilder(Document doc)
        {
            Document = doc ?? throw new ArgumentNullException(nameof(doc));
            MoveToDocumentStart();
        }
        public Document Document { get; set; }
        public Font Font { get; } = new Font(null);
        /// <summary>
        /// This ParagraphFormat is not tied to the paragraph at the cursor in this builder, so
        /// setting its properties does not format inserted paragraphs. In Aspose.Words the
        /// builder's ParagraphFormat formats the current paragraph.
        /// </summary>
        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat(null);
        public Node CurrentNode => _before;
        public Paragraph CurrentParagraph => _para;
        public Story CurrentStory => _para?.ParentStory;
        public Section CurrentSection => _para?.ParentSection ?? Document.FirstSection;
        public bool IsAtStartOfParagraph => _para != null && (_before == null ? !_para.HasChildNodes : _para.FirstChild == _before);
        public bool IsAtEndOfParagraph => _before == null;

        private Paragraph EnsureParagraph(Story story, bool last)
        {
            var p = last ? story.LastParagraph : story.FirstParagraph;
            if (p == null) p = story.AppendChild(new Paragraph(Document));
            return p;
        }
        private Body EnsureBody(Section s)
        {
            if (s.Body == null) s.AppendChild(new Body(Document));
            return s.Body;
        }
        private Section EnsureSection(bool last)
        {
            var s = last ? Document.LastSection : Document.FirstSection;
            if (s == null) s = Document.AppendChild(new Section(Document));
            return s;
        }

        public void MoveToDocumentStart() { _para = EnsureParagraph(EnsureBody(EnsureSection(false)), false); _before = _para.FirstChild; }
        public void MoveToDocumentEnd() { _para = EnsureParagraph(EnsureBody(EnsureSection(true)), true); _before = null; }
        public void MoveToSection(int sectionIndex) { var s = Document.Sections[sectionIndex]; _para = EnsureParagraph(EnsureBody(s), false); _before = _para.FirstChild; }
        /// <summary>Moves into the header/footer of the current section, creating it when missing.</summary>
        public void MoveToHeaderFooter(HeaderFooterType headerFooterType)
        {
            var sect = CurrentSection ?? EnsureSection(false);
            var hf = sect.HeadersFooters[headerFooterType];
            if (hf == null) { hf = new HeaderFooter(Document, headerFooterType); sect.AppendChild(hf); }
            _para = EnsureParagraph(hf, false); _before = _para.FirstChild;
        }
        /// <summary>Inline node: the cursor stands before it. Paragraph: end of the paragraph.</summary>
        public void MoveTo(Node node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            if (node is Paragraph p) { _para = p; _before = null; return; }
            if (node is Story st) { _para = EnsureParagraph(st, true); _before = null; return; }
            if (node.ParentNode is Paragraph pp) { _para = pp; _before = node; return; }
            throw new ArgumentException("The node is neither a paragraph nor inside one.");
        }
        public void MoveToParagraph(int paragraphIndex, int characterIndex)
        {
            var ps = (CurrentStory ?? Document.FirstSection.Body).Paragraphs;
            // Only characterIndex 0 is honoured: any other value, including a position inside the
            // text, puts the cursor at the end of the paragraph. Aspose.Words moves the cursor to
            // that character and uses -1 for the end.
            _para = ps[paragraphIndex]; _before = characterIndex == 0 ? _para.FirstChild : null;
        }
        public bool MoveToBookmark(string bookmarkName) => MoveToBookmark(bookmarkName, true, true);
        public bool MoveToBookmark(string bookmarkName, bool isStart, bool isAfter)
        {
            var bm = Document.Range.Bookmarks[bookmarkName];
            if (bm == null) return false;
            Node n = isStart ? (Node)bm.BookmarkStart : bm.BookmarkEnd;
            if (n == null) return false;
            if (n.ParentNode is Paragraph p)
            {
                _para = p; _before = isAfter ? n.NextSibling : n;
                return true;
            }
            return false;
        }

        private T InsertInline<T>(T node) where T : Node
        {
            if (_before != null && _before.ParentNode == _para) _para.InsertBefore(node, _before);
            else { _para.AppendChild(node); _before = null; }
            return node;
        }
        private Run NewRun(string text)
        {
            var r = new Run(Document, text);
            r.Font._name = Font._name; r.Font._size = Font._size; r.Font._bold = Font._bold; r.Font._italic = Font._italic;
            r.Font._color = Font._color; r.Font._underline = Font._underline; r.Font._style = Font._style;
            return r;
        }

        public void Write(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            var parts = text.Replace("\r\n", "\r").Split('\r');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0) InsertParagraph();
                if (parts[i].Length > 0) InsertInline(NewRun(parts[i]));
            }
        }
        public void Writeln(string text) { Write(text); InsertParagraph(); }
        public void Writeln() => InsertParagraph();

        /// <summary>Splits the paragraph at the cursor; the cursor moves to the start of the new paragraph.</summary>
        public Paragraph InsertParagraph()
        {
            var newPara = (Paragraph)_para.Clone(false);
            var move = _before == null ? new Node[0] : _para.Children.SkipWhile(c => c != _before).ToArray();
            _para.ParentNode.InsertAfter(newPara, _para);
            foreach (var n in move) newPara.AppendChild(n);
            var old = _para;
            _para = newPara; _before = newPara.FirstChild;
            return old;
        }

        public void InsertBreak(BreakType breakType)
        {
            switch (breakType)
            {
                case BreakType.ParagraphBreak: InsertParagraph(); break;
                case BreakType.LineBreak: InsertInline(NewRun(ControlChar.LineBreak)); break;
                case BreakType.PageBreak: InsertInline(NewRun(ControlChar.PageBreak)); break;
                case BreakType.ColumnBreak: InsertInline(NewRun("\u000e")); break;
                default:
                    // Section break: the rest of the section moves into a new section after this one.
                    if (!(_para.ParentNode is Body body)) throw new InvalidOperationException("Section breaks can only be inserted into the main text.");
                    InsertParagraph();
                    var sect = body.ParentSection;
                    var newSect = (Section)sect.Clone(false);
                    newSect.PageSetup.SectionStart = breakType == BreakType.SectionBreakContinuous ? SectionStart.Continuous : breakType == BreakType.SectionBreakEvenPage ? SectionStart.EvenPage : breakType == BreakType.SectionBreakOddPage ? SectionStart.OddPage : breakType == BreakType.SectionBreakNewColumn ? SectionStart.NewColumn : SectionStart.NewPage;
                    var newBody = newSect.AppendChild(new Body(Document));
                    sect.ParentNode.InsertAfter(newSect, sect);
                    foreach (var n in body.Children.SkipWhile(c => c != _para).ToList()) newBody.AppendChild(n);
                    break;
            }
        }

        public Shape InsertImage(Stream stream) => InsertImage(stream, -1, -1);
        public Shape InsertImage(string fileName) { using (var fs = File.OpenRead(fileName)) return InsertImage(fs); }
        public Shape InsertImage(byte[] imageBytes) => InsertImage(new MemoryStream(imageBytes));
        public Shape InsertImage(System.Drawing.Image image) { var ms = new MemoryStream(); image.Save(ms, System.Drawing.Imaging.ImageFormat.Png); ms.Position = 0; return InsertImage(ms); }
        public Shape InsertImage(Stream stream, double width, double height)
            => InsertImage(stream, RelativeHorizontalPosition.Margin, 0, RelativeVerticalPosition.Margin, 0, width, height, WrapType.Inline);
        /// <summary>Inserts a picture; a negative width/height takes the picture's own size in points.</summary>
        public Shape InsertImage(Stream stream, RelativeHorizontalPosition horzPos, double left, RelativeVerticalPosition vertPos, double top, double width, double height, WrapType wrapType)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (stream.CanSeek) stream.Position = 0;
            var shape = new Shape(Document, ShapeType.Image);
            shape.ImageData.SetImage(stream);
            if (width < 0 || height < 0)
            {
                using (var img = System.Drawing.Image.FromStream(new MemoryStream(shape.ImageData.Bytes)))
                {
                    var w = img.Width / (img.HorizontalResolution > 0 ? img.HorizontalResolution : 96f) * 72.0;
                    var h = img.Height / (img.VerticalResolution > 0 ? img.VerticalResolution : 96f) * 72.0;
                    if (width < 0) width = w;
                    if (height < 0) height = h;
                }
            }
            shape.Width = width; shape.Height = height; shape.Left = left; shape.Top = top;
            shape.RelativeHorizontalPosition = horzPos; shape.RelativeVerticalPosition = vertPos; shape.WrapType = wrapType;
            return InsertInline(shape);
        }
        public Shape InsertShape(ShapeType shapeType, double width, double height)
            => InsertShape(shapeType, RelativeHorizontalPosition.Column, 0, RelativeVerticalPosition.Paragraph, 0, width, height, WrapType.Inline);
        public Shape InsertShape(ShapeType shapeType, RelativeHorizontalPosition horzPos, double left, RelativeVerticalPosition vertPos, double top, double width, double height, WrapType wrapType)
        {
            var shape = new Shape(Document, shapeType)
            {
                Width = width, Height = height, Left = left, Top = top,
                RelativeHorizontalPosition = horzPos, RelativeVerticalPosition = vertPos, WrapType = wrapType
            };
            if (shapeType == ShapeType.TextBox) shape.AppendChild(new Paragraph(Document));
            return InsertInline(shape);
        }

        /// <summary>Inserts the body content of every section of srcDoc at the cursor, as whole paragraphs/tables.</summary>
        public Node InsertDocument(Document srcDoc, ImportFormatMode importFormatMode)
        {
            if (srcDoc == null) throw new ArgumentNullException(nameof(srcDoc));
            var blocks = srcDoc.Sections.ToArray().Where(s => s.Body != null).SelectMany(s => s.Body.Children).ToList();
            if (blocks.Count == 0) return null;
            foreach (var kv in srcDoc.Images) Document.Images[kv.Key] = kv.Value;
            bool atStart = _before != null && _para.FirstChild == _before;
            Node anchor = _para;
            var parent = _para.ParentNode;
            Node first = null, last = null;
            if (atStart)
            {
                foreach (var b in blocks) { last = parent.InsertBefore(Document.ImportNode(b, true, importFormatMode), anchor); first = first ?? last; }
            }
            else
            {
                foreach (var b in blocks) { last = parent.InsertAfter(Document.ImportNode(b, true, importFormatMode), anchor); anchor = last; first = first ?? last; }
                // The cursor follows the inserted content.
                if (last is Paragraph lp) { _para = lp; _before = null; }
                else { var p = parent.InsertAfter(new Paragraph(Document), last); _para = p; _before = null; }
            }
            return first;
        }

        public BookmarkStart StartBookmark(string bookmarkName) => InsertInline(new BookmarkStart(Document, bookmarkName));
        public BookmarkEnd EndBookmark(string bookmarkName) => InsertInline(new BookmarkEnd(Document, bookmarkName));

        public Tables.Table StartTable()
        {
            var t = new Tables.Table(Document);
            _para.ParentNode.InsertBefore(t, _para);
            _table = t; _row = null;
            return t;
        }
        private Tables.Table _table; private Tables.Row _row;
        public Tables.Cell InsertCell()
        {
            if (_table == null) StartTable();
            if (_row == null) _row = _table.AppendChild(new Tables.Row(Document));
            var c = _row.AppendChild(new Tables.Cell(Document));
            _para = c.AppendChild(new Paragraph(Document)); _before = null;
            return c;
        }
        public Tables.Row EndRow() { var r = _row; _row = null; return r; }
        public Tables.Table EndTable()
        {
            var t = _table; _table = null; _row = null;
            var after = t.NextSibling as Paragraph ?? (Paragraph)t.ParentNode.InsertAfter(new Paragraph(Document), t);
            _para = after; _before = after.FirstChild;
            return t;
        }
    }

    public static partial class ConvertUtil
    {
        public static double PixelToPoint(double pixels) => PixelToPoint(pixels, 96);
        public static double PixelToPoint(double pixels, double resolution) => pixels * 72.0 / resolution;
        public static double PointToPixel(double points) => PointToPixel(points, 96);
        public static double PointToPixel(double points, double resolution) => points * resolution / 72.0;
        public static double InchToPoint(double inches) => inches * 72.0;
        public static double PointToInch(double points) => points / 72.0;
        public static double MillimeterToPoint(double millimeters) => millimeters * 72.0 / 25.4;
    }
}
