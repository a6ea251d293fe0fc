/*
 * Runs Tesseract OCR on image bytes, or on PDF pages rendered to PNG, and returns the recognized
 * text. Both public paths hold OcrSynchronization.Lock and pass through ExtractTextFromImageCore,
 * which builds the language string and a fresh engine for each image. PDF pages are rendered at
 * 300 DPI, and their text is appended in page order.
 */
using Aspose.Pdf.Devices;
using NLog;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Tesseract;

namespace Fenleno.ExtensionKit.Common.Ocr
{
    public static class OcrEngine
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public static string ExtractTextFromImage(byte[] imageBytes, IEnumerable<OcrLanguage> languages = null)
        {
            lock (OcrSynchronization.Lock)
            {
                return ExtractTextFromImageCore(imageBytes, languages);
            }
        }

        public static string ExtractTextFromPdf(byte[] pdfBytes, ICollection<int> pageNumbers = null, IEnumerable<OcrLanguage> languages = null)
        {
            using (var ms = new MemoryStream(pdfBytes))
            {
                // The bytes are wrapped in a MemoryStream, which is disposed once the stream
                // overload returns.
                return ExtractTextFromPdf(ms, pageNumbers, languages);
            }
        }

        public static string ExtractTextFromPdf(Stream stream, ICollection<int> pageNumbers = null, IEnumerable<OcrLanguage> languages = null)
        {
            var imageDevice = new PngDevice(new Aspose.Pdf.Devices.Resolution(300));
            // Materialized once, so every page reuses one list and the caller's sequence is
            // enumerated only once.
            var langList = languages?.ToList();

            lock (OcrSynchronization.Lock)
            {
                var text = new StringBuilder();
                using (var pdfDocument = new Aspose.Pdf.Document(stream))
                {
                    for (int i = 1; i <= pdfDocument.Pages.Count; i++)
                    {
                        // Page numbers are 1-based, and a null or empty collection selects every
                        // page; for example, {2} processes only the second page.
                        if (pageNumbers == null || pageNumbers.Count <= 0 || pageNumbers.Contains(i))
                        {
                            using (var ms = new MemoryStream())
                            {
                                imageDevice.Process(pdfDocument.Pages[i], ms);
                                ms.Position = 0;
                                text.AppendLine(ExtractTextFromImageCore(ms.ToArray(), langList));
                            }
                        }
                    }
                }
                return text.ToString();
            }
        }

        private static string ExtractTextFromImageCore(byte[] imageBytes, IEnumerable<OcrLanguage> languages = null)
        {
            var langList = languages?.ToList();
            // Null or empty languages fall back to English ("eng"); Croatian plus English yields
            // "hrv+eng".
            var language = (langList != null && langList.Any()) ? OcrConstants.ToTesseractLanguage(langList) : OcrConstants.TesseractLanguage;
            Log.Debug("OCR will use the following languages: {Language}", language);
            var text = new StringBuilder();
            // The engine, image and page are disposed after each call, so every image or PDF page
            // loads a new engine from TesseractDataPath.
            using (var ocr = new TesseractEngine(OcrConstants.TesseractDataPath, language, EngineMode.Default))
            using (var img = Pix.LoadFromMemory(imageBytes))
            using (var ocrPage = ocr.Process(img))
            {
                text.AppendLine(ocrPage.GetText());
            }
            return text.ToString();
        }
    }
}
