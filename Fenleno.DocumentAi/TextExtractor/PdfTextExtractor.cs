/*
 * Gets PDF text by first reading the embedded text layer with Aspose.Pdf and, only if that throws
 * or yields whitespace only, running OCR on the same bytes. The page specification is parsed once
 * and passed to both steps, and an empty set means every page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Aspose.Pdf;
using Aspose.Pdf.Text;
using Fenleno.ExtensionKit.Common.Ocr;

namespace Fenleno.DocumentAi.TextExtractor;

public class PdfTextExtractor : TextExtractor
{
    public override string[] SupportedFileExtensions => ["pdf"];

    public override bool TryExtract(byte[] fileContent, out string extractedText, string pages = "", IEnumerable<OcrLanguage>? ocrLanguages = null)
    {
        // Parse page specification from the pages string
        var pagesParsed = ParsePageSpecification(pages);
        // ParsePageSpecification returns an empty set for blank or invalid input, and that set
        // selects all pages.
        if(pagesParsed == null || pagesParsed.Count == 0)
            Logger.Debug("No specific pages requested for PDF text extraction, attempting to extract all pages.");

        // The OR short-circuits, so OCR runs only on failure; the OCR attempt then overwrites the
        // out text.
        return 
            TryExtractTextLayer(fileContent, pagesParsed, out extractedText) ||
            TryExtractWithOcr(fileContent, pagesParsed, ocrLanguages, out extractedText);
    }   

    /// <summary>
    /// Failures are logged only at Debug level because the OCR fallback follows.
    /// </summary>
    private static bool TryExtractTextLayer(byte[] fileContent, HashSet<int> pagesParsed, out string extractedText)
    {
            try
            {
                using var msStream = new MemoryStream(fileContent);
                using var doc = new Document(msStream);
                extractedText = ExtractTextLayer(doc, pagesParsed);
                Logger.Debug("PDF text layer extracted text: {Text}", extractedText);
                return !string.IsNullOrWhiteSpace(extractedText);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "PDF text extraction failed.");
                extractedText = string.Empty;
                return false;
            }
        }

    private static string ExtractTextLayer(Document document, HashSet<int> pagesParsed)
    {
        // With no page filter, a single document-wide absorber collects every page.
        if (pagesParsed == null || pagesParsed.Count == 0)
        {
            var absorber = new TextAbsorber();
            document.Pages.Accept(absorber);
            return absorber.Text;
        }
        else
        {
            var textBuilder = new StringBuilder();
            // Pages are appended with no separator, in the set's enumeration order; numbers
            // outside 1..Count are skipped, so "2-9" on a 3-page file reads pages 2 and 3.
            foreach (var pageNum in pagesParsed)
            {
                if (pageNum >= 1 && pageNum <= document.Pages.Count)
                {
                    var pageAbsorber = new TextAbsorber();
                    document.Pages[pageNum].Accept(pageAbsorber);
                    textBuilder.Append(pageAbsorber.Text);
                }
            }
            return textBuilder.ToString();
        }
    }

    private static bool TryExtractWithOcr(byte[] fileContent, HashSet<int> pagesParsed, IEnumerable<OcrLanguage>? ocrLanguages, out string extractedText)
    {
        extractedText = string.Empty;
        try
            {
                // OCR receives the same page set, so the page filter applies here as well.
                extractedText = OcrEngine.ExtractTextFromPdf(
                    fileContent, 
                    pagesParsed, 
                    ocrLanguages);
                Logger.Debug("PDF OCR extracted text: {Text}", extractedText);
                return !string.IsNullOrWhiteSpace(extractedText);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "OCR failed for PDF.");
                extractedText = string.Empty;
                return false;
            }
    }
}
