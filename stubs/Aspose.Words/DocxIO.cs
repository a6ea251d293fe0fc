// Stand-in for Aspose.Words' docx reading and writing: hands on to DocumentFormat.OpenXml. Paragraphs, runs,
// tables, bookmarks, sections, headers/footers, styles and pictures are modelled; OOXML the model does not
// interpret (hyperlinks, fields, content controls, drawings read from a file) is kept and written back as read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Aspose.Words.Drawing;
using Aspose.Words.Tables;

namespace Aspose.Words
{
    public partial class UnsupportedFileFormatException : Exception { public UnsupportedFileFormatException(string m) : base(m) { } }
    public partial class IncorrectPasswordException : Exception { public IncorrectPasswordException(string m) : base(m) { } }
    public partial class FileCorruptedException : Exception { public FileCorruptedException(string m, Exception inner) : base(m, inner) { } }

    internal static partial class DocxIO
    {
        private const string RelNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        // ---------------------------------------------------------------- load
        public static void Load(Document doc, Stream stream, Loading.LoadOptions options)
        {
            var ms = new MemoryStream();
            if (stream.CanSeek) stream.Position = 0;   // Aspose reads the whole stream, wherever the caller left it
            stream.CopyTo(ms);
            var bytes = ms.ToArray();
            if (OoxmlCrypto.IsCompoundFile(bytes))
            {
                // An OLE compound file: a password-encrypted .docx (decrypted here) or a binary .doc (not read).
                bytes = OoxmlCrypto.Decrypt(bytes, options?.Password);
            }
            // Only ZIP-based input gets past this check, so a binary .doc, RTF, HTML or plain-text
            // stream throws UnsupportedFileFormatException in this stub, whereas Aspose.Words
            // detects those formats and loads them.
            if (bytes.Length < 4 || bytes[0] != 0x50 || bytes[1] != 0x4B)
                throw new UnsupportedFileFormatException("The file is not a .docx (OOXML) document.");
            doc.RemoveAllChildren();
            doc.SourcePackage = bytes;
            doc.OriginalLoadFormat = LoadFormat.Docx;
            try
            {
                using (var wd = WordprocessingDocument.Open(new MemoryStream(bytes), false))
                {
                    var main = wd.MainDocumentPart;
                    if (wd.DocumentType == WordprocessingDocumentType.Template) doc.OriginalLoadFormat = LoadFormat.Dotx;
                    ReadStyles(doc, main.StyleDefinitionsPart?.Styles);
                    ReadLists(doc, main.NumberingDefinitionsPart?.Numbering);
                    var settings = main.DocumentSettingsPart?.Settings;
                    bool evenOdd = settings?.GetFirstChild<W.EvenAndOddHeaders>() != null;
                    var prot = settings?.GetFirstChild<W.DocumentProtection>();
                    if (prot != null && (prot.Enforcement?.Value ?? false))
                        doc.ProtectionType = prot.Edit?.Value == W.DocumentProtectionValues.ReadOnly ? ProtectionType.ReadOnly
                            : prot.Edit?.Value == W.DocumentProtectionValues.Comments ? ProtectionType.AllowOnlyComments
                            : prot.Edit?.Value == W.DocumentProtectionValues.Forms ? ProtectionType.AllowOnlyFormFields
                            : prot.Edit?.Value == W.DocumentProtectionValues.TrackedChanges ? ProtectionType.AllowOnlyRevisions : ProtectionType.NoProtection;
                    var reader = new Reader(doc, main);
                    var body = main.Document.Body;
                    var section = new Section(doc); var sbody = new Body(doc); section.AppendChild(sbody);
                    foreach (var el in body.ChildElements)
                    {
                        if (el is W.SectionProperties lastSp) { ApplySectPr(reader, section, lastSp, evenOdd); continue; }
                        var node = reader.Block(el, main);
                        if (node != null) sbody.AppendChild(node);
                        var sp = (el as W.Paragraph)?.ParagraphProperties?.SectionProperties;
                        if (sp != null)
                        {
                            ApplySectPr(reader, section, sp, evenOdd);
                            doc.AppendChild(section);
                            section = new Section(doc); sbody = new Body(doc); section.AppendChild(sbody);
                        }
                    }
                    doc.AppendChild(section);
                }
            }
            catch (OpenXmlPackageException e) { throw new FileCorruptedException("The document could not be read: " + e.Message, e); }
        }

        private static void ReadStyles(Document doc, W.Styles styles)
        {
            if (styles == null) return;
            foreach (var s in styles.Elements<W.Style>())
            {
                var type = s.Type?.Value == W.StyleValues.Character ? StyleType.Character : s.Type?.Value == W.StyleValues.Table ? StyleType.Table
                    : s.Type?.Value == W.StyleValues.Numbering ? StyleType.List : StyleType.Paragraph;
                var id = s.StyleId?.Value;
                var name = s.StyleName?.Val?.Value ?? id;
                if (name == "heading 1" || (name?.StartsWith("heading ") ?? false)) name = "Heading " + name.Substring(8);
                if (name == "Default Paragraph Font" || name == "Normal Table" || name == "Normal") { }
                var st = doc.Styles.AddLoaded(type, name, id, s.OuterXml);
                st.BaseStyleName = s.BasedOn?.Val?.Value;
                var rp = s.StyleRunProperties;
                if (rp != null)
                {
                    if (rp.Bold != null) st.Font._bold = rp.Bold.Val?.Value ?? true;
                    if (rp.Italic != null) st.Font._italic = rp.Italic.Val?.Value ?? true;
                    if (rp.FontSize?.Val != null && double.TryParse(rp.FontSize.Val.Value, out var hs)) st.Font._size = hs / 2;
                    if (rp.RunFonts?.Ascii != null) st.Font._name = rp.RunFonts.Ascii.Value;
                }
                var jc = s.StyleParagraphProperties?.Justification?.Val;
                if (jc != null) st.ParagraphFormat._alignment = Align(jc.Value);
            }
            // Resolve base styles so inherited formatting reads through.
            foreach (var st in doc.Styles)
            {
                var b = doc.Styles.ById(st.BaseStyleName);
                if (b != null)
                {
                    st.BaseStyleName = b.Name;
                    // Only bold, size and font name are copied down from the base style here, so
                    // an inherited italic, colour or alignment stays unset in this stub, whereas
                    // Aspose.Words resolves every inherited attribute when the style's formatting
                    // is read.
                    st.Font._bold = st.Font._bold ?? b.Font._bold; st.Font._size = st.Font._size ?? b.Font._size; st.Font._name = st.Font._name ?? b.Font._name;
                }
            }
        }

        private static void ReadLists(Document doc, W.Numbering numbering)
        {
            if (numbering == null) return;
            foreach (var num in numbering.Elements<W.NumberingInstance>())
            {
                int aid = num.AbstractNumId?.Val?.Value ?? -1;
                var abs = numbering.Elements<W.AbstractNum>().FirstOrDefault(a => a.AbstractNumberId?.Value == aid);
                doc.Lists.Items.Add(new Lists.List(doc, num.NumberID?.Value ?? 0, aid, num.OuterXml, abs?.OuterXml));
            }
        }

