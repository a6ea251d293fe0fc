/*
 * Places a signature image in a Word document, either where a placeholder word appears or at an
 * anchored spot on a page. The placeholder path hands the stream and size limits to
 * FindAndInsertImageCallback, which does the inserting. The page path measures the image, fits it
 * within MaxWidth and MaxHeight, positions it and inserts a floating shape. The object owns the
 * Image stream and disposes it in Dispose(true).
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Replacing;
using Aspose.Words.Rendering;
using System;
using System.Drawing;
using System.IO;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Signature
{
    public class AsposeWordSignatureImage : AsposeWordSignature, ISignatureImage
    {
        public Stream Image { get; }
        public double? MaxWidth { get; }
        public double? MaxHeight { get; }

        private bool disposedValue;

        public AsposeWordSignatureImage(Stream image, double? maxWidth, double? maxHeight, string placeholder) : base(placeholder)
        {
            Image = image;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        public AsposeWordSignatureImage(Stream image, double? maxWidth, double? maxHeight, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter) : base(anchor, offsetX, offsetY, pageFilter)
        {
            Image = image;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        protected override void InsertAtPlaceholder(Document document)
        {
            var options = new FindReplaceOptions()
            {
                Direction = FindReplaceDirection.Backward,
                MatchCase = false,
                FindWholeWordsOnly = true,
                ReplacingCallback = new FindAndInsertImageCallback(Image, MaxWidth, MaxHeight)
            };
            // The empty replacement text is never used, because the callback inserts the image
            // itself and returns Skip; the backward search handles matches nearer the document end
            // first.
            document.Range.Replace(Placeholder, "", options);
        }

        protected override void InsertAtPageLocation(Document doc, PageInfo pageInfo, DocumentBuilder builder)
        {
            // This reads the shared stream once to measure the image, and InsertImage reads the
            // same stream again; it is rewound before each read, as every page reuses it.
            Image.Position = 0;
            var image = System.Drawing.Image.FromStream(Image);
            Image.Position = 0;
            var (width, height) = DocumentHelpers.GetImageSize(image, MaxWidth, MaxHeight);

            var (x, y) = GetRectPosition(width, height, Anchor, OffsetX, OffsetY, pageInfo.WidthInPoints, pageInfo.HeightInPoints);

            // x is measured from the left margin and y from the top edge of the page;
            // WrapType.None lets the image float over the body text without moving it.
            builder.InsertImage(Image,
                RelativeHorizontalPosition.LeftMargin,
                x,
                RelativeVerticalPosition.Page,
                y,
                width,
                height,
                WrapType.None);
        }

        /// <summary>
        /// The stream is disposed only when safeToDispose is true; a call with false still marks
        /// the object disposed, so no later call disposes the stream.
        /// </summary>
        protected sealed override void Dispose(bool safeToDispose)
        {
            if (!disposedValue)
            {
                if (safeToDispose)
                {
                    Image?.Dispose();
                    disposedValue = true;
                }

                disposedValue = true;
            }
        }
    }
}
