using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Replacing;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature
{
    /// <summary>
    /// Replacing callback that puts an image in place of the matched text, with the size fixed once
    /// when the callback is created.
    /// </summary>
    public class FindAndInsertImageCallback : IReplacingCallback
    {
        /// <summary>
        /// Stream of the image.
        /// </summary>
        public Stream Image { get;  }
        
        public double Height { get; }
        public double Width { get; }
        
        /// <summary>
        /// Reading the image here moves the stream position; the same stream is read again on every
        /// insert.
        /// </summary>
        public FindAndInsertImageCallback(Stream image, double? maxWidth, double? maxHeight)
        {
            this.Image = image;
            
            (float x, float y) = DocumentHelpers.GetImageSize(System.Drawing.Image.FromStream(image), maxWidth, maxHeight);

            this.Height = y;
            this.Width = x;
        }

        public ReplaceAction Replacing(ReplacingArgs e)
        {
            // This is a Node object that represents the node where the match was found.
            var node = e.MatchNode;
            // This is the offset within the node's text of the start of the match.
            var startMatch = e.MatchOffset;
            
            // SPLIT RUN //
            
            // The match does not start at the beginning of the run, so the part after the match start is split off.
            if (startMatch > 0)
                node = SplitRun((Run)node, e.MatchOffset);

            // Collect all nodes that comprise the match.
            var nodeList = new List<Node>();
            // The remaining count of matched characters, which goes down as whole runs are
            // collected.
            var length = e.Match.Value.Length;

            // We have to repeatedly go to a next sibling until all nodes that comprise the match are accounted for.
            while (length > 0 && node != null && node.GetText().Length <= length)
            {
                // Only runs whose whole text lies inside the match are collected here; a run that
                // overruns the match stops the loop.
                nodeList.Add(node);
                length -= node.GetText().Length;

                // Move to the next run, skipping nodes of other types.
                do
                {
                    node = node.NextSibling;
                } while (node != null && node.NodeType != NodeType.Run);
            }

            // The last run holds only a part of the match, so it is split at the end of the match.
            if (node != null && length > 0)
            {
                // Only the leading part of the split stays in node, so node holds exactly the end
                // of the match.
                SplitRun((Run)node, length);
                nodeList.Add(node);
            }

            // Throws if no node was collected.
            node = nodeList.Last();

            // START INSERT IMAGE //
            var doc = e.MatchNode.Document;
            // The builder works on the whole document, so the cast must succeed or the constructor
            // gets null.
            var builder = new DocumentBuilder(doc as Document);
            // Move cursor to the last node of the matched text
            builder.MoveTo(node);
            // Insert image
            if (Image.CanSeek)
                Image.Position = 0;
            builder.InsertImage(Image, RelativeHorizontalPosition.Column, 0, RelativeVerticalPosition.Paragraph, 0, Width, Height, WrapType.None);

            // The runs are removed after the image is placed, because the builder is positioned at
            // the last matched run.
            foreach (var run in from n in nodeList where n is Run select (Run)n)
            {
                run.Remove();
            }

            // The matched text has already been removed, so skip the replacement.
            return ReplaceAction.Skip;
        }
        /// <summary>
        /// Split run by position.
        /// </summary>
        /// <param name="run"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static Run SplitRun(Run run, int position)
        {
            // This is the run that will be a second part of the first run.
            var afterRun = (Run)run.Clone(true);
            // Get the text of the second part of the run.
            afterRun.Text = run.Text.Substring(position);
            // Get the text of the first part of the run.
            run.Text = run.Text.Substring(0, position);
            // Insert the second part of the run into the document.
            run.ParentNode.InsertAfter(afterRun, run);
            // The original run keeps the text before the position and the returned clone holds the
            // rest, with the same formatting.
            return afterRun;
        }
    }
}
