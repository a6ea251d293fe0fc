using Aspose.Pdf;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.Pdf
{
    /// <summary>
    /// Cuts a PDF document into parts by page, for Pdf/MergeDocsModification.SplitAndMerge and
    /// Pdf/SplitDocumentModification, as the Word splitter in Common/Word does for Word documents.
    /// </summary>
    public class DocumentPageSplitter
    {
        private readonly Document _document;

        public DocumentPageSplitter(Document source)
        {
            _document = source;
        }

        /// <summary>
        /// Splits after each given page number (1-based) and returns the parts as PDF bytes in page
        /// order. Keys 2 and 5 on a 7-page source give pages 1-2, 3-5 and 6-7. Page numbers outside
        /// the document are ignored; an empty part is not returned.
        /// </summary>
        public IEnumerable<byte[]> Split(IEnumerable<int> pageIndices)
        {
            var pageCount = _document?.Pages.Count ?? 0;
            var parts = new List<byte[]>();
            if (pageCount == 0) return parts;

            var start = 1;
            foreach (var end in (pageIndices ?? Enumerable.Empty<int>()).Where(p => p > 0 && p < pageCount).Distinct().OrderBy(p => p).Concat(new[] { pageCount }))
            {
                if (end >= start) parts.Add(ToBytes(GetPages(Enumerable.Range(start, end - start + 1))));
                start = end + 1;
            }
            return parts;
        }

        /// <summary>
        /// Each group becomes one document; DocumentNumber follows the group index, so skipped empty
        /// groups leave gaps in the numbering, as in the Word splitter.
        /// </summary>
        public IEnumerable<SplitDocumentPdf> SplitByPageGroups(List<List<int>> groups)
        {
            var pageCount = _document?.Pages.Count ?? 0;
            var documents = new List<SplitDocumentPdf>();
            for (int i = 0; i < (groups?.Count ?? 0); i++)
            {
                var pages = (groups[i] ?? new List<int>()).Distinct().Where(p => p > 0 && p <= pageCount).OrderBy(p => p).ToList();
                if (!pages.Any()) continue;

                documents.Add(new SplitDocumentPdf
                {
                    Document = GetPages(pages),
                    StartPage = pages.First(),
                    EndPage = pages.Last(),
                    DocumentNumber = i + 1
                });
            }
            return documents;
        }

        private Document GetPages(IEnumerable<int> pageNumbers)
        {
            var output = new Document();
            foreach (var pageNo in pageNumbers)
                output.Pages.Add(_document.Pages[pageNo]);
            return output;
        }

        private static byte[] ToBytes(Document document)
        {
            using (var ms = new MemoryStream())
            {
                document.Save(ms);
                return ms.ToArray();
            }
        }
    }
}
