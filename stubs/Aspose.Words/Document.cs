// Stand-in for Aspose.Words' Document, DocumentBase, Section, Body, HeaderFooter, PageSetup and the
// related enums: an in-memory model; loading/saving hands on to DocumentFormat.OpenXml (DocxIO.cs) and
// PDF output to PDFsharp (PdfRender.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Words.Loading;
using Aspose.Words.Saving;

namespace Aspose.Words
{
    public enum SaveFormat { Unknown = 0, Doc = 10, Dot = 11, Docx = 20, Docm = 21, Dotx = 22, Dotm = 23, FlatOpc = 24, Rtf = 30, WordML = 31, Pdf = 40, Xps = 41, Html = 50, Mhtml = 51, Epub = 52, Odt = 60, Text = 70, Png = 101, Bmp = 102, Jpeg = 104, Tiff = 100 }
    public enum LoadFormat { Auto = 0, Doc = 10, Dot = 11, DocPreWord60 = 12, Docx = 20, Docm = 21, Dotx = 22, Dotm = 23, FlatOpc = 24, Rtf = 30, Html = 50, Text = 62, Pdf = 63, Unknown = 255 }
    public enum BreakType { ParagraphBreak, PageBreak, ColumnBreak, SectionBreakContinuous, SectionBreakNewColumn, SectionBreakNewPage, SectionBreakEvenPage, SectionBreakOddPage, LineBreak }
    public enum ImportFormatMode { UseDestinationStyles, KeepSourceFormatting, KeepDifferentStyles }
    public enum HeaderFooterType { HeaderEven, HeaderPrimary, FooterEven, FooterPrimary, HeaderFirst, FooterFirst }
    public enum ProtectionType { AllowOnlyRevisions = 0, AllowOnlyComments = 1, AllowOnlyFormFields = 2, ReadOnly = 3, NoProtection = -1 }

    public static partial class ControlChar
    {
        public const string Cr = "\r";
        public const string CrLf = "\r\n";
        public const string Lf = "\n";
        public const string LineBreak = "\v";
        public const string LineFeed = "\n";
        public const string PageBreak = "\f";
        public const string SectionBreak = "\f";
        public const string ParagraphBreak = "\r";
        public const string Cell = "\a";
        public const string Tab = "\t";
        public const char LineBreakChar = '\v';
        public const char PageBreakChar = '\f';
        public const char ParagraphBreakChar = '\r';
        public const char CellChar = '\a';
        public const char TabChar = '\t';
    }

    public abstract partial class DocumentBase : CompositeNode
    {
        protected DocumentBase() : base(null) { Styles = new StyleCollection(this); }
        public override DocumentBase Document => this;
        public StyleCollection Styles { get; internal set; }

        /// <summary>Copies a node of another document into this one (not yet inserted anywhere).</summary>
        public Node ImportNode(Node srcNode, bool isImportChildren) => ImportNode(srcNode, isImportChildren, ImportFormatMode.UseDestinationStyles);
        public Node ImportNode(Node srcNode, bool isImportChildren, ImportFormatMode importFormatMode)
        {
            if (srcNode == null) throw new ArgumentNullException(nameof(srcNode));
            var copy = srcNode.Clone(isImportChildren);
            copy.SetDocument(this);
            // Styles of the source are brought over by name when this document lacks them.
            foreach (var n in new[] { copy }.Concat(copy is CompositeNode c ? c.Descendants() : Enumerable.Empty<Node>()))
                Styles.AdoptStylesOf(n, importFormatMode);
            return copy;
        }
    }

    public partial class Document : DocumentBase
    {
        internal byte[] SourcePackage;          // the docx package this document was loaded from (kept for round trip)
        internal Dictionary<string, byte[]> Images = new Dictionary<string, byte[]>();

        public override NodeType NodeType => NodeType.Document;
        private Lists.ListCollection _lists;
        public Lists.ListCollection Lists { get => _lists ?? (_lists = new Lists.ListCollection(this)); internal set => _lists = value; }
        public LoadFormat OriginalLoadFormat { get; internal set; } = LoadFormat.Docx;
        public string OriginalFileName { get; internal set; }
        public ProtectionType ProtectionType { get; internal set; } = ProtectionType.NoProtection;
        internal string ProtectionPassword;
        public Watermark Watermark { get; private set; }
        public BuiltInDocumentProperties BuiltInDocumentProperties { get; } = new BuiltInDocumentProperties();

