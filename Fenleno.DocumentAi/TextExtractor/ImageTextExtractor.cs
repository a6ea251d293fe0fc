/*
 * Gets text from image bytes by OCR and reports success only when the result has non-whitespace
 * text.
 */
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Ocr;

namespace Fenleno.DocumentAi.TextExtractor
{
    public class ImageTextExtractor : TextExtractor
    {
        /// <summary>
        /// Matching through CanHandle ignores case and a leading dot.
        /// </summary>
        public override string[] SupportedFileExtensions => ["jpg", "jpeg", "png", "bmp", "tiff"];

        public override bool TryExtract(byte[] fileContent, out string extractedText, string pages = "", IEnumerable<OcrLanguage>? ocrLanguages = null)
        {
            extractedText = string.Empty;
            try
            {
                // The pages argument does not reach the OCR call; OCR exceptions are logged as
                // warnings and reported as false with empty text.
                extractedText = OcrEngine.ExtractTextFromImage(fileContent, ocrLanguages);
                Logger.Debug("Image OCR extracted text: {Text}", extractedText);
                return !string.IsNullOrWhiteSpace(extractedText);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "OCR failed for image.");
                extractedText = string.Empty;
                return false;
            }
        }
    }
}