        private static void WriteLists(Document doc, MainDocumentPart main)
        {
            var added = doc.Lists.Where(l => l.Added).ToList();
            if (added.Count == 0) return;
            var part = main.NumberingDefinitionsPart ?? main.AddNewPart<NumberingDefinitionsPart>();
            if (part.Numbering == null) part.Numbering = new W.Numbering();
            var numbering = part.Numbering;
            // Identifiers are made unique against what the part already holds.
            int nextAbs = numbering.Elements<W.AbstractNum>().Select(a => a.AbstractNumberId?.Value ?? 0).DefaultIfEmpty(-1).Max() + 1;
            int nextNum = numbering.Elements<W.NumberingInstance>().Select(n => n.NumberID?.Value ?? 0).DefaultIfEmpty(0).Max() + 1;
            foreach (var l in added)
            {
                if (l.AbstractXml == null || l.NumXml == null) continue;
                var abs = new W.AbstractNum(l.AbstractXml) { AbstractNumberId = nextAbs };
                abs.RemoveAllChildren<W.Nsid>();
                var lastAbs = numbering.Elements<W.AbstractNum>().LastOrDefault();
                if (lastAbs != null) numbering.InsertAfter(abs, lastAbs); else numbering.PrependChild(abs);
                var num = new W.NumberingInstance(l.NumXml) { NumberID = nextNum };
                num.AbstractNumId = new W.AbstractNumId { Val = nextAbs };
                numbering.AppendChild(num);
                l.ListId = nextNum; l.AbstractId = nextAbs; l.Added = false;
                nextAbs++; nextNum++;
            }
            numbering.Save();
        }

        private static ParagraphAlignment Align(W.JustificationValues v)
            => v == W.JustificationValues.Center ? ParagraphAlignment.Center : v == W.JustificationValues.Right || v == W.JustificationValues.End ? ParagraphAlignment.Right
             : v == W.JustificationValues.Both ? ParagraphAlignment.Justify : v == W.JustificationValues.Distribute ? ParagraphAlignment.Distributed : ParagraphAlignment.Left;

        private static void ApplySectPr(Reader reader, Section section, W.SectionProperties sp, bool evenOdd)
        {
            var ps = section.PageSetup;
            var sz = sp.GetFirstChild<W.PageSize>();
            if (sz?.Width != null) ps.PageWidth = sz.Width.Value / 20.0;
            if (sz?.Height != null) ps.PageHeight = sz.Height.Value / 20.0;
            if (sz?.Orient?.Value == W.PageOrientationValues.Landscape) ps.Orientation = Orientation.Landscape;
            var m = sp.GetFirstChild<W.PageMargin>();
            if (m != null)
            {
                if (m.Top != null) ps.TopMargin = Math.Abs(m.Top.Value) / 20.0;
                if (m.Bottom != null) ps.BottomMargin = Math.Abs(m.Bottom.Value) / 20.0;
                if (m.Left != null) ps.LeftMargin = m.Left.Value / 20.0;
                if (m.Right != null) ps.RightMargin = m.Right.Value / 20.0;
                if (m.Header != null) ps.HeaderDistance = m.Header.Value / 20.0;
                if (m.Footer != null) ps.FooterDistance = m.Footer.Value / 20.0;
            }
            var t = sp.GetFirstChild<W.SectionType>()?.Val?.Value;
            ps.SectionStart = t == W.SectionMarkValues.Continuous ? SectionStart.Continuous : t == W.SectionMarkValues.EvenPage ? SectionStart.EvenPage
                : t == W.SectionMarkValues.OddPage ? SectionStart.OddPage : t == W.SectionMarkValues.NextColumn ? SectionStart.NewColumn : SectionStart.NewPage;
            ps.DifferentFirstPageHeaderFooter = sp.GetFirstChild<W.TitlePage>() != null;
            ps.OddAndEvenPagesHeaderFooter = evenOdd;
            foreach (var hr in sp.Elements<W.HeaderReference>())
            {
                var type = hr.Type?.Value == W.HeaderFooterValues.First ? HeaderFooterType.HeaderFirst : hr.Type?.Value == W.HeaderFooterValues.Even ? HeaderFooterType.HeaderEven : HeaderFooterType.HeaderPrimary;
                if (reader.Main.TryGetPartById(hr.Id, out var part) && part is HeaderPart hp && hp.Header != null)
                    section.AppendChild(reader.Story(new HeaderFooter(reader.Doc, type), hp.Header.ChildElements, hp));
            }
            foreach (var fr in sp.Elements<W.FooterReference>())
            {
                var type = fr.Type?.Value == W.HeaderFooterValues.First ? HeaderFooterType.FooterFirst : fr.Type?.Value == W.HeaderFooterValues.Even ? HeaderFooterType.FooterEven : HeaderFooterType.FooterPrimary;
                if (reader.Main.TryGetPartById(fr.Id, out var part) && part is FooterPart fp && fp.Footer != null)
                    section.AppendChild(reader.Story(new HeaderFooter(reader.Doc, type), fp.Footer.ChildElements, fp));
            }
            var raw = (W.SectionProperties)sp.CloneNode(true);
            foreach (var e in raw.Elements<W.HeaderReference>().Cast<OpenXmlElement>().Concat(raw.Elements<W.FooterReference>()).ToList()) e.Remove();
            section.RawSectPr = raw;
        }

        private class Reader
        {
            public readonly Document Doc; public readonly MainDocumentPart Main;
            public Reader(Document doc, MainDocumentPart main) { Doc = doc; Main = main; }

            public T Story<T>(T story, IEnumerable<OpenXmlElement> elements, OpenXmlPart part) where T : CompositeNode
            {
                foreach (var el in elements) { var n = Block(el, part); if (n != null) story.AppendChild(n); }
                return story;
            }

            public Node Block(OpenXmlElement el, OpenXmlPart part)
            {
                switch (el)
                {
                    case W.Paragraph p: return Para(p, part);
                    case W.Table t: return Table(t, part);
                    case W.SectionProperties _: return null;
                    case W.BookmarkStart bs: return null;
                    case W.BookmarkEnd be: return null;
                    default:
                        // Block content controls and the like: their paragraphs' text, each ending with a paragraph break.
                        var paras = el.Descendants<W.Paragraph>().ToList();
                        var text = paras.Count > 0 ? string.Concat(paras.Select(p => p.InnerText + ControlChar.ParagraphBreak)) : el.InnerText;
                        // Block-level content controls and other unmodelled elements become opaque
                        // raw nodes in this stub, unlike Aspose.Words, which gives content
                        // controls their own StructuredDocumentTag nodes with editable children.
                        return new RawNode(Doc, el.OuterXml, text);
                }
            }

            private Table Table(W.Table t, OpenXmlPart part)
            {
                var table = new Table(Doc);
                table.RawProperties = (W.TableProperties)t.GetFirstChild<W.TableProperties>()?.CloneNode(true);
                table.RawGrid = (W.TableGrid)t.GetFirstChild<W.TableGrid>()?.CloneNode(true);
                var styleId = table.RawProperties?.TableStyle?.Val?.Value;
                table.StyleRef = Doc.Styles.ById(styleId);
                table.Title = table.RawProperties?.GetFirstChild<W.TableCaption>()?.Val?.Value;
                table.Description = table.RawProperties?.GetFirstChild<W.TableDescription>()?.Val?.Value;
                foreach (var tr in t.Elements<W.TableRow>())
                {
                    var row = table.AppendChild(new Row(Doc));
                    row.RawProperties = (W.TableRowProperties)tr.TableRowProperties?.CloneNode(true);
                    if (tr.TableRowProperties?.GetFirstChild<W.CantSplit>() != null) row.RowFormat.AllowBreakAcrossPages = false;
                    if (tr.TableRowProperties?.GetFirstChild<W.TableHeader>() != null) row.RowFormat.HeadingFormat = true;
                    foreach (var tc in tr.Elements<W.TableCell>())
                    {
                        var cell = row.AppendChild(new Cell(Doc));
                        cell.RawProperties = (W.TableCellProperties)tc.TableCellProperties?.CloneNode(true);
                        foreach (var el in tc.ChildElements.Where(e => !(e is W.TableCellProperties)))
                        {
                            var n = Block(el, part); if (n != null) cell.AppendChild(n);
                        }
                    }
                }
                return table;
            }

