/*
 * Replaces a matched placeholder, which may span several runs, with an inline image. The
 * constructor reads the stream once to fix the image size within the optional limits. Each match
 * then isolates the matched text into whole runs, inserts the image at the last of them, removes
 * those runs and tells Aspose to skip its own replacement.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Replacing;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Signature
{
    public class FindAndInsertImageCallback : IReplacingCallback
    {
        public Stream Image { get; }
        public double Height { get; }
        public double Width { get; }

        public FindAndInsertImageCallback(Stream image, double? maxWidth, double? maxHeight)
        {
            Image = image;
            var (calculatedWidth, calculatedHeight) = DocumentHelpers.GetImageSize(System.Drawing.Image.FromStream(image), maxWidth, maxHeight);
            Height = calculatedHeight;
            Width = calculatedWidth;
        }

        public ReplaceAction Replacing(ReplacingArgs e)
        {
            var currentNode = e.MatchNode;
            if (e.MatchOffset > 0)
            {
                // Splitting at the offset makes the match start at a run boundary, and the
                // returned after-run becomes the first matched run.
                currentNode = SplitRun((Run)currentNode, e.MatchOffset);
            }

            List<Node> replacedNodes = new List<Node>();
            int replacementLength = e.Match.Value.Length;
            while (replacementLength > 0 && currentNode != null && currentNode.GetText().Length <= replacementLength)
            {
                replacedNodes.Add(currentNode);
                replacementLength -= currentNode.GetText().Length;

                do
                {
                    currentNode = currentNode.NextSibling;
                }
                while (currentNode != null && currentNode.NodeType != NodeType.Run);
            }

            if (currentNode != null && replacementLength > 0)
            {
                // Example: placeholder "[sig]" is found at offset 4 in run "Sign[si", followed by
                // run "g]here". The first split leaves "[si", which is taken with 2 characters
                // still to match; this split then cuts "g]here" into "g]" and "here", and "g]" is
                // taken too.
                SplitRun((Run)currentNode, replacementLength);
                replacedNodes.Add(currentNode);
            }

            // An empty list, such as from a zero-length match, makes Last throw
            // InvalidOperationException.
            currentNode = replacedNodes.Last();

            DocumentBuilder builder = new DocumentBuilder(e.MatchNode.Document as Document);
            builder.MoveTo(currentNode);

            // Rewound because the constructor already read the stream and every match reuses it.
            Image.Position = 0;
            builder.InsertImage(Image, RelativeHorizontalPosition.Column, 0, RelativeVerticalPosition.Paragraph, 0, Width, Height, WrapType.Inline);

            foreach (Node replacedNode in replacedNodes)
            {
                if (!(replacedNode is Run run))
                {
                    continue;
                }

                run.Remove();
            }

            // Skip stops Aspose from also applying the empty replacement text.
            return ReplaceAction.Skip;
        }

        private static Run SplitRun(Run run, int position)
        {
            Run afterRun = (Run)run.Clone(true);
            afterRun.Text = run.Text.Substring(position);
            run.Text = run.Text.Substring(0, position);
            run.ParentNode.InsertAfter(afterRun, run);
            return afterRun;
        }
    }
}
