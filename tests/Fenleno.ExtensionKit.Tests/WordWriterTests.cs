// Word reading (063) and writing (065) on docx files made here, read back with DocumentFormat.OpenXml.
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Fenleno.WordIntegration.Core;
using Fenleno.WordIntegration.Word;
using Fenleno.WordIntegration.Word.Configuration;
using Fenleno.ExtensionKit.Modules.WordWriter.Enums;
using Xunit;

namespace Fenleno.ExtensionKit.Tests;

public class WordWriterTests
{
    class BytesReader : WordReader
    {
        private readonly byte[] _file;
        public BytesReader(byte[] file) { _file = file; }
        protected override Stream OpenFileForReading(string filenameOrWildcard) => new MemoryStream(_file);
    }

    static W.Paragraph P(string text, string style = null)
    {
        var p = new W.Paragraph();
        if (style != null) p.ParagraphProperties = new W.ParagraphProperties(new W.ParagraphStyleId { Val = style });
        p.Append(new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
        return p;
    }

    static byte[] Docx(string header, string footer, int normalHalfPts, int headingHalfPts)
    {
        var ms = new MemoryStream();
        using (var doc = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles(
                new W.Style(new W.StyleName { Val = "Normal" }, new W.StyleRunProperties(new W.FontSize { Val = normalHalfPts.ToString() }))
                { Type = W.StyleValues.Paragraph, StyleId = "Normal", Default = true },
                new W.Style(new W.StyleName { Val = "heading 1" }, new W.BasedOn { Val = "Normal" }, new W.StyleRunProperties(new W.FontSize { Val = headingHalfPts.ToString() }))
                { Type = W.StyleValues.Paragraph, StyleId = "Heading1" });
            var hp = main.AddNewPart<HeaderPart>(); hp.Header = new W.Header(P(header));
            var fp = main.AddNewPart<FooterPart>(); fp.Footer = new W.Footer(P(footer));
            var table = new W.Table(new W.TableProperties(new W.TableCaption { Val = "Invoice" }));
            foreach (var row in new[] { new[] { "Number", "Customer" }, new[] { "INV-1", "ACME Ltd" }, new[] { "INV-2", "Globex" } })
                table.Append(new W.TableRow(row.Select(c => new W.TableCell(P(c))).ToArray()));
            main.Document = new W.Document(new W.Body(
                P("Report", "Heading1"), table,
                new W.Paragraph(new W.BookmarkStart { Name = "Customer", Id = "1" }, new W.Run(new W.Text("ACME Ltd")), new W.BookmarkEnd { Id = "1" }),
                new W.SectionProperties(
                    new W.HeaderReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(hp) },
                    new W.FooterReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(fp) })));
            main.Document.Save();
        }
        return ms.ToArray();
    }

    static byte[] Target => Docx("Old header", "Old footer", 22, 28);
    static byte[] Template => Docx("Template header", "Template footer", 28, 40);

    static WordprocessingDocument Open(Stream written) => WordprocessingDocument.Open(written, false);

    static string Size(WordprocessingDocument doc, string styleId) =>
        doc.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<W.Style>().Single(s => s.StyleId == styleId).StyleRunProperties?.FontSize?.Val;

    [Fact]
    public void Reader_ReadsTableCellsAndBookmarkIntoWordData()
    {
        var reader = new BytesReader(Target);
        var table = reader.ReadCellsRange("*.docx", new[] { "Inv*" }, 1, 1, null, null).Single();
        Assert.Equal(new[] { "Number", "Customer" }, table.Headers);
        Assert.Equal(new[] { "INV-1", "INV-2" }, table.GetValuesOfColumn(1, 1).Select(v => v?.ToString()));
        var bookmark = reader.ReadBookmark("*.docx", new[] { "Cust*" }).Single();
        Assert.Equal("ACME Ltd", bookmark[0, 0]?.ToString());
        Assert.Empty(reader.ReadBookmark("*.docx", new[] { "Nothing*" }));
    }

    [Fact]
    public void ReplaceHeaderFooter_HeaderOnlyKeepsFooter_BothReplacesBoth()
    {
        var header = new ReplaceHeaderFooter2WordWriter().WriteData(new ReplaceHeaderFooterConfig(
            new MemoryStream(Template), new MemoryStream(Target), ReplaceHeaderFooterType.Header)).Single();
        using (var doc = Open(header))
        {
            Assert.Equal("Template header", string.Concat(doc.MainDocumentPart.HeaderParts.Select(h => h.Header.InnerText)));
            Assert.Equal("Old footer", string.Concat(doc.MainDocumentPart.FooterParts.Select(f => f.Footer.InnerText)));
        }
        var both = new ReplaceHeaderFooter2WordWriter().WriteData(new ReplaceHeaderFooterConfig(
            new MemoryStream(Template), new MemoryStream(Target), ReplaceHeaderFooterType.Both)).Single();
        using (var doc = Open(both))
            Assert.Equal("Template footer", string.Concat(doc.MainDocumentPart.FooterParts.Select(f => f.Footer.InnerText)));
    }

    [Fact]
    public void UpdateStyles_ParagraphsSkipHeadings_HeadingsIncludesThem()
    {
        var paragraphs = new UpdateStyles2WordWriter().WriteData(new UpdateStylesConfig(
            new MemoryStream(Template), new MemoryStream(Target), UpdateStyleType.Paragraphs)).Single();
        using (var doc = Open(paragraphs))
        {
            Assert.Equal("28", Size(doc, "Normal"));
            Assert.Equal("28", Size(doc, "Heading1"));
        }
        var headings = new UpdateStyles2WordWriter().WriteData(new UpdateStylesConfig(
            new MemoryStream(Template), new MemoryStream(Target), UpdateStyleType.Headings)).Single();
        using (var doc = Open(headings))
            Assert.Equal("40", Size(doc, "Heading1"));
    }

    [Fact]
    public void Writers_ReturnNothingForAnUnreadableTarget()
    {
        var junk = new MemoryStream(new byte[] { 1, 2, 3 });
        Assert.Empty(new UpdateStyles2WordWriter().WriteData(new UpdateStylesConfig(new MemoryStream(Template), junk, UpdateStyleType.All)));
        Assert.Empty(new ReplaceHeaderFooter2WordWriter().WriteData(new ReplaceHeaderFooterConfig(new MemoryStream(Template), new MemoryStream(new byte[] { 1, 2, 3 }), ReplaceHeaderFooterType.Both)));
    }
}
