// Stand-in for Aspose.Pdf.Facades (PdfContentEditor, PdfFileEditor, PdfFileSignature, FormattedText
// and their small helper types). Only the members the parts call; the work is done with PDFsharp 6
// (content streams, page import, PdfSharp.Pdf.Signatures digital signatures).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Aspose.Pdf.Forms;
using Aspose.Pdf.Internal;
using Aspose.Pdf.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Signatures;

namespace Aspose.Pdf.Facades
{
    public enum FontStyle
    {
        Courier, CourierBold, CourierBoldOblique, CourierOblique,
        Helvetica, HelveticaBold, HelveticaBoldOblique, HelveticaOblique,
        TimesRoman, TimesBold, TimesBoldItalic, TimesItalic,
        Symbol, ZapfDingbats, Unknown
    }

    public enum EncodingType
    {
        Winansi, Macroman, Identity_h, Identity_v, Cp1250, Cp1252, Cp1257, Unicode
    }

    /// <summary>A text with font, colour and size; TextWidth/TextHeight are measured in points.</summary>
    public sealed partial class FormattedText
    {
        internal readonly List<string> Lines = new List<string>();
        internal readonly System.Drawing.Color Color;
        internal readonly string FontName;
        internal readonly FontStyles Styles;
        internal readonly float FontSize;

        /// <summary>
        /// The encodingType and embedded arguments are ignored in this stub, while in Aspose they
        /// set the text encoding and whether the font is embedded.
        /// </summary>
        public FormattedText(string text, System.Drawing.Color color, FontStyle fontStyle, EncodingType encodingType, bool embedded, float fontSize)
        {
            Lines.AddRange(TextFragment.Lines(text));
            Color = color;
            FontSize = fontSize <= 0 ? 12 : fontSize;
            var n = fontStyle.ToString();
            FontName = n.StartsWith("Courier") ? "Courier New" : n.StartsWith("Times") ? "Times New Roman" : "Arial";
            Styles = (n.Contains("Bold") ? FontStyles.Bold : FontStyles.Regular) | (n.Contains("Oblique") || n.Contains("Italic") ? FontStyles.Italic : FontStyles.Regular);
        }

        public void AddNewLineText(string text) => Lines.Add(text ?? "");

        private XFont XFont => PageDrawing.Font(FontName, FontSize, Styles);

        public float TextWidth => (float)Lines.Max(l => PageDrawing.Measure(l, XFont).Width);

        public float TextHeight => (float)(FontSize * 1.15 * Math.Max(1, Lines.Count));
    }

    public sealed partial class StampInfo
    {
        internal StampInfo(int pageNumber, int index) { PageNumber = pageNumber; IndexOnPage = index; }
        public int PageNumber { get; }
        /// <summary>1-based index of the stamp on its page.</summary>
        public int IndexOnPage { get; }
    }

    public sealed partial class LineInfo
    {
        public System.Drawing.Color LineColor { get; set; } = System.Drawing.Color.Black;
        public bool Visibility { get; set; } = true;
        public float LineWidth { get; set; } = 1;
        /// <summary>x1, y1, x2, y2, ... in PDF coordinates.</summary>
        public float[] VerticeCoordinate { get; set; }
    }

    public abstract partial class SaveableFacade : IDisposable
    {
        internal Document Doc;

        public Document Document => Doc;

        public virtual void BindPdf(string inputFile) => Doc = new Document(inputFile);
        public virtual void BindPdf(Stream inputStream) => Doc = new Document(inputStream);
        public virtual void BindPdf(Document document) => Doc = document;

        public virtual void Save(string destFile) => Required().Save(destFile);
        public virtual void Save(Stream destStream) => Required().Save(destStream);

        internal Document Required() => Doc ?? throw new InvalidOperationException("No PDF is bound (call BindPdf first).");

        public void Close() => Dispose();
        /// <summary>
        /// Close and Dispose do nothing in this stub, so the bound Document stays open and usable,
        /// whereas Aspose's facade Close disposes the document bound to the facade.
        /// </summary>
        public virtual void Dispose() { }
    }

    /// <summary>Finds, deletes and draws page content: stamps are the watermark artifacts this library draws.</summary>
    public sealed partial class PdfContentEditor : SaveableFacade
    {
        public StampInfo[] GetStamps(int pageNumber)
        {
            var page = Required().Pages[pageNumber];
            int n = 0;
            foreach (var text in ContentTexts(page.PdfPage))
                n += Count(text, PageDrawing.StampBegin);
            return Enumerable.Range(1, n).Select(i => new StampInfo(pageNumber, i)).ToArray();
        }

