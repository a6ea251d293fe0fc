/*
 * Extracts plain text from Word-family files, either the whole document or selected pages.
 * Requested pages are sorted and out-of-range ones are skipped. Each remaining page is cut out by
 * WordDocumentPageSplitter, and its text is appended with no separator. Any failure yields an
 * empty string and false.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Aspose.Words;
using Fenleno.ExtensionKit.Common.Ocr;
using Aspose.Words.Layout;

namespace Fenleno.DocumentAi.TextExtractor
{
    public class WordTextExtractor : TextExtractor
    {
        public override string[] SupportedFileExtensions => new[] { "doc", "docx", "rtf", "odt", "dotx", "dot", "docm", "dotm" };

        public override bool TryExtract(byte[] fileContent, out string extractedText, string pages = "", IEnumerable<OcrLanguage> ocrLanguages = null)
        {
            try
            {
                using (var stream = new MemoryStream(fileContent))
                {
                    var doc = new Document(stream);
                    var pageList = ParsePageSpecification(pages);
                    // A null or empty page list means the text of the whole document is returned.
                    if (pageList == null || pageList.Count == 0)
                    {
                        extractedText = doc.GetText();
                        return true;
                    }

                    var sb = new StringBuilder();
                    var splitter = new WordDocumentPageSplitter(doc);

                    // Ascending order keeps the output in document order whatever order the pages
                    // were requested in; a page listed twice is appended twice.
                    foreach (var pageNumber in pageList.OrderBy(p => p))
                    {
                        // Page numbers are 1-based and checked against PageCount, so asking for
                        // page 9 of a 5-page document adds nothing and raises no error.
                        if (pageNumber >= 1 && pageNumber <= doc.PageCount)
                        {
                            var pageDocument = splitter.GetDocumentOfPage(pageNumber);
                            sb.Append(pageDocument.GetText());
                        }
                    }

                    extractedText = sb.ToString();
                    return true;
                }
            }
            catch (Exception)
            {
                extractedText = string.Empty;
                return false;
            }
        }
    }
}