            private Paragraph Para(W.Paragraph p, OpenXmlPart part)
            {
                var para = new Paragraph(Doc);
                var pPr = p.ParagraphProperties;
                if (pPr != null)
                {
                    var raw = (W.ParagraphProperties)pPr.CloneNode(true);
                    para.ParagraphFormat._style = Doc.Styles.ById(raw.ParagraphStyleId?.Val?.Value);
                    if (raw.Justification?.Val != null) para.ParagraphFormat._alignment = Align(raw.Justification.Val.Value);
                    if (raw.PageBreakBefore != null) para.ParagraphFormat.PageBreakBefore = raw.PageBreakBefore.Val?.Value ?? true;
                    raw.ParagraphStyleId = null; raw.Justification = null; raw.SectionProperties = null; raw.PageBreakBefore = null;
                    var markRpr = raw.ParagraphMarkRunProperties;
                    if (markRpr != null)
                    {
                        var rs = markRpr.GetFirstChild<W.RunStyle>()?.Val?.Value;
                        para.ParagraphBreakFont._style = Doc.Styles.ById(rs);
                    }
                    para.RawProperties = raw;
                }
                Inline(para, p.ChildElements, part);
                return para;
            }

            private void Inline(Paragraph para, IEnumerable<OpenXmlElement> elements, OpenXmlPart part)
            {
                foreach (var el in elements)
                {
                    switch (el)
                    {
                        case W.ParagraphProperties _: break;
                        case W.Run r: RunNodes(para, r, part); break;
                        case W.BookmarkStart bs:
                            if (bs.Name?.Value != null && bs.Name.Value != "_GoBack") para.AppendChild(new BookmarkStart(Doc, bs.Name.Value) { Id = bs.Id?.Value });
                            break;
                        case W.BookmarkEnd be:
                            var start = Doc.GetChildNodes(NodeType.BookmarkStart, true).Cast<BookmarkStart>().Concat(para.Children.OfType<BookmarkStart>()).FirstOrDefault(b => b.Id == be.Id?.Value);
                            var open = start ?? OpenStarts.FirstOrDefault(b => b.Id == be.Id?.Value);
                            if (open != null) para.AppendChild(new BookmarkEnd(Doc, open.Name) { Id = be.Id?.Value });
                            break;
                        case W.CustomXmlRun _:
                        case W.InsertedRun _:
                            Inline(para, el.ChildElements, part); break;
                        case W.ProofError _: break;
                        // Inline hyperlinks, content controls and other unmodelled elements are
                        // kept as one raw node with only their text, unlike Aspose.Words, which
                        // turns them into field or StructuredDocumentTag nodes whose runs can be
                        // edited.
                        default: para.AppendChild(new RawNode(Doc, el.OuterXml, el.InnerText)); break;
                    }
                }
                foreach (var b in para.Children.OfType<BookmarkStart>()) OpenStarts.Add(b);
            }
            private readonly List<BookmarkStart> OpenStarts = new List<BookmarkStart>();

            private void RunNodes(Paragraph para, W.Run r, OpenXmlPart part)
            {
                var rPr = r.RunProperties;
                Run Make()
                {
                    var run = new Run(Doc, "");
                    if (rPr != null)
                    {
                        var raw = (W.RunProperties)rPr.CloneNode(true);
                        run.Font._style = Doc.Styles.ById(raw.RunStyle?.Val?.Value);
                        if (raw.Bold != null) run.Font._bold = raw.Bold.Val?.Value ?? true;
                        if (raw.Italic != null) run.Font._italic = raw.Italic.Val?.Value ?? true;
                        if (raw.FontSize?.Val != null && double.TryParse(raw.FontSize.Val.Value, out var hs)) run.Font._size = hs / 2;
                        if (raw.RunFonts?.Ascii != null) run.Font._name = raw.RunFonts.Ascii.Value;
                        if (raw.Color?.Val != null && raw.Color.Val.Value != "auto" && raw.Color.Val.Value.Length == 6)
                            run.Font._color = System.Drawing.Color.FromArgb(Convert.ToInt32(raw.Color.Val.Value, 16) | unchecked((int)0xFF000000));
                        // Any underline other than none is read as Underline.Single in this stub,
                        // unlike Aspose.Words, which keeps the specific kind such as Double,
                        // Dotted or Wavy.
                        if (raw.Underline?.Val != null) run.Font._underline = raw.Underline.Val.Value == W.UnderlineValues.None ? Underline.None : Underline.Single;
                        raw.RunStyle = null; raw.Bold = null; raw.Italic = null; raw.FontSize = null; raw.Color = null; raw.Underline = null;
                        run.RawProperties = raw;
                    }
                    return run;
                }
                var cur = Make(); var sb = new StringBuilder();
                void Flush() { if (sb.Length > 0) { cur.Text = sb.ToString(); para.AppendChild(cur); cur = Make(); sb.Clear(); } }
                foreach (var c in r.ChildElements)
                {
                    switch (c)
                    {
                        case W.RunProperties _: break;
                        case W.Text t: sb.Append(t.Text); break;
                        case W.TabChar _: sb.Append('\t'); break;
                        case W.Break br:
                            sb.Append(br.Type?.Value == W.BreakValues.Page ? '\f' : br.Type?.Value == W.BreakValues.Column ? '\u000e' : '\v'); break;
                        case W.CarriageReturn _: sb.Append('\v'); break;
                        case W.NoBreakHyphen _: sb.Append('\u001e'); break;
                        case W.Drawing _:
                        case W.Picture _:
                        case AlternateContent _ when c.Descendants<W.Drawing>().Any() || c.Descendants<W.Picture>().Any():
                            Flush();
                            para.AppendChild(ReadShape(c, r, part));
                            break;
                        case W.LastRenderedPageBreak _: break;
                        default:
                            // Field characters, field codes, symbols, footnote references...: kept as read.
                            Flush();
                            var keep = new W.Run(); if (rPr != null) keep.AppendChild(rPr.CloneNode(true)); keep.AppendChild(c.CloneNode(true));
                            // Field characters, field codes and footnote references stay raw XML
                            // runs in this stub, unlike Aspose.Words, which represents fields as
                            // FieldStart, FieldSeparator and FieldEnd nodes and footnotes as
                            // Footnote nodes.
                            para.AppendChild(new RawNode(Doc, keep.OuterXml, c is W.FieldCode ? "" : c.InnerText));
                            break;
                    }
                }
                Flush();
            }

