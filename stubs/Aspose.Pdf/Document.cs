// Stand-in for Aspose.Pdf's document model (Document, PageCollection, Page, geometry types, licence,
// encryption). Only the members the parts call. The work is done by PDFsharp 6 (open, save, pages,
// import, drawing, AES/RC4 security).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Pdf.Internal;
using Aspose.Pdf.Operators;
using Aspose.Pdf.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    /// <summary>Licence stand-in: no licence can be set here; it always refuses.</summary>
    public partial class License
    {
        /// <summary>
        /// Aspose.Pdf accepts a valid licence here and lifts its evaluation limits; this stub
        /// throws on every call, whatever the stream or name holds.
        /// </summary>
        public void SetLicense(Stream licenseStream) =>
            throw new InvalidOperationException("Aspose.Pdf licensing is not available in this build (stand-in library); no licence is applied.");

        public void SetLicense(string licenseName) =>
            throw new InvalidOperationException("Aspose.Pdf licensing is not available in this build (stand-in library); no licence is applied.");
    }

    public enum CryptoAlgorithm
    {
        RC4x40 = 0,
        RC4x128 = 1,
        AESx128 = 2,
        AESx256 = 3
    }

    public sealed partial class DocumentPrivilege
    {
        public bool AllowPrint { get; set; }
        public bool AllowDegradedPrinting { get; set; }
        public bool AllowModifyContents { get; set; }
        public bool AllowCopy { get; set; }
        public bool AllowModifyAnnotations { get; set; }
        public bool AllowFillIn { get; set; }
        public bool AllowScreenReaders { get; set; }
        public bool AllowAssembly { get; set; }

        public static DocumentPrivilege AllowAll => new DocumentPrivilege
        {
            AllowPrint = true, AllowDegradedPrinting = true, AllowModifyContents = true, AllowCopy = true,
            AllowModifyAnnotations = true, AllowFillIn = true, AllowScreenReaders = true, AllowAssembly = true
        };

        public static DocumentPrivilege ForbidAll => new DocumentPrivilege();
    }

    public partial class Document : IDisposable
    {
        internal PdfDocument Pdf;
        private string _password;
        private readonly Dictionary<PdfPage, Page> _pages = new Dictionary<PdfPage, Page>();
        private byte[] _bytes;            // the PDF as last loaded or saved
        private int _cleanVersion = -1;   // Version at which _bytes matched Pdf
        private PdfDocument _importCopy;
        private int _importCopyVersion = -1;
        internal int Version;
        private string _newPassword;      // password to reopen with after the next save ("" = none)

        public Document()
        {
            Pdf = new PdfDocument();
            Pages = new PageCollection(this);
        }

        public Document(string filename) : this(File.ReadAllBytes(filename), null) { }

        public Document(Stream input) : this(ReadAll(input), null) { }

        public Document(Stream input, string password) : this(ReadAll(input), password) { }

        public Document(string filename, string password) : this(File.ReadAllBytes(filename), password) { }

        private Document(byte[] data, string password)
        {
            _password = password;
            Load(data);
            Pages = new PageCollection(this);
        }

        private void Load(byte[] data)
        {
            Pdf = string.IsNullOrEmpty(_password)
                ? PdfReader.Open(new MemoryStream(data), PdfDocumentOpenMode.Modify)
                : PdfReader.Open(new MemoryStream(data), _password, PdfDocumentOpenMode.Modify);
            _pages.Clear();
            _bytes = data;
            _cleanVersion = Version;
        }

        internal static byte[] ReadAll(Stream input)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));
            if (input.CanSeek) input.Position = 0;
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public PageCollection Pages { get; }

        internal Page Wrap(PdfPage p)
        {
            if (!_pages.TryGetValue(p, out var page)) _pages[p] = page = new Page(this, p);
            return page;
        }

        /// <summary>A copy opened for page import (PDFsharp imports only from such documents). A
        /// modified document is saved and reloaded first (PDFsharp saves a document only once), so page
        /// objects taken before this call refer to the old state.</summary>
        internal PdfDocument ImportCopy()
        {
            if (_importCopy == null || _importCopyVersion != Version)
            {
                if (_bytes == null || _cleanVersion != Version) SaveCore();
                _importCopy = string.IsNullOrEmpty(_password)
                    ? PdfReader.Open(new MemoryStream(_bytes), PdfDocumentOpenMode.Import)
                    : PdfReader.Open(new MemoryStream(_bytes), _password, PdfDocumentOpenMode.Import);
                _importCopyVersion = Version;
            }
            return _importCopy;
        }

        internal void Touch() => Version++;

        public void Save(string outputFileName) => File.WriteAllBytes(outputFileName, SaveCore());

        /// <summary>Writes the document to the stream; a seekable stream is overwritten from its start.</summary>
        public void Save(Stream output)
        {
            var bytes = SaveCore();
            if (output.CanSeek)
            {
                output.Position = 0;
                output.SetLength(0);
            }
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }

        /// <summary>Writes the PDF and reloads it, so the document stays usable after saving.</summary>
        private byte[] SaveCore()
        {
            if (_bytes != null && _cleanVersion == Version) return _bytes;
            if (Pdf.PageCount == 0) Pages.Add();
            using (var ms = new MemoryStream())
            {
                Pdf.Save(ms, false);
                if (_newPassword != null) { _password = _newPassword.Length == 0 ? null : _newPassword; _newPassword = null; }
                Touch();
                Load(ms.ToArray());
            }
            return _bytes;
        }

        /// <summary>
        /// usePdf20 is ignored here, whereas Aspose.Pdf uses it to choose PDF 2.0 encryption.
        /// </summary>
        public void Encrypt(string userPassword, string ownerPassword, DocumentPrivilege privileges, CryptoAlgorithm cryptoAlgorithm, bool usePdf20)
        {
            var s = Pdf.SecuritySettings;
            s.UserPassword = userPassword ?? "";
            var owner = string.IsNullOrEmpty(ownerPassword) ? userPassword ?? "" : ownerPassword;
            s.OwnerPassword = owner;
            _newPassword = owner;
            switch (cryptoAlgorithm)
            {
                case CryptoAlgorithm.RC4x40: Pdf.SecurityHandler.SetEncryptionToV1(); break;
                case CryptoAlgorithm.RC4x128: Pdf.SecurityHandler.SetEncryptionToV2With128Bits(); break;
                case CryptoAlgorithm.AESx128: Pdf.SecurityHandler.SetEncryptionToV4UsingAES(); break;
                default: Pdf.SecurityHandler.SetEncryptionToV5(); break;
            }
            privileges = privileges ?? DocumentPrivilege.AllowAll;
            s.PermitPrint = privileges.AllowPrint;
            // The full-quality print permission always ends up equal to AllowPrint, so
            // AllowDegradedPrinting has no effect, unlike in Aspose.Pdf.
            s.PermitFullQualityPrint = privileges.AllowPrint && !privileges.AllowDegradedPrinting ? true : privileges.AllowPrint;
            s.PermitModifyDocument = privileges.AllowModifyContents;
            // Copying and screen-reader access share one extraction permission here, so allowing
            // either one allows both, while PDF keeps them as separate permission bits.
            s.PermitExtractContent = privileges.AllowCopy || privileges.AllowScreenReaders;
            s.PermitAnnotations = privileges.AllowModifyAnnotations;
            s.PermitFormsFill = privileges.AllowFillIn;
            s.PermitAssembleDocument = privileges.AllowAssembly;
            Touch();
        }

        /// <summary>
        /// Same as the overload above for an algorithm given as another enum (the parts keep their own
        /// CryptoAlgorithm enum with the same numbers/names): AESx128 or a name with "128" selects
        /// AES-128, RC4 names select RC4, everything else AES-256.
        /// </summary>
        public void Encrypt(string userPassword, string ownerPassword, DocumentPrivilege privileges, Enum cryptoAlgorithm, bool usePdf20)
        {
            var name = cryptoAlgorithm?.ToString() ?? "";
            CryptoAlgorithm alg;
            if (!Enum.TryParse(name, true, out alg) || !Enum.IsDefined(typeof(CryptoAlgorithm), alg))
            {
                if (name.IndexOf("RC4", StringComparison.OrdinalIgnoreCase) >= 0)
                    alg = name.Contains("40") ? CryptoAlgorithm.RC4x40 : CryptoAlgorithm.RC4x128;
                else alg = name.Contains("128") ? CryptoAlgorithm.AESx128 : CryptoAlgorithm.AESx256;
            }
            Encrypt(userPassword, ownerPassword, privileges, alg, usePdf20);
        }

        public void Decrypt()
        {
            Pdf.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
            _newPassword = "";
            Touch();
        }

        public void Dispose()
        {
            _importCopy?.Dispose();
            _importCopy = null;
            Pdf?.Dispose();
        }
    }

    public sealed partial class PageCollection : IEnumerable<Page>
    {
        private readonly Document _doc;
        internal PageCollection(Document doc) { _doc = doc; }

        public int Count => _doc.Pdf.PageCount;

        /// <summary>Pages are numbered from 1.</summary>
        public Page this[int index]
        {
            get
            {
                if (index < 1 || index > Count) throw new IndexOutOfRangeException($"Page {index} does not exist (1..{Count}).");
                return _doc.Wrap(_doc.Pdf.Pages[index - 1]);
            }
        }

        /// <summary>Appends a blank page (A4 portrait, or the size of the last page).</summary>
        public Page Add()
        {
            var p = NewPage();
            _doc.Pdf.Pages.Add(p);
            _doc.Touch();
            return _doc.Wrap(p);
        }

        /// <summary>Appends a copy of a page of another (or this) document.</summary>
        public Page Add(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            int idx = page.Document.Pdf.Pages.Cast<PdfPage>().ToList().IndexOf(page.PdfPage);
            // A Page taken before its document was saved, or before it was imported from after a
            // change, is no longer found and throws here; in Aspose.Pdf a Page object stays usable
            // after the document is saved.
            if (idx < 0) throw new InvalidOperationException("The page no longer belongs to its document (it was saved since).");
            var src = page.Document.ImportCopy();
            var imported = _doc.Pdf.AddPage(src.Pages[idx]);
            _doc.Touch();
            return _doc.Wrap(imported);
        }

        /// <summary>Inserts a blank page so that it gets the given 1-based number.</summary>
        public Page Insert(int pageNumber)
        {
            var p = NewPage();
            int at = Math.Max(0, Math.Min(Count, pageNumber - 1));
            _doc.Pdf.Pages.Insert(at, p);
            _doc.Touch();
            return _doc.Wrap(p);
        }

        private PdfPage NewPage()
        {
            var p = new PdfPage();
            if (_doc.Pdf.PageCount > 0)
            {
                var last = _doc.Pdf.Pages[_doc.Pdf.PageCount - 1];
                p.MediaBox = new PdfRectangle(new PdfSharp.Drawing.XPoint(0, 0), new PdfSharp.Drawing.XPoint(last.MediaBox.Width, last.MediaBox.Height));
            }
            else
            {
                p.MediaBox = new PdfRectangle(new PdfSharp.Drawing.XPoint(0, 0), new PdfSharp.Drawing.XPoint(595, 842));
            }
            return p;
        }

        public void Accept(TextAbsorber absorber)
        {
            foreach (var p in this) p.Accept(absorber);
        }

        public IEnumerator<Page> GetEnumerator()
        {
            for (int i = 1; i <= Count; i++) yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed partial class Page
    {
        internal readonly Document Document;
        internal readonly PdfPage PdfPage;
        internal double FlowY = double.NaN;

        internal Page(Document doc, PdfPage page)
        {
            Document = doc;
            PdfPage = page;
            Resources = new Resources(this);
            Contents = new OperatorCollection(this);
            Paragraphs = new Paragraphs(this);
            PageInfo = new PageInfo { Width = PageDrawing.Width(page), Height = PageDrawing.Height(page) };
        }

        public int Number => Document.Pdf.Pages.Cast<PdfPage>().ToList().IndexOf(PdfPage) + 1;

        public Rectangle Rect
        {
            get
            {
                var m = PdfPage.MediaBox;
                return new Rectangle(m.X1, m.Y1, m.X2, m.Y2);
            }
        }

        public int Rotate => PdfPage.Rotate;

        /// <summary>Page rectangle from (0,0); with considerRotation, width and height are swapped for 90/270 degrees.</summary>
        public Rectangle GetPageRect(bool considerRotation)
        {
            double w = PageDrawing.Width(PdfPage), h = PageDrawing.Height(PdfPage);
            int rot = ((PdfPage.Rotate % 360) + 360) % 360;
            if (considerRotation && (rot == 90 || rot == 270)) { var t = w; w = h; h = t; }
            return new Rectangle(0, 0, w, h);
        }

        public PageInfo PageInfo { get; }
        public Resources Resources { get; }
        public OperatorCollection Contents { get; }
        public Paragraphs Paragraphs { get; }

        public void AddStamp(Stamp stamp)
        {
            if (stamp == null) throw new ArgumentNullException(nameof(stamp));
            stamp.Put(this);
            Document.Touch();
        }

        public void Accept(TextFragmentAbsorber absorber) => absorber?.Visit(this);

        public void Accept(TextAbsorber absorber) => absorber?.Visit(this);
    }

    public sealed partial class PageInfo
    {
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>Default margins are 72 points (one inch) on each side.</summary>
        public MarginInfo Margin { get; set; } = new MarginInfo(72, 72, 72, 72);
    }

    public sealed partial class MarginInfo
    {
        public MarginInfo() { }
        public MarginInfo(double left, double bottom, double right, double top)
        {
            Left = left; Bottom = bottom; Right = right; Top = top;
        }
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
    }

    /// <summary>A rectangle in PDF coordinates (origin bottom-left).</summary>
    public sealed partial class Rectangle
    {
        public Rectangle(double llx, double lly, double urx, double ury) : this(llx, lly, urx, ury, true) { }

        public Rectangle(double llx, double lly, double urx, double ury, bool normalizeCoordinates)
        {
            if (normalizeCoordinates)
            {
                LLX = Math.Min(llx, urx); URX = Math.Max(llx, urx);
                LLY = Math.Min(lly, ury); URY = Math.Max(lly, ury);
            }
            else { LLX = llx; LLY = lly; URX = urx; URY = ury; }
        }

        public double LLX { get; set; }
        public double LLY { get; set; }
        public double URX { get; set; }
        public double URY { get; set; }
        public double Width => URX - LLX;
        public double Height => URY - LLY;

        public bool Contains(double x, double y) => x >= LLX && x <= URX && y >= LLY && y <= URY;

        /// <summary>X/Y of the drawing rectangle become the lower-left corner.</summary>
        public static Rectangle FromRect(System.Drawing.Rectangle rect) => new Rectangle(rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);

        public override string ToString() => $"{LLX},{LLY},{URX},{URY}";
    }

    public sealed partial class Position
    {
        public Position(double xIndent, double yIndent) { XIndent = xIndent; YIndent = yIndent; }
        public double XIndent { get; set; }
        public double YIndent { get; set; }
    }

    public sealed partial class Color
    {
        internal System.Drawing.Color Value;
        private Color(System.Drawing.Color c) { Value = c; }
        public static Color FromRgb(System.Drawing.Color color) => new Color(System.Drawing.Color.FromArgb(255, color.R, color.G, color.B));
        public static Color FromRgb(double r, double g, double b) => new Color(System.Drawing.Color.FromArgb(255, (int)(r * 255), (int)(g * 255), (int)(b * 255)));
        public static Color FromArgb(int a, int r, int g, int b) => new Color(System.Drawing.Color.FromArgb(a, r, g, b));
        public static Color Black => new Color(System.Drawing.Color.Black);
        public System.Drawing.Color ToRgb() => Value;
    }

    public sealed partial class Matrix
    {
        public Matrix(double[] values)
        {
            if (values == null || values.Length < 6) throw new ArgumentException("A matrix needs 6 values.", nameof(values));
            A = values[0]; B = values[1]; C = values[2]; D = values[3]; E = values[4]; F = values[5];
        }
        public double A { get; }
        public double B { get; }
        public double C { get; }
        public double D { get; }
        public double E { get; }
        public double F { get; }
    }

    public enum HorizontalAlignment { None, Left, Center, Right, Justify }

    public enum VerticalAlignment { None, Top, Center, Bottom }

    /// <summary>A paragraph that can be placed on a page (text fragments).</summary>
    public abstract partial class BaseParagraph
    {
        internal abstract void Render(Page page);
    }

    public sealed partial class Paragraphs : IEnumerable<BaseParagraph>
    {
        private readonly Page _page;
        private readonly List<BaseParagraph> _items = new List<BaseParagraph>();
        internal Paragraphs(Page page) { _page = page; }

        /// <summary>Adds the paragraph and lays it out on the page right away (new pages are added when
        /// flowing text does not fit).</summary>
        public void Add(BaseParagraph paragraph)
        {
            if (paragraph == null) throw new ArgumentNullException(nameof(paragraph));
            _items.Add(paragraph);
            // The paragraph is laid out at once, so changes made to it after Add do not reach the
            // page; Aspose.Pdf lays paragraphs out when the document is saved or its paragraphs
            // are processed.
            paragraph.Render(_page);
            _page.Document.Touch();
        }

        public int Count => _items.Count;
        public IEnumerator<BaseParagraph> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