        /// <summary>A blank document: one section with a body holding one empty paragraph.</summary>
        public Document()
        {
            Watermark = new Watermark(this);
            var s = new Section(this); AppendChild(s);
            var b = new Body(this); s.AppendChild(b);
            b.AppendChild(new Paragraph(this));
        }
        public Document(string fileName) : this(fileName, null) { }
        public Document(string fileName, LoadOptions loadOptions)
        {
            Watermark = new Watermark(this);
            if (fileName == null) throw new ArgumentNullException(nameof(fileName));
            OriginalFileName = fileName;
            using (var fs = File.OpenRead(fileName)) DocxIO.Load(this, fs, loadOptions);
        }
        public Document(Stream stream) : this(stream, null) { }
        public Document(Stream stream, LoadOptions loadOptions)
        {
            Watermark = new Watermark(this);
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            DocxIO.Load(this, stream, loadOptions);
        }

        public SectionCollection Sections => new SectionCollection(this);
        public Section FirstSection => (Section)Children.FirstOrDefault(c => c is Section);
        public Section LastSection => (Section)Children.LastOrDefault(c => c is Section);

        /// <summary>Number of pages from the simple layout in PdfRender (page breaks, section breaks, text flow).</summary>
        public int PageCount => Layout.DocumentLayout.Build(this).Pages.Count;
        /// <summary>
        /// These three methods do nothing in this stub, unlike Aspose.Words, where they rebuild the
        /// page layout, recompute field results and recompute table layout. Field results therefore
        /// keep whatever text the document already holds, and PageCount and GetPageInfo build their
        /// own layout on each call instead.
        /// </summary>
        public void UpdatePageLayout() { }
        public void UpdateFields() { }
        public void UpdateTableLayout() { }
        public Rendering.PageInfo GetPageInfo(int pageIndex)
        {
            var layout = Layout.DocumentLayout.Build(this);
            if (pageIndex < 0 || pageIndex >= layout.Pages.Count) throw new ArgumentOutOfRangeException(nameof(pageIndex));
            var p = layout.Pages[pageIndex];
            return new Rendering.PageInfo((float)p.Width, (float)p.Height);
        }

        public new Document Clone() => (Document)Clone(true);
        public override Node Clone(bool isCloneChildren)
        {
            var d = (Document)base.Clone(isCloneChildren);
            d.Images = new Dictionary<string, byte[]>(Images);
            d.Styles = Styles.CloneFor(d);
            d.SetDocument(d);
            d.Watermark = new Watermark(d);
            d._lists = _lists?.CloneFor(d);
            return d;
        }

        public void AppendDocument(Document srcDoc, ImportFormatMode importFormatMode)
        {
            if (srcDoc == null) throw new ArgumentNullException(nameof(srcDoc));
            foreach (var s in srcDoc.Sections.ToArray())
                AppendChild(ImportNode(s, true, importFormatMode));
            foreach (var kv in srcDoc.Images) Images[kv.Key] = kv.Value;
        }

        public void Unprotect() { ProtectionType = ProtectionType.NoProtection; ProtectionPassword = null; }
        /// <summary>
        /// The password is ignored here, and protection is always removed. In Aspose.Words this
        /// overload returns a bool and removes protection only when the password matches.
        /// </summary>
        public void Unprotect(string password) => Unprotect();
        public void Protect(ProtectionType type) { ProtectionType = type; }
        public void Protect(ProtectionType type, string password) { ProtectionType = type; ProtectionPassword = password; }

