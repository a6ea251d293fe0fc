/*
 * Cuts an Aspose.Words document into smaller documents by page, using a PageNumberFinder built
 * from the source to locate the section nodes on given pages. Split treats its numbers as the last
 * page of each piece. SplitByPageGroups builds one document per group of pages by appending
 * single-page copies. Both paths go through GetPageRangeAsDocument, which returns null when the
 * finder or its document is null.
 */
using Aspose.Words;
using Aspose.Words.Replacing;
using NLog;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.Word
{
    internal class DocumentPageSplitter
    {
        private readonly PageNumberFinder _pageNumberFinder;


        public DocumentPageSplitter(Document source)
        {
            _pageNumberFinder = PageNumberFinderFactory.Create(source);
        }


        private Document Document => _pageNumberFinder?.Document;

        public IEnumerable<Document> Split(IEnumerable<int> pageIndices)
        {
            var documents = new List<Document>();

            List<int> sortedSplitPoints = pageIndices?.OrderBy(i => i)?.ToList() ?? new List<int>();

            // There is nothing to split, so the finder's own document is returned as the single
            // result instead of a copy.
            if ((!sortedSplitPoints.Any()) || (Document.PageCount <= 1))
            {
                documents.Add(Document);

                return documents;
            }

            // startPage is the last page already emitted; with 10 pages and points 3 and 7 this
            // gives pages 1-3 and 4-7, then the tail 8-10 below.
            int startPage = 0;
            foreach (int splitPoint in sortedSplitPoints)
            {
                // Stops once earlier points have reached the final page, so no range starts past
                // the end.
                if (Document.PageCount <= startPage)
                {
                    break;
                }

                documents.Add(GetPageRangeAsDocument(startPage + 1, splitPoint));
                startPage = splitPoint;
            }

            // Add last doc
            if (Document.PageCount > startPage)
            {
                documents.Add(GetPageRangeAsDocument(startPage + 1, Document.PageCount));
            }

            return documents;
        }

        public Document GetPageAsDocument(int pageIndex)
        {
            return GetPageRangeAsDocument(pageIndex, pageIndex);
        }

        public Document GetPageRangeAsDocument(int startIndex, int endIndex)
        {
            // Create an empty document with same settings as source
            var targetDoc = (Document)Document?.Clone(false);

            // The section nodes on the requested pages are imported into the target rather than
            // appended directly, because nodes from the source belong to another document.
            var nodes = _pageNumberFinder?.RetrieveAllNodesOnPages(startIndex, endIndex, NodeType.Section) ?? new Node[] { };

            foreach (var node in nodes)
            {
                targetDoc?.AppendChild(targetDoc.ImportNode(node, true));
            }

            return targetDoc;
        }

        /// <summary>
        /// DocumentNumber keeps the group's position, so skipped empty groups leave gaps: groups
        /// [[2,1],[],[5]] give document 1 (pages 1-2) and document 3 (page 5). StartPage and
        /// EndPage are the lowest and highest page, even when pages in between are absent.
        /// </summary>
        public IEnumerable<SplitDocumentWord> SplitByPageGroups(List<List<int>> groups)
        {
            List<SplitDocumentWord> documents = new();
            for (int i = 0; i < groups.Count; i++)
            {
                var pages = groups[i].Distinct().Where(p => p > 0 && p <= Document.PageCount).OrderBy(p => p).ToList();

                if (!pages.Any())
                {
                    continue;
                }

                var outputDoc = new Document();
                // A new Aspose.Words Document starts with one empty section; removing it keeps a
                // blank page from coming before the appended pages.
                outputDoc.RemoveAllChildren();

                foreach (var pageNo in pages)
                {
                    outputDoc.AppendDocument(GetPageAsDocument(pageNo), ImportFormatMode.KeepSourceFormatting);
                }

                documents.Add(new SplitDocumentWord()
                {
                    Document = outputDoc,
                    StartPage = pages.First(),
                    EndPage = pages.Last(),
                    DocumentNumber = (i + 1)
                });
            }

            return documents;
        }
    }
}