        public void DeleteStamp(int pageNumber, int[] stampIndex)
        {
            var page = Required().Pages[pageNumber];
            var remove = new HashSet<int>(stampIndex ?? new int[0]);
            int counter = 0;
            foreach (var dict in ContentDicts(page.PdfPage))
            {
                var text = Latin1.GetString(dict.Stream.UnfilteredValue);
                var sb = new StringBuilder();
                int pos = 0;
                bool changed = false;
                while (true)
                {
                    int start = text.IndexOf(PageDrawing.StampBegin, pos, StringComparison.Ordinal);
                    if (start < 0) { sb.Append(text.Substring(pos)); break; }
                    counter++;
                    int end = text.IndexOf("\nEMC", start, StringComparison.Ordinal);
                    end = end < 0 ? text.Length : end + 4;
                    sb.Append(text, pos, start - pos);
                    if (remove.Contains(counter)) changed = true;
                    else sb.Append(text, start, end - start);
                    pos = end;
                }
                if (changed)
                {
                    dict.Elements.Remove("/Filter");
                    dict.Elements.Remove("/DecodeParms");
                    var t = sb.ToString();
                    dict.Stream.Value = Latin1.GetBytes(t.Length == 0 ? "\n" : t); // PDFsharp writes an empty stream badly
                    dict.Elements.SetInteger("/Length", dict.Stream.Value.Length);
                }
            }
            Required().Touch();
        }

        /// <summary>Draws the polygon of lineInfo on the page (page 0 is taken as page 1).</summary>
        public void CreatePolygon(LineInfo lineInfo, int page, System.Drawing.Rectangle annotRect, string annotContents)
        {
            // The annotRect and annotContents arguments are ignored, and the polygon is painted
            // into the page content, whereas Aspose's CreatePolygon adds a polygon annotation with
            // that rectangle and contents.
            if (lineInfo?.VerticeCoordinate == null || lineInfo.VerticeCoordinate.Length < 4 || !lineInfo.Visibility) return;
            var p = Required().Pages[Math.Max(1, page)];
            double h = PageDrawing.Height(p.PdfPage);
            var v = lineInfo.VerticeCoordinate;
            var pts = new List<XPoint>();
            for (int i = 0; i + 1 < v.Length; i += 2) pts.Add(new XPoint(v[i], h - v[i + 1]));
            var pen = new XPen(PageDrawing.ToX(lineInfo.LineColor), lineInfo.LineWidth);
            PageDrawing.Draw(p.PdfPage, gfx => gfx.DrawPolygon(pen, pts.ToArray()), false);
            Required().Touch();
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private static IEnumerable<PdfDictionary> ContentDicts(PdfPage page)
        {
            foreach (var item in page.Contents.Elements)
            {
                var dict = (item is PdfSharp.Pdf.Advanced.PdfReference r ? r.Value : item) as PdfDictionary;
                if (dict?.Stream != null) yield return dict;
            }
        }

        private static IEnumerable<string> ContentTexts(PdfPage page) => ContentDicts(page).Select(d => Latin1.GetString(d.Stream.UnfilteredValue));

        private static int Count(string s, string what)
        {
            int n = 0, pos = 0;
            while ((pos = s.IndexOf(what, pos, StringComparison.Ordinal)) >= 0) { n++; pos += what.Length; }
            return n;
        }
    }

    public sealed partial class PdfFileEditor
    {
        /// <summary>Writes all pages of the inputs, in order, to outputStream.</summary>
        public bool Concatenate(Stream[] inputStream, Stream outputStream)
        {
            // Any failure here throws, and true is the only value returned, whereas Aspose's
            // Concatenate by default reports a failure by returning false unless
            // AllowConcatenateExceptions is set, a property this stub does not have.
            if (inputStream == null) throw new ArgumentNullException(nameof(inputStream));
            if (outputStream == null) throw new ArgumentNullException(nameof(outputStream));
            using (var result = new PdfDocument())
            {
                foreach (var s in inputStream.Where(s => s != null))
                {
                    var src = PdfReader.Open(new MemoryStream(Document.ReadAll(s)), PdfDocumentOpenMode.Import);
                    foreach (var p in src.Pages) result.AddPage(p);
                }
                if (result.PageCount == 0) throw new InvalidOperationException("No pages to concatenate.");
                result.Save(outputStream, false);
            }
            return true;
        }

        public bool Concatenate(string[] inputFiles, string outputFile)
        {
            var streams = inputFiles.Select(f => (Stream)File.OpenRead(f)).ToArray();
            try
            {
                using (var o = File.Create(outputFile)) return Concatenate(streams, o);
            }
            finally
            {
                foreach (var s in streams) s.Dispose();
            }
        }
    }

