/*
 * Splits an Aspose.Words document into separate documents at given pages. A page number finder
 * built for the source collects the section nodes on each page range. Split turns a set of break
 * pages into consecutive ranges, and each range is copied into an empty clone of the source.
 */
using Aspose.Words;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.Word;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx
{
    internal class DocumentPageSplitter
    {
        private readonly PageNumberFinder pageNumberFinder;

        private Document Document => pageNumberFinder?.Document;

        public DocumentPageSplitter(Document source)
        {
            pageNumberFinder = PageNumberFinderFactory.Create(source);
        }

        public IEnumerable<Document> Split(IEnumerable<int> pageIndices)
        {
            var result = new List<Document>();

            // Break pages are sorted so ranges can be cut from front to back. A null list counts
            // as empty.
            var pages = (pageIndices?.OrderBy(i => i))?.ToList() ?? new List<int>();

            // With no break pages, or with a single-page document, the result holds the source
            // document itself rather than a copy.
            if (!pages.Any() || Document.PageCount <= 1)
            {
                result.Add(Document);

                return result;
            }

            var prevPage = 0;

            // Each break page ends a range that began after the previous one. For a 5-page
            // document and pages {3, 1}, the ranges are 1–1 and 2–3, and then, after the loop,
            // 4–5.
            foreach (var page in pages)
            {
                if (Document.PageCount > prevPage)
                {
                    result.Add(GetPageRangeAsDocument(prevPage + 1, page));

                    prevPage = page;
                }
            }

            if (Document.PageCount > prevPage)
                result.Add(GetPageRangeAsDocument(prevPage + 1, Document.PageCount));

            return result;
        }

        public Document GetPageAsDocument(int pageIndex)
        {
            return GetPageRangeAsDocument(pageIndex, pageIndex);
        }

        public Document GetPageRangeAsDocument(int startIndex, int endIndex)
        {
            // Clone(false) copies the document node without its children, so the result starts
            // with no sections before the imported ones are appended.
            var result = (Document)Document?.Clone(false);

            
            var nodes = pageNumberFinder?.RetrieveAllNodesOnPages(startIndex, endIndex, NodeType.Section) ?? new Node[0];
            

            foreach (var node in nodes)
            {
                if (result != null)
                    result.AppendChild(result.ImportNode(node, true));
            }

            return result;
        }
    }
}