            private Shape ReadShape(OpenXmlElement el, W.Run r, OpenXmlPart part)
            {
                var xml = el.OuterXml;
                // The shape kind is picked from substrings of the XML, so every drawing without a
                // text path or text box reads as ShapeType.Image in this stub, unlike
                // Aspose.Words, which gives each shape its real ShapeType, such as Rectangle.
                var isText = xml.Contains("textpath") ? ShapeType.TextPlainText : xml.Contains("txbx") ? ShapeType.TextBox : ShapeType.Image;
                var shape = new Shape(Doc, isText);
                var wrap = new W.Run(); if (r.RunProperties != null) wrap.AppendChild(r.RunProperties.CloneNode(true)); wrap.AppendChild(el.CloneNode(true));
                shape.RawXml = wrap.OuterXml;
                var name = Regex.Match(xml, "<wp:docPr[^>]*\\bname=\"([^\"]*)\"").Groups[1].Value;
                if (string.IsNullOrEmpty(name)) name = Regex.Match(xml, "<v:shape [^>]*\\bid=\"([^\"]*)\"").Groups[1].Value;
                shape.Name = System.Net.WebUtility.HtmlDecode(name);
                var alt = Regex.Match(xml, "<wp:docPr[^>]*\\bdescr=\"([^\"]*)\"").Groups[1].Value;
                if (string.IsNullOrEmpty(alt)) alt = Regex.Match(xml, "<v:(?:shape|rect|roundrect|oval|image) [^>]*\\balt=\"([^\"]*)\"").Groups[1].Value;
                shape.AlternativeText = System.Net.WebUtility.HtmlDecode(alt);
                shape.Title = System.Net.WebUtility.HtmlDecode(Regex.Match(xml, "<wp:docPr[^>]*\\btitle=\"([^\"]*)\"").Groups[1].Value);
                if (isText == ShapeType.TextPlainText) shape.TextPath.Text = System.Net.WebUtility.HtmlDecode(Regex.Match(xml, "<v:textpath [^>]*\\bstring=\"([^\"]*)\"").Groups[1].Value);
                var ext = Regex.Match(xml, "<wp:extent cx=\"(\\d+)\" cy=\"(\\d+)\"");
                if (ext.Success) { shape.Width = long.Parse(ext.Groups[1].Value) / 12700.0; shape.Height = long.Parse(ext.Groups[2].Value) / 12700.0; }
                // Wrapping is read as either Inline or None in this stub, unlike Aspose.Words,
                // which also distinguishes Square, Tight, Through and TopBottom.
                shape.WrapType = xml.Contains("<wp:inline") ? WrapType.Inline : WrapType.None;
                // Text box content becomes the shape's children (editable); it is written back into the kept XML.
                var txbx = el.Descendants<W.TextBoxContent>().FirstOrDefault();
                if (txbx != null)
                {
                    shape.HasTextBoxContent = true;
                    foreach (var b in txbx.ChildElements) { var n = Block(b, part); if (n != null) shape.AppendChild(n); }
                }
                var rid = Regex.Match(xml, "r:(?:embed|id)=\"([^\"]+)\"").Groups[1].Value;
                if (rid.Length > 0)
                {
                    try
                    {
                        if (part.GetPartById(rid) is ImagePart ip)
                            using (var s = ip.GetStream()) shape.ImageData.SetImage(s);
                    }
                    catch (ArgumentOutOfRangeException) { }
                    catch (KeyNotFoundException) { }
                }
                return shape;
            }
        }

        // ---------------------------------------------------------------- save
        public static void Save(Document doc, Stream output, Saving.OoxmlSaveOptions options)
        {
            var ms = new MemoryStream();
            WordprocessingDocument wd;
            if (doc.SourcePackage != null)
            {
                ms.Write(doc.SourcePackage, 0, doc.SourcePackage.Length); ms.Position = 0;
                wd = WordprocessingDocument.Open(ms, true);
            }
            else
            {
                wd = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document);
                var m = wd.AddMainDocumentPart(); m.Document = new W.Document(new W.Body());
                m.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles();
                m.AddNewPart<DocumentSettingsPart>().Settings = new W.Settings();
            }
            using (wd)
            {
                var main = wd.MainDocumentPart;
                if (options?.SaveFormat == SaveFormat.Dotx || options?.SaveFormat == SaveFormat.Dotm)
                    wd.ChangeDocumentType(WordprocessingDocumentType.Template);
                else if (wd.DocumentType == WordprocessingDocumentType.Template)
                    wd.ChangeDocumentType(WordprocessingDocumentType.Document);
                foreach (var hp in main.HeaderParts.ToList()) main.DeletePart(hp);
                foreach (var fp in main.FooterParts.ToList()) main.DeletePart(fp);
                WriteStyles(doc, main);
                WriteLists(doc, main);
                var settingsPart = main.DocumentSettingsPart ?? main.AddNewPart<DocumentSettingsPart>();
                if (settingsPart.Settings == null) settingsPart.Settings = new W.Settings();
                var settings = settingsPart.Settings;
                settings.GetFirstChild<W.DocumentProtection>()?.Remove();
                if (doc.ProtectionType != ProtectionType.NoProtection)
                    settings.PrependChild(new W.DocumentProtection
                    {
                        Edit = doc.ProtectionType == ProtectionType.ReadOnly ? W.DocumentProtectionValues.ReadOnly : doc.ProtectionType == ProtectionType.AllowOnlyComments ? W.DocumentProtectionValues.Comments
                            : doc.ProtectionType == ProtectionType.AllowOnlyFormFields ? W.DocumentProtectionValues.Forms : W.DocumentProtectionValues.TrackedChanges,
                        Enforcement = true
                    });
                bool evenOdd = doc.Sections.ToArray().Any(s => s.PageSetup.OddAndEvenPagesHeaderFooter);
                settings.GetFirstChild<W.EvenAndOddHeaders>()?.Remove();
                if (evenOdd) settings.AppendChild(new W.EvenAndOddHeaders());

                var writer = new Writer(doc, main);
                var body = new W.Body();
                var sections = doc.Sections.ToArray();
                for (int i = 0; i < sections.Length; i++)
                {
                    var s = sections[i];
                    W.Paragraph lastPara = null;
                    foreach (var n in s.Body?.Children ?? new List<Node>())
                    {
                        var el = writer.Block(n, main);
                        if (el != null) { body.AppendChild(el); lastPara = el as W.Paragraph; }
                    }
                    var sp = writer.SectPr(s);
                    if (i < sections.Length - 1)
                    {
                        if (lastPara == null || body.LastChild != lastPara) { lastPara = new W.Paragraph(); body.AppendChild(lastPara); }
                        if (lastPara.ParagraphProperties == null) lastPara.PrependChild(new W.ParagraphProperties());
                        lastPara.ParagraphProperties.SectionProperties = sp;
                    }
                    else
                    {
                        if (!(body.LastChild is W.Paragraph)) body.AppendChild(new W.Paragraph());
                        body.AppendChild(sp);
                    }
                }
                if (sections.Length == 0) body.AppendChild(new W.Paragraph());
                main.Document.Body = body;
                main.Document.Save();
            }
            ms.Position = 0;
            if (!string.IsNullOrEmpty(options?.Password)) { OoxmlCrypto.Encrypt(ms.ToArray(), options.Password, output); return; }
            ms.CopyTo(output);
        }

