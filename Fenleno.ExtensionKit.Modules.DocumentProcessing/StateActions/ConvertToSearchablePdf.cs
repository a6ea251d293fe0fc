/*
 * A state action that makes a document searchable by running OCR on it. The incoming file is
 * passed through the base class's ConvertToPdf, and the resulting PDF is recognized by Aspose.OCR
 * in one call under a lock shared by all instances. The recognized pages are then saved as a new
 * PDF. The result is kept only if its page count matches the input's. On a mismatch or any
 * exception, the stream received by ConvertFileToSearchablePdf is returned instead. No title,
 * property values or created files are produced.
 */
using Aspose.OCR.Models.PreprocessingFilters;
using Aspose.OCR;
using Aspose.Pdf;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    /// <summary>
    /// Converts image document to searchable PDF.
    /// </summary>
    public class ConvertToSearchablePdf : StateAction
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static, so every instance and thread shares it, and only one OCR recognition runs at a
        /// time in the process.
        /// </summary>
        private static readonly object OcrLock = new object();

        public ConvertToSearchablePdfConfig ConvertToSearchablePdfConfig { get; }

        public ConvertToSearchablePdf(Impersonation impersonation, ConvertToSearchablePdfConfig convertToSearchablePdfConfig, IEnumerable<string> filenameWildcards, Configuration config)
            : base(impersonation, filenameWildcards, config)
        {
            ConvertToSearchablePdfConfig = convertToSearchablePdfConfig;
        }

        protected override Stream ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream file, out ObjectFile[] createdFiles, out string newTitle, out List<PropertyValue> propertyValues, ModifiedDocumentInfo docInfo)
        {
            // An empty array rather than null, so callers always receive an array even though no
            // files are created.
            createdFiles = new ObjectFile[0];
            newTitle = null;
            propertyValues = null;

            // No extension check is made here, so every file, PDF or not, goes through
            // ConvertToPdf.
            file = ConvertToPdf(vault, obj, objFile, file, docInfo);

            // Aspose.OCR currently supports "Image conversion" only for the following extensions: jpg,jpeg,jpe,jfif,bmp,dib,rle,jp2,j2k,jpf,jpx,tiff,tif,png,gif,pdf
            // And PDF file can be accepted only with certain conversion settings: rasterize each page and save it to PDF files.
            // https://docs.aspose.com/ocr/net/create-a-search-able-pdf-document-from-image/
            return ConvertFileToSearchablePdf(file);
        }

        /// <summary>
        /// Copies the input into a memory stream so that page counting and OCR work on a seekable
        /// buffer. CopyTo starts at the input's current position, so any bytes before that position
        /// are not copied.
        /// </summary>
        private Stream ConvertFileToSearchablePdf(Stream file)
        {
            try
            {
                // Reset stream position
                var fileCopy = new MemoryStream();
                file.CopyTo(fileCopy);
                fileCopy.Position = 0;

                // Get PDF page count
                var documentPagesBefore = GetPdfDocumentPageCount(fileCopy);
                // Rewound again after the page-count read so that OCR reads the copy from its
                // first byte.
                fileCopy.Position = 0;

                List<RecognitionResult> result;

                lock (OcrLock) // при многопоточном обработке поток блокируется на время OCR
                {
                    var api = new AsposeOcr();
                    var input = new OcrInput(InputType.PDF, null);
                    // Recognition starts at page 0 and spans documentPagesBefore pages. For
                    // example, a 3-page file covers 3 pages from the start.
                    input.Add(fileCopy, 0, documentPagesBefore);
                    var settings = new RecognitionSettings();

                    // The language is set only when manual detection is switched on. A null config
                    // leaves the library's default.
                    if (ConvertToSearchablePdfConfig?.ManualLanguageDetection == true)
                    {
                        settings.Language = ConvertToSearchablePdfConfig.OcrLanguage;
                    }

                    settings.DetectAreasMode = DetectAreasMode.PHOTO;

                    result = api.Recognize(input, settings);
                }

                var outputStream = new MemoryStream();
                // All recognition results are written as pages of a single PDF in outputStream.
                AsposeOcr.SaveMultipageDocument(outputStream, SaveFormat.Pdf, result, null, PdfOptimizationMode.Basic);
                outputStream.Position = 0;

                // Check if document has correct number of pages
                var documentPagesAfter = GetPdfDocumentPageCount(outputStream);
                outputStream.Position = 0;

                // A page-count difference, for example 5 pages in and 4 out, is treated as a
                // failed conversion.
                if (documentPagesBefore != documentPagesAfter)
                {
                    Log.Warn("OCR conversion failed: Original document has {PagesBefore} pages, and document after conversion has {PagesAfter} pages. Returning original file.", documentPagesBefore, documentPagesAfter);
                    return file;
                }

                return outputStream;
            }
            catch (Exception ex)
            {
                // Any failure, including an input that cannot be read as a PDF, is logged and not
                // rethrown.
                Log.Warn(ex, "Failed converting document to searchable pdf.");
                return file;
            }
        }

        /// <summary>
        /// Rewinds the stream and loads it as an Aspose PDF document to read its page count.
        /// Exceptions thrown here are caught by ConvertFileToSearchablePdf.
        /// </summary>
        private int GetPdfDocumentPageCount(Stream pdfStream)
        {
            pdfStream.Position = 0;
            var document = new Document(pdfStream);
            return document.Pages.Count;
        }
    }
}
