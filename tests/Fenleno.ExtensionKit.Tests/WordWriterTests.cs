// Word reading (Fenleno.WordIntegration.Core) and writing (Fenleno.WordIntegration.Word, and Fenleno.ExtensionKit.Modules.WordWriter's sheet insert) on docx files made here, read back with DocumentFormat.OpenXml.
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Fenleno.WordIntegration.Core;
using Fenleno.WordIntegration.Word;
using Fenleno.WordIntegration.Word.Configuration;
using Fenleno.ExtensionKit.Modules.WordWriter.Enums;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Image;
using Fenleno.ExtensionKit.Modules.WordWriter;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertExcelObject;
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using Xunit;

namespace Fenleno.ExtensionKit.Tests;

public class WordWriterTests
{
    /// <summary>
    /// Feeds a fixed byte array to WordReader in place of a file. Every call to OpenFileForReading,
    /// whatever name or wildcard it gets, returns a fresh MemoryStream over the same bytes, so the
    /// document can be opened more than once.
    /// </summary>
    class BytesReader : WordReader
    {
        private readonly byte[] _file;
        public BytesReader(byte[] file) { _file = file; }
        protected override Stream OpenFileForReading(string filenameOrWildcard) => new MemoryStream(_file);
    }

    /// <summary>
    /// Builds a paragraph with a single run holding the text. The style id is set in the paragraph
    /// properties only when one is given. Space = Preserve keeps leading and trailing spaces in the
    /// text.
    /// </summary>
    static W.Paragraph P(string text, string style = null)
    {
        var p = new W.Paragraph();
        if (style != null) p.ParagraphProperties = new W.ParagraphProperties(new W.ParagraphStyleId { Val = style });
        p.Append(new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
        return p;
    }

    /// <summary>
    /// Builds a small docx in memory: a header, a footer, Normal and Heading1 styles, a three-row
    /// table captioned Invoice, and a paragraph wrapped in a Customer bookmark. FontSize values are
    /// in half-points, so 22 means 11 pt.
    /// </summary>
    static byte[] Docx(string header, string footer, int normalHalfPts, int headingHalfPts)
    {
        var ms = new MemoryStream();
        // The package is disposed before ms.ToArray(), because its parts are written out to the
        // stream when it is disposed.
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
            // The tests below find this table with the wildcard Inv*. Its first row holds the
            // headers Number and Customer, followed by two data rows.
            var table = new W.Table(new W.TableProperties(new W.TableCaption { Val = "Invoice" }));
            foreach (var row in new[] { new[] { "Number", "Customer" }, new[] { "INV-1", "ACME Ltd" }, new[] { "INV-2", "Globex" } })
                table.Append(new W.TableRow(row.Select(c => new W.TableCell(P(c))).ToArray()));
            // The section properties come last in the body, as the format requires. Their header
            // and footer references point at the parts above through their relationship ids.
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

    /// <summary>
    /// Target and Template differ in header and footer text and in font sizes: Normal is 22 versus
    /// 28, and Heading1 is 28 versus 40 half-points. Each access builds a new document.
    /// </summary>
    static byte[] Target => Docx("Old header", "Old footer", 22, 28);
    static byte[] Template => Docx("Template header", "Template footer", 28, 40);

    /// <summary>
    /// Opens a written result read-only so the assertions can inspect it.
    /// </summary>
    static WordprocessingDocument Open(Stream written) => WordprocessingDocument.Open(written, false);

    /// <summary>
    /// Returns the FontSize value of the style with that id, in half-points as a string, or null
    /// when the style has no run properties or no size. Single throws if the id is missing or
    /// repeated.
    /// </summary>
    static string Size(WordprocessingDocument doc, string styleId) =>
        doc.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<W.Style>().Single(s => s.StyleId == styleId).StyleRunProperties?.FontSize?.Val;

    [Fact]
    public void Reader_ReadsTableCellsAndBookmarkIntoWordData()
    {
        var reader = new BytesReader(Target);
        // Reading from row 1, column 1 with no end bounds puts the first row into Headers. That
        // leaves INV-1 and INV-2 as the values of the first column.
        var table = reader.ReadCellsRange("*.docx", new[] { "Inv*" }, 1, 1, null, null).Single();
        Assert.Equal(new[] { "Number", "Customer" }, table.Headers);
        Assert.Equal(new[] { "INV-1", "INV-2" }, table.GetValuesOfColumn(1, 1).Select(v => v?.ToString()));
        // The bookmark comes back as a grid whose [0, 0] cell holds the bookmarked run's text. A
        // wildcard that matches no bookmark yields an empty sequence, not an error.
        var bookmark = reader.ReadBookmark("*.docx", new[] { "Cust*" }).Single();
        Assert.Equal("ACME Ltd", bookmark[0, 0]?.ToString());
        Assert.Empty(reader.ReadBookmark("*.docx", new[] { "Nothing*" }));
    }

    [Fact]
    public void ReplaceHeaderFooter_HeaderOnlyKeepsFooter_BothReplacesBoth()
    {
        // Header mode takes only the template's header, so the footer text is still the target's
        // Old footer.
        var header = new ReplaceHeaderFooter2WordWriter().WriteData(new ReplaceHeaderFooterConfig(
            new MemoryStream(Template), new MemoryStream(Target), ReplaceHeaderFooterType.Header)).Single();
        using (var doc = Open(header))
        {
            Assert.Equal("Template header", string.Concat(doc.MainDocumentPart.HeaderParts.Select(h => h.Header.InnerText)));
            Assert.Equal("Old footer", string.Concat(doc.MainDocumentPart.FooterParts.Select(f => f.Footer.InnerText)));
        }
        // Both mode takes the template's footer as well.
        var both = new ReplaceHeaderFooter2WordWriter().WriteData(new ReplaceHeaderFooterConfig(
            new MemoryStream(Template), new MemoryStream(Target), ReplaceHeaderFooterType.Both)).Single();
        using (var doc = Open(both))
            Assert.Equal("Template footer", string.Concat(doc.MainDocumentPart.FooterParts.Select(f => f.Footer.InnerText)));
    }

    [Fact]
    public void UpdateStyles_ParagraphsSkipHeadings_HeadingsIncludesThem()
    {
        // Paragraphs mode raises Normal from 22 to the template's 28. Heading1 stays at the
        // target's own 28 rather than taking the template's 40.
        var paragraphs = new UpdateStyles2WordWriter().WriteData(new UpdateStylesConfig(
            new MemoryStream(Template), new MemoryStream(Target), UpdateStyleType.Paragraphs)).Single();
        using (var doc = Open(paragraphs))
        {
            Assert.Equal("28", Size(doc, "Normal"));
            Assert.Equal("28", Size(doc, "Heading1"));
        }
        // Headings mode brings Heading1 up to the template's 40.
        var headings = new UpdateStyles2WordWriter().WriteData(new UpdateStylesConfig(
            new MemoryStream(Template), new MemoryStream(Target), UpdateStyleType.Headings)).Single();
        using (var doc = Open(headings))
            Assert.Equal("40", Size(doc, "Heading1"));
    }

    [Fact]
    public void Writers_ReturnNothingForAnUnreadableTarget()
    {
        // Three bytes are not a zip package, so the target cannot be opened. Each writer then
        // returns an empty sequence without throwing. Each writer gets its own stream.
        var junk = new MemoryStream(new byte[] { 1, 2, 3 });
        Assert.Empty(new UpdateStyles2WordWriter().WriteData(new UpdateStylesConfig(new MemoryStream(Template), junk, UpdateStyleType.All)));
        Assert.Empty(new ReplaceHeaderFooter2WordWriter().WriteData(new ReplaceHeaderFooterConfig(new MemoryStream(Template), new MemoryStream(new byte[] { 1, 2, 3 }), ReplaceHeaderFooterType.Both)));
    }

    [Fact]
    public void ReadCell_GivesOneGridPerTableWithTheCellValue()
    {
        // Row 2, column 2, counted from 1 with the header row included, is ACME Ltd. One grid
        // comes back per matching table, and here there is one.
        var cells = new BytesReader(Target).ReadCell("*.docx", new[] { "Inv*" }, 2, 2, false, true).ToList();
        var cell = Assert.Single(cells);
        Assert.Equal("ACME Ltd", cell[0, 0]?.ToString());
    }

    [Fact]
    public void ReadCellsRange_StopsAtTheLastColumn()
    {
        // The last argument, 1, ends the range at column 1. The grid therefore holds the two data
        // rows of the first column only: 2 rows by 1 column, with INV-1 at [0, 0].
        var table = new BytesReader(Target).ReadCellsRange("*.docx", new[] { "Inv*" }, 1, 1, null, 1).Single();
        Assert.Equal((2, 1), (table.Rows, table.Columns));
        Assert.Equal("INV-1", table[0, 0]?.ToString());
    }

    [Fact]
    public void VerticalGridWithMoreRowsThanColumns_EnumeratesEveryRowWhole()
    {
        // With the extra false argument the header row stays in the grid, giving 3 rows by 2
        // columns. Enumerating the grid yields each row as an object array holding all of its
        // columns.
        var table = new BytesReader(Target).ReadCellsRange("*.docx", new[] { "Inv*" }, 1, 1, null, null, false).Single();
        Assert.Equal((3, 2), (table.Rows, table.Columns));
        Assert.Equal(new[] { "Number|Customer", "INV-1|ACME Ltd", "INV-2|Globex" },
            table.Cast<object[]>().Select(row => string.Join("|", row)));
    }

    /// <summary>
    /// Subclass that only exposes the protected RunAction so a test can run one file action
    /// directly. The base gets a configuration with Enabled set and null for its other
    /// dependencies.
    /// </summary>
    private class Writer : WordWriterModule
    {
        public Writer(Vault vault) : base(null, new Modules.WordWriter.Config.Configuration { Enabled = true }, new EnvironmentsConfiguration(), "WordWriterTests", vault, null) { }
        public bool Run(FileBasedRule rule, FileActionConfig action, ObjID obj, Vault vault) => RunAction(rule, action, obj, vault);
    }

    [Fact]
    public void InsertExcelSheet_TwoSheetsBothReachTheirBookmarks()
    {
        var vault = new Vault("Word writer vault", "{0F0F0F0F-0000-0000-0000-000000000A39}");
        // A unique temporary folder holds the workbook and the docx. The finally block removes it
        // even when an assertion fails.
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wordwriter-" + Guid.NewGuid().ToString("N"))).FullName;
        try
        {
            var xlsx = Path.Combine(dir, "figures.xlsx");
            using (var wb = new XLWorkbook())
            {
                // Two sheets with one cell each, so each inserted sheet has known content.
                wb.AddWorksheet("Totals").Cell("A1").Value = "Total";
                wb.AddWorksheet("Costs").Cell("A1").Value = "Cost";
                wb.SaveAs(xlsx);
            }
            var docx = Path.Combine(dir, "report.docx");
            var ms = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                main.Document = new W.Document(new W.Body(
                    new W.Paragraph(new W.BookmarkStart { Name = "First", Id = "1" }, new W.Run(new W.Text("one")), new W.BookmarkEnd { Id = "1" }),
                    new W.Paragraph(new W.BookmarkStart { Name = "Second", Id = "2" }, new W.Run(new W.Text("two")), new W.BookmarkEnd { Id = "2" })));
                main.Document.Save();
            }
            File.WriteAllBytes(docx, ms.ToArray());

            // Property 100 (class) is a lookup set to 0, and property 0 (name or title) is the
            // text Report.
            var props = new PropertyValues();
            foreach (var (pd, type, value) in new[] { (100, MFDataType.MFDatatypeLookup, (object)0), (0, MFDataType.MFDatatypeText, "Report") })
            {
                var p = new PropertyValue { PropertyDef = pd };
                p.TypedValue.SetValue(type, value);
                props.Add(-1, p);
            }
            var files = new SourceObjectFiles();
            files.AddFile("report", "docx", docx);
            // The two true arguments create a single-file document and check it in, with
            // report.docx as its file.
            var report = new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, files, true, true));

            // Local factory that pairs a Word bookmark with one sheet of the workbook, read from
            // its file path.
            InsertExcelSheetConfig Sheet(string bookmark, string sheet) => new InsertExcelSheetConfig
            {
                WordBookmark = bookmark,
                ExcelSheet = new InsertExcelSheet { ResourceType = ResourceSource.FromPath, Path = xlsx, ExcelSheetName = sheet }
            };
            // A single InsertExcelObject action carries both sheets: Totals for bookmark First and
            // Costs for Second.
            var action = new WordWriterFileActionConfig
            {
                Enabled = true, Action = Modules.WordWriter.Enums.FileActionType.InsertExcelObject,
                InsertExcelObject = new InsertExcelObjectSettingsConfig { InsertImages = new[] { Sheet("First", "Totals"), Sheet("Second", "Costs") } }
            };
            var rule = new WordWriterRule { Name = "Sheets", Enabled = true, SourceMode = CopyModeExt.SourceObject, FilenameWildcardsConfig = new[] { "*.docx" }, WordFileActions = new[] { action } };
            var writer = new Writer(vault);
            Assert.False(writer.Enabled);   // licence gate closed
            // RunAction still returns true while the gate is closed, so the action is reached
            // directly.
            Assert.True(writer.Run(rule, action, report.ObjID, vault));

            // Takes the latest version's single file, copies it into memory and opens it as a
            // document.
            var latest = vault.ObjectOperations.GetLatestObjVer(report.ObjID, false, true);
            var written = new MemoryStream();
            using (var s = vault.ObjectFileOperations.OpenFileForReading(vault.ObjectFileOperations.GetFiles(latest).Cast<ObjectFile>().Single(), vault)) s.CopyTo(written);
            using var result = Open(written);
            // Two drawings in the body, one for each inserted sheet, show that both bookmarks
            // received their sheet.
            Assert.Equal(2, result.MainDocumentPart.Document.Body.Descendants<W.Drawing>().Count());
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