        private static void WriteStyles(Document doc, MainDocumentPart main)
        {
            var part = main.StyleDefinitionsPart ?? main.AddNewPart<StyleDefinitionsPart>();
            var old = part.Styles ?? new W.Styles();
            var styles = new W.Styles();
            if (old.DocDefaults != null) styles.AppendChild(old.DocDefaults.CloneNode(true));
            if (old.LatentStyles != null) styles.AppendChild(old.LatentStyles.CloneNode(true));
            foreach (var st in doc.Styles)
            {
                W.Style ws;
                if (st.RawXml != null) { ws = new W.Style(st.RawXml); ApplyStyleModel(doc, st, ws); }
                else
                {
                    ws = new W.Style
                    {
                        Type = st.Type == StyleType.Character ? W.StyleValues.Character : st.Type == StyleType.Table ? W.StyleValues.Table : st.Type == StyleType.List ? W.StyleValues.Numbering : W.StyleValues.Paragraph,
                        StyleId = st.StyleId, CustomStyle = !st.BuiltIn
                    };
                    ws.AppendChild(new W.StyleName { Val = st.Name });
                    var baseSt = doc.Styles[st.BaseStyleName];
                    if (baseSt != null) ws.AppendChild(new W.BasedOn { Val = baseSt.StyleId });
                    if (st.ParagraphFormat._alignment != null && st.Type == StyleType.Paragraph)
                        ws.AppendChild(new W.StyleParagraphProperties(new W.Justification { Val = Jc(st.ParagraphFormat.Alignment) }));
                    var rp = new W.StyleRunProperties();
                    if (st.Font._name != null) rp.RunFonts = new W.RunFonts { Ascii = st.Font._name, HighAnsi = st.Font._name };
                    if (st.Font._bold != null) rp.Bold = new W.Bold { Val = st.Font._bold.Value };
                    if (st.Font._italic != null) rp.Italic = new W.Italic { Val = st.Font._italic.Value };
                    if (st.Font._color != null && st.Font._color.Value != System.Drawing.Color.Empty) rp.Color = new W.Color { Val = Hex(st.Font._color.Value) };
                    if (st.Font._size != null) rp.FontSize = new W.FontSize { Val = ((int)Math.Round(st.Font._size.Value * 2)).ToString() };
                    if (rp.HasChildren) ws.AppendChild(rp);
                }
                ws.StyleName = new W.StyleName { Val = WordName(st.Name) };
                styles.AppendChild(ws);
            }
            part.Styles = styles;
        }
        /// <summary>Writes the style's current values (possibly edited after loading) over the XML it was read from.</summary>
        private static void ApplyStyleModel(Document doc, Style st, W.Style ws)
        {
            var baseSt = doc.Styles[st.BaseStyleName];
            if (baseSt != null) ws.BasedOn = new W.BasedOn { Val = baseSt.StyleId };
            if (st.ParagraphFormat._alignment != null && st.Type == StyleType.Paragraph)
            {
                var pp = ws.StyleParagraphProperties ?? (ws.StyleParagraphProperties = new W.StyleParagraphProperties());
                pp.Justification = new W.Justification { Val = Jc(st.ParagraphFormat.Alignment) };
            }
            var rp = ws.StyleRunProperties ?? new W.StyleRunProperties();
            if (st.Font._name != null) rp.RunFonts = new W.RunFonts { Ascii = st.Font._name, HighAnsi = st.Font._name };
            if (st.Font._bold != null) rp.Bold = new W.Bold { Val = st.Font._bold.Value };
            if (st.Font._italic != null) rp.Italic = new W.Italic { Val = st.Font._italic.Value };
            if (st.Font._color != null && st.Font._color.Value != System.Drawing.Color.Empty) rp.Color = new W.Color { Val = Hex(st.Font._color.Value) };
            if (st.Font._size != null) rp.FontSize = new W.FontSize { Val = ((int)Math.Round(st.Font._size.Value * 2)).ToString() };
            if (ws.StyleRunProperties == null && rp.HasChildren) ws.StyleRunProperties = rp;
        }
        private static string WordName(string name) => name != null && Regex.IsMatch(name, "^Heading [1-9]$") ? "heading " + name.Substring(8) : name;
        internal static string Hex(System.Drawing.Color c) => $"{c.R:X2}{c.G:X2}{c.B:X2}";
        private static W.JustificationValues Jc(ParagraphAlignment a)
            => a == ParagraphAlignment.Center ? W.JustificationValues.Center : a == ParagraphAlignment.Right ? W.JustificationValues.Right
             : a == ParagraphAlignment.Justify ? W.JustificationValues.Both : a == ParagraphAlignment.Distributed ? W.JustificationValues.Distribute : W.JustificationValues.Left;

        private class Writer
        {
            private readonly Document _doc; private readonly MainDocumentPart _main;
            private int _bookmarkId = 1, _shapeId = 1000;
            private readonly Dictionary<string, int> _bmIds = new Dictionary<string, int>();
            public Writer(Document doc, MainDocumentPart main) { _doc = doc; _main = main; }

            public W.SectionProperties SectPr(Section s)
            {
                var sp = (W.SectionProperties)s.RawSectPr?.CloneNode(true) ?? new W.SectionProperties();
                var ps = s.PageSetup;
                foreach (var hf in s.HeadersFooters.ToArray())
                {
                    var t = hf.HeaderFooterType;
                    var kind = t == HeaderFooterType.HeaderFirst || t == HeaderFooterType.FooterFirst ? W.HeaderFooterValues.First
                        : t == HeaderFooterType.HeaderEven || t == HeaderFooterType.FooterEven ? W.HeaderFooterValues.Even : W.HeaderFooterValues.Default;
                    if (hf.IsHeader)
                    {
                        var hp = _main.AddNewPart<HeaderPart>();
                        var h = new W.Header(); foreach (var n in hf.Children) { var el = Block(n, hp); if (el != null) h.AppendChild(el); }
                        if (!(h.LastChild is W.Paragraph) && !(h.LastChild is W.Table) || h.LastChild is W.Table) h.AppendChild(new W.Paragraph());
                        hp.Header = h; h.Save();
                        sp.PrependChild(new W.HeaderReference { Type = kind, Id = _main.GetIdOfPart(hp) });
                    }
                    else
                    {
                        var fp = _main.AddNewPart<FooterPart>();
                        var f = new W.Footer(); foreach (var n in hf.Children) { var el = Block(n, fp); if (el != null) f.AppendChild(el); }
                        if (!f.HasChildren || f.LastChild is W.Table) f.AppendChild(new W.Paragraph());
                        fp.Footer = f; f.Save();
                        sp.PrependChild(new W.FooterReference { Type = kind, Id = _main.GetIdOfPart(fp) });
                    }
                }
                // Header/footer references must come first in sectPr: headers, then footers.
                var refs = sp.Elements<W.FooterReference>().Cast<OpenXmlElement>().ToList(); foreach (var r in refs) { r.Remove(); sp.PrependChild(r); }
                var hrefs = sp.Elements<W.HeaderReference>().Cast<OpenXmlElement>().ToList(); foreach (var r in hrefs) { r.Remove(); sp.PrependChild(r); }
                var type = ps.SectionStart == SectionStart.Continuous ? W.SectionMarkValues.Continuous : ps.SectionStart == SectionStart.EvenPage ? W.SectionMarkValues.EvenPage
                    : ps.SectionStart == SectionStart.OddPage ? W.SectionMarkValues.OddPage : ps.SectionStart == SectionStart.NewColumn ? W.SectionMarkValues.NextColumn : W.SectionMarkValues.NextPage;
                SetChild(sp, new W.SectionType { Val = type });
                SetChild(sp, new W.PageSize { Width = (UInt32Value)(uint)Math.Round(ps.PageWidth * 20), Height = (UInt32Value)(uint)Math.Round(ps.PageHeight * 20), Orient = ps.Orientation == Orientation.Landscape ? W.PageOrientationValues.Landscape : (EnumValue<W.PageOrientationValues>)null });
                var pm = sp.GetFirstChild<W.PageMargin>();
                SetChild(sp, new W.PageMargin { Top = (int)Math.Round(ps.TopMargin * 20), Bottom = (int)Math.Round(ps.BottomMargin * 20), Left = (uint)Math.Round(ps.LeftMargin * 20), Right = (uint)Math.Round(ps.RightMargin * 20), Header = (uint)Math.Round(ps.HeaderDistance * 20), Footer = (uint)Math.Round(ps.FooterDistance * 20), Gutter = pm?.Gutter ?? 0U });
                sp.GetFirstChild<W.TitlePage>()?.Remove();
                if (ps.DifferentFirstPageHeaderFooter || s.HeadersFooters[HeaderFooterType.HeaderFirst] != null) SetChild(sp, new W.TitlePage());
                return sp;
            }
            /// <summary>Replaces or adds a sectPr child, keeping the schema order of the known children.</summary>
            private static void SetChild<T>(W.SectionProperties sp, T el) where T : OpenXmlElement
            {
                var existing = sp.GetFirstChild<T>();
                if (existing != null) { sp.ReplaceChild(el, existing); return; }
                var order = new[] { typeof(W.HeaderReference), typeof(W.FooterReference), typeof(W.FootnoteProperties), typeof(W.EndnoteProperties), typeof(W.SectionType), typeof(W.PageSize), typeof(W.PageMargin), typeof(W.PaperSource), typeof(W.PageBorders), typeof(W.LineNumberType), typeof(W.PageNumberType), typeof(W.Columns), typeof(W.FormProtection), typeof(W.VerticalTextAlignmentOnPage), typeof(W.NoEndnote), typeof(W.TitlePage) };
                int idx = Array.IndexOf(order, typeof(T));
                OpenXmlElement after = null;
                foreach (var c in sp.ChildElements) { int ci = Array.IndexOf(order, c.GetType()); if (ci >= 0 && ci < idx) after = c; }
                if (after == null) sp.PrependChild(el); else sp.InsertAfter(el, after);
            }

