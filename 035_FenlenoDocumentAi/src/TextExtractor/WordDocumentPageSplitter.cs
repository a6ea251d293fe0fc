using System.Linq;
using Aspose.Words;
using Aspose.Words.Layout;

namespace Fenleno.DocumentAi.TextExtractor
{
    /// <summary>
    /// Produces single-page copies of a Word document, using page layout computed once for the
    /// document passed in.
    /// </summary>
    public class WordDocumentPageSplitter
    {
        private readonly Document _document;
        private readonly LayoutCollector _layoutCollector;

        public WordDocumentPageSplitter(Document document)
        {
            _document = document;
            _layoutCollector = new LayoutCollector(document);
        }

        /// <summary>
        /// Returns a trimmed copy holding only the paragraphs that touch the given 1-based page,
        /// leaving the source document unchanged.
        /// </summary>
        public Document GetDocumentOfPage(int pageNumber)
        {
            var tempDoc = _document.Clone();

            // The snapshot lets sections be removed while looping.
            foreach (var section in tempDoc.Sections.ToArray())
            {
                if (section == null)
                    continue;
                var childNodes = section?.Body?.GetChildNodes(NodeType.Paragraph, true);
                foreach (var node in childNodes ?? Enumerable.Empty<Node>())
                {
                    int startPage = _layoutCollector.GetStartPageIndex(node);
                    int endPage = _layoutCollector.GetEndPageIndex(node);

                    // A paragraph spanning pages 2 to 3 is kept for both page 2 and page 3, so its
                    // text can appear under each page.
                    if (startPage > pageNumber || endPage < pageNumber)
                    {
                        node.Remove();
                    }
                }

                // Sections with nothing left in the body are dropped.
                if (section?.Body?.HasChildNodes == false)
                {
                    section.Remove();
                }
            }

            return tempDoc;
        }
    }
}
