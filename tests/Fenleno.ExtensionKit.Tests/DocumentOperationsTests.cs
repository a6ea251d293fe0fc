// Document processing (Fenleno.ExtensionKit.Modules.DocumentProcessing, its PDF code outside the module) and OCR (Fenleno.ExtensionKit.Common.Ocr) on PDFs made here.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Aspose.Pdf.Facades;
using Fenleno.ExtensionKit.Common.Ocr;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Watermark;
using Xunit;

namespace Fenleno.ExtensionKit.Tests;

public class DocumentOperationsTests
{
    /// <summary>
    /// Builds a Word document with one page per argument, joined by explicit page breaks, and saves
    /// it as a PDF under a new temp name. For example, three strings give a three-page PDF whose
    /// page n holds pages[n-1].
    /// </summary>
    static string Report(params string[] pages)
    {
        var b = new Aspose.Words.DocumentBuilder(new Aspose.Words.Document());
        for (int i = 0; i < pages.Length; i++)
        {
            if (i > 0) b.InsertBreak(Aspose.Words.BreakType.PageBreak);
            b.Writeln(pages[i]);
        }
        var path = Path.Combine(Path.GetTempPath(), "dot-" + System.Guid.NewGuid().ToString("N") + ".pdf");
        b.Document.Save(path, Aspose.Words.SaveFormat.Pdf);
        return path;
    }

    /// <summary>
    /// Reads every page with a TextAbsorber; Aspose.Pdf pages count from 1, hence Range(1, Count).
    /// Line breaks and spaces are stripped so assertions compare bare words: "Report page ONE"
    /// becomes "ReportpageONE".
    /// </summary>
    static string[] PageTexts(Aspose.Pdf.Document d) => Enumerable.Range(1, d.Pages.Count).Select(i =>
    {
        var ta = new Aspose.Pdf.Text.TextAbsorber();
        d.Pages[i].Accept(ta);
        return ta.Text.Replace("\n", "").Replace("\r", "").Replace(" ", "");
    }).ToArray();

    /// <summary>
    /// Opens the file, reads it and disposes the document before returning.
    /// </summary>
    static string[] PageTexts(string path) { using var d = new Aspose.Pdf.Document(path); return PageTexts(d); }

    [Fact]
    public void Watermark_OddPagesFilterMarksOnlyOddPages()
    {
        var source = Report("PageONE", "PageTWO", "PageTHREE");
        var factory = new AsposePdfWatermarkFactory();
        var dest = Path.ChangeExtension(source, ".wm.pdf");
        // PageFilter.Odd marks pages 1 and 3, which are indices 0 and 2 in the result, and leaves
        // page 2 unmarked.
        var mark = factory.CreateWatermark(PageFilter.Odd, "DRAFT", Color.Blue, 30);
        factory.CreateFile(source, dest, new[] { mark });
        var pages = PageTexts(dest);
        Assert.Equal(3, pages.Length);
        Assert.Contains("DRAFT", pages[0]);
        Assert.DoesNotContain("DRAFT", pages[1]);
        Assert.Contains("DRAFT", pages[2]);
    }

    [Fact]
    public void Split_ByPageGroups_SkipsPagesOutsideAndEmptyGroups()
    {
        using var doc = new Aspose.Pdf.Document(Report("PageONE", "PageTWO", "PageTHREE"));
        // Page 9 lies outside the three pages and is dropped, and group {7} has no page left, so
        // it yields no document. DocumentNumber follows the group's position (1 and 3), and pages
        // come out in ascending order, 1 before 3.
        var parts = new DocumentPageSplitter(doc).SplitByPageGroups(new List<List<int>>
            { new List<int> { 3, 1, 9 }, new List<int> { 7 }, new List<int> { 2 } }).ToList();
        Assert.Equal(new[] { 1, 3 }, parts.Select(p => p.DocumentNumber));
        Assert.Equal((1, 3), (parts[0].StartPage, parts[0].EndPage));
        Assert.Equal(new[] { "PageONE", "PageTHREE" }, PageTexts(parts[0].Document));
        Assert.Equal(new[] { "PageTWO" }, PageTexts(parts[1].Document));
    }

    [Fact]
    public void Merge_InsertAfterPage_SplitsSourceAroundTheInsertedDocument()
    {
        using var source = new Aspose.Pdf.Document(Report("PageONE", "PageTWO", "PageTHREE"));
        // Split returns two byte arrays; the merge check below shows they hold page 1 and pages
        // 2–3.
        var parts = new DocumentPageSplitter(source).Split(new[] { 1, 3, 0 }).ToList();
        Assert.Equal(2, parts.Count);
        // The concatenation order follows the stream order, which puts the one-page "Inserted" PDF
        // between the two parts.
        var streams = new List<Stream> { new MemoryStream(parts[0]), new MemoryStream(File.ReadAllBytes(Report("Inserted"))), new MemoryStream(parts[1]) };
        using var merged = new MemoryStream();
        new PdfFileEditor().Concatenate(streams.ToArray(), merged);
        // Rewinds the stream, which Concatenate left at its end, so the document reads from the
        // start.
        merged.Position = 0;
        using var result = new Aspose.Pdf.Document(merged);
        Assert.Equal(new[] { "PageONE", "Inserted", "PageTWO", "PageTHREE" }, PageTexts(result));
    }

    [Fact]
    public void Ocr_ReadsTheRequestedRenderedPagesOnly()
    {
        var pdf = File.ReadAllBytes(Report("Report page ONE", "Second page of the letter"));
        // Page numbers count from 1: {2} asks only for the second page, and the missing "ONE"
        // shows page 1 was not read.
        var text = OcrEngine.ExtractTextFromPdf(pdf, new List<int> { 2 }, new[] { OcrLanguage.English });
        Assert.Contains("Second page", text);
        Assert.DoesNotContain("ONE", text);
    }
}
