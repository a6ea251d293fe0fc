using System.Collections.Generic;
using System.Linq;
using Aspose.Words;
using Aspose.Words.Layout;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.Word
{
    /// <summary>
    /// Finds the nodes of a Word document that lie on given pages, using the page numbers of the
    /// document layout, for Common/Word/DocumentPageSplitter.cs.
    /// </summary>
    public class PageNumberFinder
    {
        private readonly LayoutCollector _collector;

        public PageNumberFinder(LayoutCollector collector)
        {
            _collector = collector;
        }

        public Document Document => _collector?.Document;

        /// <summary>
        /// The page a node's content is on: a node that starts with a page break begins on the page
        /// before its content, so its last page is taken.
        /// </summary>
        public int GetPage(Node node)
            => node.GetText().StartsWith(ControlChar.PageBreak) ? _collector.GetEndPageIndex(node) : _collector.GetStartPageIndex(node);

        /// <summary>
        /// Nodes of the given type on pages startPage..endPage (1-based). For sections, each section
        /// with content on those pages is returned as a copy that keeps only the body blocks
        /// (paragraphs, tables) starting on those pages, plus its headers and footers.
        /// </summary>
        public IList<Node> RetrieveAllNodesOnPages(int startPage, int endPage, NodeType nodeType)
        {
            var result = new List<Node>();
            if (Document == null) return result;

            if (nodeType != NodeType.Section)
            {
                foreach (var node in Document.GetChildNodes(nodeType, true))
                {
                    var page = GetPage(node);
                    if (page >= startPage && page <= endPage) result.Add(node);
                }
                return result;
            }

            foreach (Section section in Document.Sections)
            {
                var blocks = section.Body?.ChildNodes.ToArray() ?? new Node[0];
                var onPages = blocks.Where(b => { var p = GetPage(b); return p >= startPage && p <= endPage; }).ToList();
                if (!onPages.Any()) continue;

                var copy = (Section)section.Clone(true);
                var copyBlocks = copy.Body.ChildNodes.ToArray();
                for (int i = 0; i < blocks.Length && i < copyBlocks.Length; i++)
                {
                    if (!onPages.Contains(blocks[i])) copyBlocks[i].Remove();
                }

                // A part that begins with the page break that ended the previous page would start
                // with an empty page; that break is dropped.
                var firstRun = (copy.Body.FirstChild as Paragraph)?.Runs.ToArray().FirstOrDefault();
                if (firstRun != null && firstRun.Text.StartsWith(ControlChar.PageBreak))
                    firstRun.Text = firstRun.Text.Substring(ControlChar.PageBreak.Length);
                result.Add(copy);
            }
            return result;
        }
    }

    /// <summary>
    /// Builds a PageNumberFinder for a document.
    /// </summary>
    public static class PageNumberFinderFactory
    {
        public static PageNumberFinder Create(Document document) => new PageNumberFinder(new LayoutCollector(document));
    }
}