    /// <summary>Digital signatures with PDFsharp's signature handler (PKCS#7 detached, SHA-256).</summary>
    public sealed partial class PdfFileSignature : SaveableFacade
    {
        private int _page;
        private System.Drawing.Rectangle _rect;
        private Signature _signature;
        private bool _visible;

        public Stream SignatureAppearanceStream { get; set; }

        public void Sign(int page, bool signatureVisible, System.Drawing.Rectangle annotRect, Signature signature)
        {
            Required();
            if (signature == null) throw new ArgumentNullException(nameof(signature), "No signature (certificate) was given.");
            if (page < 1 || page > Doc.Pages.Count) throw new ArgumentOutOfRangeException(nameof(page));
            _page = page;
            _visible = signatureVisible;
            _rect = annotRect;
            _signature = signature;
        }

        public override void Save(Stream destStream)
        {
            var doc = Required();
            if (_signature == null) { doc.Save(destStream); return; }
            var cert = _signature.LoadCertificate();
            var options = new DigitalSignatureOptions
            {
                ContactInfo = _signature.ContactInfo ?? "",
                Location = _signature.Location ?? "",
                Reason = _signature.Reason ?? "",
                PageIndex = _page - 1,
                Rectangle = _visible ? new XRect(_rect.X, _rect.Y, _rect.Width, _rect.Height) : new XRect(0, 0, 0, 0),
                AppearanceHandler = new Appearance(_signature, cert, ReadImage())
            };
            DigitalSignatureHandler.ForDocument(doc.Pdf, new PdfSharpDefaultSigner(cert, PdfMessageDigestType.SHA256, null), options);
            using (var ms = new MemoryStream())
            {
                doc.Pdf.Save(ms, false);
                if (destStream.CanSeek) { destStream.Position = 0; destStream.SetLength(0); }
                ms.Position = 0;
                ms.CopyTo(destStream);
                destStream.Flush();
            }
            doc.Touch();
        }

        public override void Save(string destFile)
        {
            using (var fs = File.Create(destFile)) Save(fs);
        }

        private byte[] ReadImage()
        {
            if (SignatureAppearanceStream == null) return null;
            if (SignatureAppearanceStream.CanSeek) SignatureAppearanceStream.Position = 0;
            var ms = new MemoryStream();
            SignatureAppearanceStream.CopyTo(ms);
            return ms.ToArray();
        }

        private sealed class Appearance : IAnnotationAppearanceHandler
        {
            private readonly Signature _sig;
            private readonly X509Certificate2 _cert;
            private readonly byte[] _image;

            public Appearance(Signature sig, X509Certificate2 cert, byte[] image) { _sig = sig; _cert = cert; _image = image; }

            public void DrawAppearance(XGraphics gfx, XRect rect)
            {
                // The appearance is drawn in the form's own space: origin at its top-left corner.
                rect = new XRect(0, 0, rect.Width, rect.Height);
                if (_image != null)
                {
                    gfx.DrawImage(PdfSharp.Drawing.XImage.FromStream(new MemoryStream(_image)), rect);
                    return;
                }
                var ca = _sig.CustomAppearance ?? new SignatureCustomAppearance();
                var font = PageDrawing.Font(ca.FontFamilyName, ca.FontSize, FontStyles.Regular);
                var lines = new List<string>
                {
                    $"{ca.DigitalSignedLabel} {_cert.GetNameInfo(X509NameType.SimpleName, false)}".Trim(),
                    $"{ca.DateSignedAtLabel} {_sig.Date.ToString(string.IsNullOrEmpty(ca.DateTimeFormat) ? "G" : ca.DateTimeFormat)}".Trim()
                };
                if (_sig.ShowProperties || ca.ShowReason) if (!string.IsNullOrEmpty(_sig.Reason)) lines.Add($"{ca.ReasonLabel} {_sig.Reason}".Trim());
                if (_sig.ShowProperties || ca.ShowLocation) if (!string.IsNullOrEmpty(_sig.Location)) lines.Add($"{ca.LocationLabel} {_sig.Location}".Trim());
                if (_sig.ShowProperties || ca.ShowContactInfo) if (!string.IsNullOrEmpty(_sig.ContactInfo)) lines.Add($"{ca.ContactInfoLabel} {_sig.ContactInfo}".Trim());
                double y = rect.Y;
                foreach (var l in lines)
                {
                    y += ca.FontSize + 2;
                    gfx.DrawString(l, font, XBrushes.Black, rect.X, y, XStringFormats.BaseLineLeft);
                }
            }
        }
    }
}