            public OpenXmlElement Block(Node n, OpenXmlPart part)
            {
                switch (n)
                {
                    case Paragraph p: return Para(p, part);
                    case Table t: return Table(t, part);
                    case RawNode r: return Parse(r.Xml);
                    default: return null;
                }
            }

            private static OpenXmlElement Parse(string xml)
            {
                // Wrap in a body so the SDK knows the element type from its context.
                var holder = new W.Body(); holder.InnerXml = xml; var el = holder.FirstChild; el?.Remove(); return el;
            }

            private W.Table Table(Table t, OpenXmlPart part)
            {
                var wt = new W.Table();
                var tp = (W.TableProperties)t.RawProperties?.CloneNode(true) ?? new W.TableProperties(new W.TableWidth { Width = "0", Type = W.TableWidthUnitValues.Auto });
                if (t.StyleRef != null) tp.TableStyle = new W.TableStyle { Val = t.StyleRef.StyleId };
                if (t.RawProperties == null && t.StyleRef == null)
                    tp.TableBorders = new W.TableBorders(new W.TopBorder { Val = W.BorderValues.Single, Size = 4 }, new W.LeftBorder { Val = W.BorderValues.Single, Size = 4 },
                        new W.BottomBorder { Val = W.BorderValues.Single, Size = 4 }, new W.RightBorder { Val = W.BorderValues.Single, Size = 4 },
                        new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4 }, new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4 });
                tp.RemoveAllChildren<W.TableCaption>(); tp.RemoveAllChildren<W.TableDescription>();
                if (!string.IsNullOrEmpty(t.Title)) tp.AppendChild(new W.TableCaption { Val = t.Title });
                if (!string.IsNullOrEmpty(t.Description)) tp.AppendChild(new W.TableDescription { Val = t.Description });
                wt.AppendChild(tp);
                int cols = t.Rows.ToArray().Select(r => r.Cells.Count).DefaultIfEmpty(1).Max();
                var grid = (W.TableGrid)t.RawGrid?.CloneNode(true);
                if (grid == null || grid.Elements<W.GridColumn>().Count() != cols)
                {
                    grid = new W.TableGrid();
                    for (int i = 0; i < cols; i++) grid.AppendChild(new W.GridColumn { Width = (9000 / Math.Max(1, cols)).ToString() });
                }
                wt.AppendChild(grid);
                foreach (var r in t.Rows.ToArray())
                {
                    var tr = new W.TableRow();
                    var trPr = (W.TableRowProperties)r.RawProperties?.CloneNode(true) ?? new W.TableRowProperties();
                    trPr.RemoveAllChildren<W.CantSplit>(); trPr.RemoveAllChildren<W.TableHeader>();
                    if (!r.RowFormat.AllowBreakAcrossPages) trPr.AppendChild(new W.CantSplit());
                    if (r.RowFormat.HeadingFormat) trPr.AppendChild(new W.TableHeader());
                    if (trPr.HasChildren) tr.AppendChild(trPr);
                    foreach (var c in r.Cells.ToArray())
                    {
                        var tc = new W.TableCell();
                        if (c.RawProperties != null) tc.AppendChild(c.RawProperties.CloneNode(true));
                        foreach (var n in c.Children) { var el = Block(n, part); if (el != null) tc.AppendChild(el); }
                        if (!(tc.LastChild is W.Paragraph)) tc.AppendChild(new W.Paragraph());
                        tr.AppendChild(tc);
                    }
                    if (!tr.Elements<W.TableCell>().Any()) tr.AppendChild(new W.TableCell(new W.Paragraph()));
                    wt.AppendChild(tr);
                }
                if (!wt.Elements<W.TableRow>().Any()) wt.AppendChild(new W.TableRow(new W.TableCell(new W.Paragraph())));
                return wt;
            }

            private W.Paragraph Para(Paragraph p, OpenXmlPart part)
            {
                var wp = new W.Paragraph();
                var pPr = (W.ParagraphProperties)p.RawProperties?.CloneNode(true) ?? new W.ParagraphProperties();
                if (p.ParagraphFormat.Style != null) pPr.ParagraphStyleId = new W.ParagraphStyleId { Val = p.ParagraphFormat.Style.StyleId };
                if (p.ParagraphFormat._alignment != null) pPr.Justification = new W.Justification { Val = Jc(p.ParagraphFormat._alignment.Value) };
                if (p.ParagraphFormat.PageBreakBefore) pPr.PageBreakBefore = new W.PageBreakBefore();
                if (pPr.HasChildren) wp.AppendChild(pPr);
                foreach (var n in p.Children)
                {
                    switch (n)
                    {
                        case Run r: wp.AppendChild(RunEl(r)); break;
                        case BookmarkStart bs:
                            if (!_bmIds.TryGetValue(bs.Name ?? "", out var id)) { id = _bookmarkId++; _bmIds[bs.Name ?? ""] = id; }
                            wp.AppendChild(new W.BookmarkStart { Name = bs.Name, Id = id.ToString() }); break;
                        case BookmarkEnd be:
                            if (!_bmIds.TryGetValue(be.Name ?? "", out var eid)) { eid = _bookmarkId++; _bmIds[be.Name ?? ""] = eid; }
                            wp.AppendChild(new W.BookmarkEnd { Id = eid.ToString() }); break;
                        case Shape s: var se = ShapeEl(s, part); if (se != null) wp.AppendChild(se); break;
                        case RawNode raw: var el = ParseInline(raw.Xml); if (el != null) wp.AppendChild(el); break;
                    }
                }
                return wp;
            }
            private static OpenXmlElement ParseInline(string xml)
            {
                var holder = new W.Paragraph(); holder.InnerXml = xml; var el = holder.FirstChild; el?.Remove(); return el;
            }

            private W.Run RunEl(Run r)
            {
                var wr = new W.Run();
                var rPr = (W.RunProperties)r.RawProperties?.CloneNode(true) ?? new W.RunProperties();
                var f = r.Font;
                if (f._style != null && f._style.Type == StyleType.Character) rPr.RunStyle = new W.RunStyle { Val = f._style.StyleId };
                if (f._name != null) rPr.RunFonts = new W.RunFonts { Ascii = f._name, HighAnsi = f._name, ComplexScript = f._name };
                if (f._bold != null) rPr.Bold = new W.Bold { Val = f._bold.Value };
                if (f._italic != null) rPr.Italic = new W.Italic { Val = f._italic.Value };
                if (f._color != null && f._color.Value != System.Drawing.Color.Empty) rPr.Color = new W.Color { Val = Hex(f._color.Value) };
                if (f._size != null) rPr.FontSize = new W.FontSize { Val = ((int)Math.Round(f._size.Value * 2)).ToString() };
                // Underline kinds other than None and Double are written back as single underlines
                // in this stub, unlike Aspose.Words, which writes each kind it models.
                if (f._underline != null) rPr.Underline = new W.Underline { Val = f._underline == Underline.None ? W.UnderlineValues.None : f._underline == Underline.Double ? W.UnderlineValues.Double : W.UnderlineValues.Single };
                if (f.Border.Changed)
                    rPr.Border = new W.Border { Val = W.BorderValues.Single, Size = (UInt32Value)(uint)Math.Max(2, Math.Round(f.Border.LineWidth * 8)), Space = (UInt32Value)(uint)Math.Max(0, Math.Round(f.Border.DistanceFromText)), Color = f.Border.Color == System.Drawing.Color.Empty ? "auto" : Hex(f.Border.Color) };
                if (rPr.HasChildren) wr.AppendChild(rPr);
                var sb = new StringBuilder();
                void FlushText() { if (sb.Length > 0) { wr.AppendChild(new W.Text(sb.ToString()) { Space = SpaceProcessingModeValues.Preserve }); sb.Clear(); } }
                foreach (var ch in r.Text ?? "")
                {
                    switch (ch)
                    {
                        case '\t': FlushText(); wr.AppendChild(new W.TabChar()); break;
                        case '\f': FlushText(); wr.AppendChild(new W.Break { Type = W.BreakValues.Page }); break;
                        case '\u000e': FlushText(); wr.AppendChild(new W.Break { Type = W.BreakValues.Column }); break;
                        case '\v': case '\n': case '\r': FlushText(); wr.AppendChild(new W.Break()); break;
                        default: if (ch >= ' ' || ch == '\u001e') sb.Append(ch); break;
                    }
                }
                FlushText();
                return wr;
            }

            private string AddImage(OpenXmlPart part, byte[] bytes)
            {
                var type = bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 0x50 ? ImagePartType.Png : bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8 ? ImagePartType.Jpeg
                    : bytes.Length > 2 && bytes[0] == 0x47 && bytes[1] == 0x49 ? ImagePartType.Gif : bytes.Length > 2 && bytes[0] == 0x42 && bytes[1] == 0x4D ? ImagePartType.Bmp : ImagePartType.Png;
                ImagePart ip;
                switch (part)
                {
                    case HeaderPart hp: ip = hp.AddImagePart(type); break;
                    case FooterPart fp: ip = fp.AddImagePart(type); break;
                    default: ip = ((MainDocumentPart)part).AddImagePart(type); break;
                }
                using (var s = new MemoryStream(bytes)) ip.FeedData(s);
                return part.GetIdOfPart(ip);
            }

            private OpenXmlElement ShapeEl(Shape s, OpenXmlPart part)
            {
                if (s.RawXml != null)
                {
                    var xml = s.RawXml;
                    if (s.ImageData.HasImage)
                    {
                        var rid = AddImage(part, s.ImageData.Bytes);
                        xml = Regex.Replace(xml, "r:(embed|id)=\"[^\"]+\"", m => $"r:{m.Groups[1].Value}=\"{rid}\"");
                    }
                    var el = ParseInline(xml);
                    if (s.HasTextBoxContent && el != null)
                        foreach (var txbx in el.Descendants<W.TextBoxContent>().ToList())
                        {
                            txbx.RemoveAllChildren();
                            foreach (var n in s.Children) { var b = Block(n, part); if (b != null) txbx.AppendChild(b); }
                            if (!txbx.HasChildren) txbx.AppendChild(new W.Paragraph());
                        }
                    return el;
                }
                var id = _shapeId++;
                if (s.ShapeType == ShapeType.Image && s.ImageData.HasImage) return Picture(s, part, id);
                return Vml(s, part, id);
            }

            private W.Run Picture(Shape s, OpenXmlPart part, int id)
            {
                var rid = AddImage(part, s.ImageData.Bytes);
                long cx = (long)Math.Round(s.Width * 12700), cy = (long)Math.Round(s.Height * 12700);
                var name = string.IsNullOrEmpty(s.Name) ? "Picture " + id : s.Name;
                var graphic = $@"<a:graphic xmlns:a=""http://schemas.openxmlformats.org/drawingml/2006/main""><a:graphicData uri=""http://schemas.openxmlformats.org/drawingml/2006/picture""><pic:pic xmlns:pic=""http://schemas.openxmlformats.org/drawingml/2006/picture""><pic:nvPicPr><pic:cNvPr id=""{id}"" name=""{Esc(name)}""/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill><a:blip r:embed=""{rid}"" xmlns:r=""{RelNs}""/><a:stretch><a:fillRect/></a:stretch></pic:blipFill><pic:spPr><a:xfrm{(s.Rotation != 0 ? $" rot=\"{(int)(s.Rotation * 60000)}\"" : "")}><a:off x=""0"" y=""0""/><a:ext cx=""{cx}"" cy=""{cy}""/></a:xfrm><a:prstGeom prst=""rect""><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic>";
                string wpNs = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
                string inner;
                if (s.WrapType == WrapType.Inline)
                    inner = $@"<wp:inline distT=""0"" distB=""0"" distL=""0"" distR=""0"" xmlns:wp=""{wpNs}""><wp:extent cx=""{cx}"" cy=""{cy}""/><wp:docPr id=""{id}"" name=""{Esc(name)}""{(string.IsNullOrEmpty(s.AlternativeText) ? "" : $" descr=\"{Esc(s.AlternativeText)}\"")}{(string.IsNullOrEmpty(s.Title) ? "" : $" title=\"{Esc(s.Title)}\"")}/>{graphic}</wp:inline>";
                else
                {
                    string relH = HRel(s.RelativeHorizontalPosition), relV = VRel(s.RelativeVerticalPosition);
                    string posH = s.HorizontalAlignment != HorizontalAlignment.None ? $"<wp:align>{s.HorizontalAlignment.ToString().ToLowerInvariant()}</wp:align>" : $"<wp:posOffset>{(long)Math.Round(s.Left * 12700)}</wp:posOffset>";
                    string posV = s.VerticalAlignment > VerticalAlignment.Default ? $"<wp:align>{s.VerticalAlignment.ToString().ToLowerInvariant()}</wp:align>" : $"<wp:posOffset>{(long)Math.Round(s.Top * 12700)}</wp:posOffset>";
                    inner = $@"<wp:anchor distT=""0"" distB=""0"" distL=""0"" distR=""0"" simplePos=""0"" relativeHeight=""{Math.Max(1, s.ZOrder) + 251658240}"" behindDoc=""{(s.BehindText ? 1 : 0)}"" locked=""0"" layoutInCell=""1"" allowOverlap=""1"" xmlns:wp=""{wpNs}""><wp:simplePos x=""0"" y=""0""/><wp:positionH relativeFrom=""{relH}"">{posH}</wp:positionH><wp:positionV relativeFrom=""{relV}"">{posV}</wp:positionV><wp:extent cx=""{cx}"" cy=""{cy}""/><wp:effectExtent l=""0"" t=""0"" r=""0"" b=""0""/><wp:wrapNone/><wp:docPr id=""{id}"" name=""{Esc(name)}""{(string.IsNullOrEmpty(s.AlternativeText) ? "" : $" descr=\"{Esc(s.AlternativeText)}\"")}{(string.IsNullOrEmpty(s.Title) ? "" : $" title=\"{Esc(s.Title)}\"")}/><wp:cNvGraphicFramePr/>{graphic}</wp:anchor>";
                }
                var run = new W.Run();
                run.InnerXml = $@"<w:drawing xmlns:w=""http://schemas.openxmlformats.org/wordprocessingml/2006/main"">{inner}</w:drawing>";
                return run;
            }
            private static string HRel(RelativeHorizontalPosition p) => p == RelativeHorizontalPosition.Page ? "page" : p == RelativeHorizontalPosition.Margin ? "margin" : p == RelativeHorizontalPosition.LeftMargin ? "leftMargin" : p == RelativeHorizontalPosition.RightMargin ? "rightMargin" : p == RelativeHorizontalPosition.Character ? "character" : "column";
            private static string VRel(RelativeVerticalPosition p) => p == RelativeVerticalPosition.Page ? "page" : p == RelativeVerticalPosition.Margin ? "margin" : p == RelativeVerticalPosition.TopMargin ? "topMargin" : p == RelativeVerticalPosition.BottomMargin ? "bottomMargin" : p == RelativeVerticalPosition.Line ? "line" : "paragraph";
            private static string Esc(string s) => System.Security.SecurityElement.Escape(s ?? "");

            /// <summary>Text boxes, text watermarks and rectangles as VML (w:pict), which Word still reads and writes.</summary>
            private W.Run Vml(Shape s, OpenXmlPart part, int id)
            {
                var style = new StringBuilder();
                if (s.WrapType != WrapType.Inline)
                {
                    style.Append("position:absolute;");
                    if (s.HorizontalAlignment == HorizontalAlignment.None) style.Append($"margin-left:{s.Left:0.##}pt;"); else style.Append($"mso-position-horizontal:{s.HorizontalAlignment.ToString().ToLowerInvariant()};");
                    if (s.VerticalAlignment <= VerticalAlignment.Default) style.Append($"margin-top:{s.Top:0.##}pt;"); else style.Append($"mso-position-vertical:{s.VerticalAlignment.ToString().ToLowerInvariant()};");
                    style.Append($"mso-position-horizontal-relative:{HRel(s.RelativeHorizontalPosition).Replace("leftMargin", "left-margin-area").Replace("rightMargin", "right-margin-area").Replace("column", "text")};");
                    style.Append($"mso-position-vertical-relative:{VRel(s.RelativeVerticalPosition).Replace("paragraph", "text").Replace("topMargin", "top-margin-area").Replace("bottomMargin", "bottom-margin-area")};");
                    style.Append($"z-index:{(s.BehindText ? -1 : 1) * Math.Max(1, s.ZOrder)};");
                }
                style.Append($"width:{s.Width:0.##}pt;height:{s.Height:0.##}pt;");
                if (s.Rotation != 0) style.Append($"rotation:{s.Rotation:0.##};");
                var fill = s.Fill.Visible ? $"fillcolor=\"#{Hex(s.Fill.Color)}\" filled=\"t\"" : "filled=\"f\"";
                var stroke = s.Stroke.On && s.Stroke.Color.A > 0 ? $"strokecolor=\"#{Hex(s.Stroke.Color)}\" stroked=\"t\"" : "stroked=\"f\"";
                var inner = new StringBuilder();
                if (s.ShapeType == ShapeType.TextPlainText)
                {
                    inner.Append("<v:path textpathok=\"t\"/>");
                    inner.Append($"<v:textpath on=\"t\" fitshape=\"t\" style=\"font-family:&quot;{Esc(s.TextPath.FontFamily)}&quot;;font-size:{s.TextPath.Size:0.##}pt\" string=\"{Esc(s.TextPath.Text)}\"/>");
                }
                if (s.Fill.ImageBytes != null)
                {
                    var rid = AddImage(part, s.Fill.ImageBytes);
                    inner.Append($"<v:fill r:id=\"{rid}\" type=\"frame\" opacity=\"{s.Fill.Opacity.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" rotate=\"{(s.Fill.RotateWithObject ? "t" : "f")}\"/>");
                }
                if (s.ShapeType == ShapeType.TextBox || s.ShapeType == ShapeType.Rectangle && s.HasChildNodes)
                {
                    var content = new W.TextBoxContent();
                    foreach (var n in s.Children) { var el = Block(n, part); if (el != null) content.AppendChild(el); }
                    if (!content.HasChildren) content.AppendChild(new W.Paragraph());
                    var tb = s.TextBox;
                    inner.Append($"<v:textbox inset=\"{tb.InternalMarginLeft:0.##}pt,{tb.InternalMarginTop:0.##}pt,{tb.InternalMarginRight:0.##}pt,{tb.InternalMarginBottom:0.##}pt\"{(tb.FitShapeToText ? " style=\"mso-fit-shape-to-text:t\"" : "")}>{content.OuterXml}</v:textbox>");
                }
                var name = string.IsNullOrEmpty(s.Name) ? "Shape" + id : s.Name;
                var type = s.ShapeType == ShapeType.TextPlainText ? " type=\"#_x0000_t136\"" : s.ShapeType == ShapeType.TextBox ? " type=\"#_x0000_t202\"" : "";
                var tag = s.ShapeType == ShapeType.Rectangle && !s.HasChildNodes && s.Fill.ImageBytes == null ? "v:rect" : "v:shape";
                var shapeType = s.ShapeType == ShapeType.TextPlainText ? "<v:shapetype id=\"_x0000_t136\" coordsize=\"21600,21600\" o:spt=\"136\" path=\"m@7,l@8,m@5,21600l@6,21600e\"><v:path textpathok=\"t\" o:connecttype=\"custom\"/><v:textpath on=\"t\" fitshape=\"t\"/></v:shapetype>"
                    : s.ShapeType == ShapeType.TextBox ? "<v:shapetype id=\"_x0000_t202\" coordsize=\"21600,21600\" o:spt=\"202\" path=\"m,l,21600r21600,l21600,xe\"><v:stroke joinstyle=\"miter\"/><v:path gradientshapeok=\"t\" o:connecttype=\"rect\"/></v:shapetype>" : "";
                var shapeXml = shapeType + $"<{tag} id=\"{Esc(name)}\" o:spid=\"_x0000_s{id}\"{type} style=\"{style}\" {fill} {stroke}>{inner}</{tag}>";
                var run = new W.Run();
                run.InnerXml = $"<w:pict xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:v=\"urn:schemas-microsoft-com:vml\" xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:r=\"{RelNs}\">{shapeXml}</w:pict>";
                return run;
            }
        }
    }
}
