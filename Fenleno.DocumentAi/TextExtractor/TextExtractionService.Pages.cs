/*
 * Picks a text extractor by file extension and passes on the content, page selection and OCR
 * languages, returning its text, page count and result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Ocr;

namespace Fenleno.DocumentAi.TextExtractor;

// The page-counting form of TryExtractText that the Foundry IML models call.
public partial class TextExtractionService
{
    public bool TryExtractText(byte[] fileContent, string fileExtension, out string extractedText, out int pagesExtracted, string pages = "", IEnumerable<OcrLanguage>? ocrLanguages = null)
    {
        if (fileContent == null)
            throw new ArgumentNullException(nameof(fileContent));
        if (string.IsNullOrWhiteSpace(fileExtension))
            throw new ArgumentException("File extension cannot be null or empty.", nameof(fileExtension));

        // The first matching entry in _extractors wins, so their order matters when several accept
        // an extension.
        var extractor = _extractors.FirstOrDefault(e => e.CanHandle(fileExtension));
        if (extractor == null)
        {
            // An unsupported extension returns false with empty text and zero pages instead of
            // throwing.
            extractedText = string.Empty;
            pagesExtracted = 0;
            return false;
        }

        return extractor.TryExtract(fileContent, out extractedText, out pagesExtracted, pages, ocrLanguages);
    }
}
