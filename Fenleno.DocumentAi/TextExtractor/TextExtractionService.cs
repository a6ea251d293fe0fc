/*
 * Sends a file to the first extractor in the supplied sequence whose CanHandle accepts the
 * extension, so sequence order decides when two extractors claim the same extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Ocr;

namespace Fenleno.DocumentAi.TextExtractor;

public partial class TextExtractionService
{
    private readonly IEnumerable<TextExtractor> _extractors;

    public TextExtractionService(IEnumerable<TextExtractor> extractors)
    {
        _extractors = extractors ?? throw new ArgumentNullException(nameof(extractors));
    }

    public bool TryExtractText(byte[] fileContent, string fileExtension, out string extractedText, string pages = "", IEnumerable<OcrLanguage>? ocrLanguages = null)
    {
        if (fileContent == null)
            throw new ArgumentNullException(nameof(fileContent));
        if (string.IsNullOrWhiteSpace(fileExtension))
            throw new ArgumentException("File extension cannot be null or empty.", nameof(fileExtension));

        // The extension may carry a leading dot and is matched case-insensitively.
        var extractor = _extractors.FirstOrDefault(e => e.CanHandle(fileExtension));
        if (extractor == null)
        {
            extractedText = string.Empty;
            // An unsupported extension gives false and empty text, not an exception.
            return false;
        }

        return extractor.TryExtract(fileContent, out extractedText, pages, ocrLanguages);
    }

    public IEnumerable<string> SupportedFormats()
    {
        // Lazily concatenates every extractor's list, keeping duplicates.
        return _extractors.SelectMany(e => e.SupportedFileExtensions);
    }
}
