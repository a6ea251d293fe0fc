/*
 * Produces a copy of a Word document that holds only the paragraphs lying on one page. Layout is
 * computed once, on the original document. Each call clones the document and matches clone and
 * original paragraphs by section index and paragraph index. Page spans are read from the
 * original's paragraphs because the collector was built for that document's nodes.
 */
using System.Linq;
using Aspose.Words;
using Aspose.Words.Layout;

namespace Fenleno.DocumentAi.TextExtractor
{
    public class WordDocumentPageSplitter
    {
        private readonly Document _document;
        private readonly LayoutCollector _layoutCollector;

        public WordDocumentPageSplitter(Document document)
        {
            _document = document;
            _layoutCollector = new LayoutCollector(document);
        }

        public Document GetDocumentOfPage(int pageNumber)
        {
            var tempDoc = _document.Clone();
            var sourceSections = _document.Sections.ToArray();
            int sectionIndex = -1;

            foreach (var section in tempDoc.Sections.ToArray())
            {
                sectionIndex++;
                if (section == null)
                    continue;
                // Both arrays are snapshots taken before any removal, so index i names the same
                // paragraph in the clone and in the original.
                var childNodes = section?.Body?.GetChildNodes(NodeType.Paragraph, true)?.ToArray();
                var sourceNodes = sourceSections[sectionIndex]?.Body?.GetChildNodes(NodeType.Paragraph, true)?.ToArray();
                for (int i = 0; i < (childNodes?.Length ?? 0); i++)
                {
                    var node = childNodes[i];
                    int startPage = _layoutCollector.GetStartPageIndex(sourceNodes[i]);
                    int endPage = _layoutCollector.GetEndPageIndex(sourceNodes[i]);

                    // A paragraph is kept when its span covers the page. For page 3, a paragraph
                    // on pages 2 to 3 survives, while one starting on page 4 is removed.
                    if (startPage > pageNumber || endPage < pageNumber)
                    {
                        node.Remove();
                    }
                }

                if (section?.Body?.HasChildNodes == false)
                {
                    section.Remove();
                }
            }

            return tempDoc;
        }
    }
}
