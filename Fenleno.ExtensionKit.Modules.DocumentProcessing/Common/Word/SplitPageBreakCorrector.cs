using System;
using System.Linq;
using Aspose.Words;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Common.Word
{
    internal class SplitPageBreakCorrector
    {
        private const string PageBreakString = "\u000c";
        private const char PageBreakChar = '\u000c';

        /// <summary>
        /// Process one section of the document.
        /// </summary>
        public static void ProcessSection(Section section)
        {
            // Repeats until the last run in the last body no longer ends with a page break. Each pass removes the
            // run or trims its trailing breaks, so the text always shrinks and the loop ends.
            while (section.ChildNodes.Count > 0)
            {
                var body = section.ChildNodes.OfType<Body>().LastOrDefault();
                if (body == null)
                    break;

                var lastRun = body
                    .GetChildNodes(NodeType.Run, true)
                    .OfType<Run>()
                    .LastOrDefault();

                if (lastRun == null || !lastRun.Text.EndsWith(PageBreakString))
                    break;

                RemovePageBreak(lastRun);
            }
        }

        public void RemovePageBreakFromParagraph(Paragraph paragraph)
        {
            Run run = paragraph.FirstChild as Run;
            bool containsPageBreak = run != null && run.Text == PageBreakString;
            if (containsPageBreak)
                paragraph.RemoveChild(run);
        }

        /// <summary>
        /// Handles the situation where the last paragraph of a section contains a page break.
        /// </summary>
        private void ProcessLastParagraph(Paragraph paragraph)
        {
            Node lastChildNode = paragraph.ChildNodes[paragraph.ChildNodes.Count - 1];
            if (lastChildNode.NodeType != NodeType.Run)
                return;

            RemovePageBreak((Run)lastChildNode);
        }

        /// <summary>
        /// Removes the page break from the run and removes its paragraph if it is left empty.
        /// </summary>
        private static void RemovePageBreak(Run run)
        {
            // The paragraph is read first, because once the run is removed it no longer belongs to
            // it.
            Paragraph paragraph = run.ParentParagraph;
            if (run.Text == PageBreakString)
            {
                paragraph.RemoveChild(run);
            }
            else if (run.Text.EndsWith(PageBreakString))
            {
                // TrimEnd drops every trailing break at once, so "abc\f\f" becomes "abc".
                run.Text = run.Text.TrimEnd(PageBreakChar);
            }

            // An emptied paragraph is removed too, so it cannot leave a blank line behind.
            if (paragraph.ChildNodes.Count == 0)
                paragraph.ParentNode.RemoveChild(paragraph);
        }
    }
}