        public SaveOutputParameters Save(string fileName)
        {
            var fmt = SaveFormatFromExtension(Path.GetExtension(fileName));
            return Save(fileName, fmt);
        }
        public SaveOutputParameters Save(string fileName, SaveFormat saveFormat)
        {
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite)) Save(fs, saveFormat);
            return new SaveOutputParameters();
        }
        public SaveOutputParameters Save(string fileName, SaveOptions saveOptions)
        {
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite)) Save(fs, saveOptions);
            return new SaveOutputParameters();
        }
        public SaveOutputParameters Save(Stream stream, SaveFormat saveFormat) => Save(stream, SaveOptions.CreateSaveOptions(saveFormat));
        public SaveOutputParameters Save(Stream stream, SaveOptions saveOptions)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            saveOptions = saveOptions ?? new OoxmlSaveOptions();
            switch (saveOptions.SaveFormat)
            {
                case SaveFormat.Pdf:
                    PdfRender.Save(this, stream, saveOptions as PdfSaveOptions);
                    break;
                case SaveFormat.Text:
                    var w = new StreamWriter(stream); w.Write(GetText()); w.Flush();
                    break;
                case SaveFormat.Docx: case SaveFormat.Docm: case SaveFormat.Dotx: case SaveFormat.Dotm: case SaveFormat.Doc: case SaveFormat.Dot:
                    // Doc (binary Word) is not written by any served package: it is saved as OOXML.
                    DocxIO.Save(this, stream, saveOptions as OoxmlSaveOptions ?? (saveOptions is DocSaveOptions ds ? new OoxmlSaveOptions(SaveFormat.Docx) { Password = ds.Password } : null));
                    break;
                default:
                    // Rtf, Html, Odt, Xps, Epub, image formats and the other values not listed
                    // above throw here. Aspose.Words writes them.
                    throw new NotSupportedException($"Saving as {saveOptions.SaveFormat} is not supported by this stand-in.");
            }
            // ContentType is left null on every path in this stub. Aspose.Words fills it in with
            // the MIME type of the written format.
            return new SaveOutputParameters();
        }

        internal static SaveFormat SaveFormatFromExtension(string ext)
        {
            switch ((ext ?? "").ToLowerInvariant())
            {
                case ".pdf": return SaveFormat.Pdf;
                case ".doc": return SaveFormat.Doc;
                case ".txt": return SaveFormat.Text;
                case ".dotx": return SaveFormat.Dotx;
                case ".docm": return SaveFormat.Docm;
                // Extensions such as .rtf, .html, .odt, .dot and .dotm, and any unknown extension,
                // all fall through to Docx in this stub. Aspose.Words picks the format that
                // matches those extensions.
                default: return SaveFormat.Docx;
            }
        }
    }

    public partial class SaveOutputParameters { public string ContentType { get; internal set; } }

    public partial class BuiltInDocumentProperties
    {
        public string Title { get; set; }
        public string Author { get; set; }
        public string Subject { get; set; }
        public int Pages { get; set; }
    }

    public partial class Section : CompositeNode
    {
        public Section(DocumentBase doc) : base(doc) { PageSetup = new PageSetup(); }
        public override NodeType NodeType => NodeType.Section;
        public Body Body => (Body)Children.FirstOrDefault(c => c is Body);
        public HeaderFooterCollection HeadersFooters => new HeaderFooterCollection(this);
        public PageSetup PageSetup { get; private set; }
        internal DocumentFormat.OpenXml.Wordprocessing.SectionProperties RawSectPr;
        internal override void CloneState(Node source) { PageSetup = ((Section)source).PageSetup.Clone(); RawSectPr = (DocumentFormat.OpenXml.Wordprocessing.SectionProperties)((Section)source).RawSectPr?.CloneNode(true); }
        public new Section Clone() => (Section)Clone(true);
        public override string GetText() => Body?.GetText() ?? string.Empty;
        public void ClearContent() { Body?.RemoveAllChildren(); Body?.AppendChild(new Paragraph(Document)); }
        public void ClearHeadersFooters() { foreach (var h in HeadersFooters.ToArray()) h.Remove(); }
        public void PrependContent(Section source) { var b = Body; foreach (var n in source.Body.Children.ToList().AsEnumerable().Reverse()) b.PrependChild(Document.ImportNode(n, true)); }
        public void AppendContent(Section source) { var b = Body; foreach (var n in source.Body.Children.ToList()) b.AppendChild(Document.ImportNode(n, true)); }
    }

    public enum SectionStart { Continuous, NewColumn, NewPage, EvenPage, OddPage }
    public enum Orientation { Portrait = 1, Landscape = 2 }

    public partial class PageSetup
    {
        public double PageWidth { get; set; } = 595.3;    // A4 in points
        public double PageHeight { get; set; } = 841.9;
        public double TopMargin { get; set; } = 72;
        public double BottomMargin { get; set; } = 72;
        public double LeftMargin { get; set; } = 72;
        public double RightMargin { get; set; } = 72;
        public double HeaderDistance { get; set; } = 35.4;
        public double FooterDistance { get; set; } = 35.4;
        public Orientation Orientation { get; set; } = Orientation.Portrait;
        public SectionStart SectionStart { get; set; } = SectionStart.NewPage;
        public bool OddAndEvenPagesHeaderFooter { get; set; }
        public bool DifferentFirstPageHeaderFooter { get; set; }
        internal PageSetup Clone() => (PageSetup)MemberwiseClone();
    }

    /// <summary>The main text of a section.</summary>
    public abstract partial class Story : CompositeNode
    {
        protected Story(DocumentBase doc) : base(doc) { }
        public ParagraphCollection Paragraphs => new ParagraphCollection(this);
        public Tables.TableCollection Tables => new Tables.TableCollection(this);
        public Paragraph FirstParagraph => (Paragraph)Children.FirstOrDefault(c => c is Paragraph);
        public Paragraph LastParagraph => (Paragraph)Children.LastOrDefault(c => c is Paragraph);
        public void DeleteShapes() { foreach (var s in GetChildNodes(NodeType.Shape, true).ToArray()) s.Remove(); }
    }

    public partial class Body : Story
    {
        public Body(DocumentBase doc) : base(doc) { }
        public override NodeType NodeType => NodeType.Body;
        public Section ParentSection => ParentNode as Section;
        public void EnsureMinimum() { if (LastParagraph == null) AppendChild(new Paragraph(Document)); }
    }

    public partial class HeaderFooter : Story
    {
        public HeaderFooter(DocumentBase doc, HeaderFooterType headerFooterType) : base(doc) { HeaderFooterType = headerFooterType; }
        public override NodeType NodeType => NodeType.HeaderFooter;
        public HeaderFooterType HeaderFooterType { get; }
        public bool IsHeader => HeaderFooterType == HeaderFooterType.HeaderEven || HeaderFooterType == HeaderFooterType.HeaderFirst || HeaderFooterType == HeaderFooterType.HeaderPrimary;
        public Section ParentSection => ParentNode as Section;
        public bool IsLinkedToPrevious { get; set; }
    }

    /// <summary>A piece of OOXML the model does not interpret, written back as it was read.</summary>
    public partial class RawNode : Node
    {
        internal string Xml;
        internal string Text;
        internal RawNode(DocumentBase doc, string xml, string text) : base(doc) { Xml = xml; Text = text ?? string.Empty; }
        public override NodeType NodeType => NodeType.Raw;
        public override string GetText() => Text;
    }

    public enum WatermarkType { Text, Image, None }

    public partial class Watermark
    {
        private readonly Document _doc;
        internal Watermark(Document doc) { _doc = doc; }
        /// <summary>Text when a header holds a shape named like a watermark with text, Image when with a picture, else None.</summary>
        public WatermarkType Type
        {
            get
            {
                var sh = Find().FirstOrDefault();
                if (sh == null) return WatermarkType.None;
                return sh.ShapeType == Drawing.ShapeType.TextPlainText ? WatermarkType.Text : WatermarkType.Image;
            }
        }
        private IEnumerable<Drawing.Shape> Find() => _doc.GetChildNodes(NodeType.HeaderFooter, true).Cast<HeaderFooter>()
            .SelectMany(h => h.GetChildNodes(NodeType.Shape, true).Cast<Drawing.Shape>())
            .Where(s => (s.Name ?? "").IndexOf("WaterMark", StringComparison.OrdinalIgnoreCase) >= 0);
        public void Remove() { foreach (var s in Find().ToList()) s.Remove(); }
        public void SetText(string text)
        {
            Remove();
            foreach (Section s in _doc.Sections)
            {
                var h = s.HeadersFooters[HeaderFooterType.HeaderPrimary];
                if (h == null) { h = new HeaderFooter(_doc, HeaderFooterType.HeaderPrimary); s.AppendChild(h); }
                var p = new Paragraph(_doc); h.AppendChild(p);
                var sh = new Drawing.Shape(_doc, Drawing.ShapeType.TextPlainText) { Name = "PowerPlusWaterMarkObject" };
                sh.TextPath.Text = text; p.AppendChild(sh);
            }
        }
    }

    /// <summary>Licence stand-in: no licence can be set here; SetLicense always refuses.</summary>
    public partial class License
    {
        public void SetLicense(string licenseName) => throw new InvalidOperationException("No Aspose.Words licence is available in this build; the licence was not set.");
        public void SetLicense(Stream stream) => throw new InvalidOperationException("No Aspose.Words licence is available in this build; the licence was not set.");
        public bool IsLicensed => false;
    }
}
