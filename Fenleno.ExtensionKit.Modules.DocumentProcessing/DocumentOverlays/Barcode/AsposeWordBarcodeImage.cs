/*
 * Places a barcode image in a Word document in one of two ways, fixed by which constructor was
 * used: replacing whole-word, case-insensitive matches of a placeholder through
 * FindAndInsertImageCallback, or positioning it on a page from an anchor, offsets and the page's
 * size in points. This object holds the image stream, reads it for each insertion and disposes it
 * once.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Replacing;
using Aspose.Words.Rendering;
using System.IO;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Signature;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Barcode
{
    /// <summary>
    /// Barcode image inserted into a Word document at a page location or in place of a placeholder
    /// text, at the size the barcode was generated with; made by Factories/Barcode/AsposeWordBarcodeFactory.cs,
    /// like AsposeWordSignatureImage.
    /// </summary>
    public class AsposeWordBarcodeImage : AsposeWordBarcode, IBarcodeImage
    {
        public Stream Image { get; }
        public double Width { get; }
        public double Height { get; }
        private bool disposedValue;

        public AsposeWordBarcodeImage(Stream image, double width, double height, string placeholder) : base(placeholder)
        {
            Image = image;
            Width = width;
            Height = height;
        }

        public AsposeWordBarcodeImage(Stream image, double width, double height, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter) : base(anchor, offsetX, offsetY, pageFilter)
        {
            Image = image;
            Width = width;
            Height = height;
        }

        protected override void InsertAtPlaceholder(Document document)
        {
            var options = new FindReplaceOptions()
            {
                Direction = FindReplaceDirection.Backward,
                MatchCase = false,
                FindWholeWordsOnly = true,
                ReplacingCallback = new FindAndInsertImageCallback(Image, Width, Height)
            };
            // Width and Height reach the callback as maximum sizes, and the callback, not the
            // empty replacement text, removes the placeholder and inserts the image.
            document.Range.Replace(Placeholder, "", options);
        }

        protected override void InsertAtPageLocation(Document doc, PageInfo pageInfo, DocumentBuilder builder)
        {
            // The position is computed from float copies of the size, while InsertImage below gets
            // the double values.
            var (x, y) = GetRectPosition((float)Width, (float)Height, Anchor, OffsetX, OffsetY, pageInfo.WidthInPoints, pageInfo.HeightInPoints);
            // Rewinding lets each call read the whole image; a stream that cannot seek is read
            // from wherever it stands.
            if (Image.CanSeek) Image.Position = 0;
            builder.InsertImage(Image,
                RelativeHorizontalPosition.LeftMargin,
                x,
                RelativeVerticalPosition.Page,
                y,
                Width,
                Height,
                WrapType.None);
        }

        /// <summary>
        /// The flag is set only on a call with true, so a call with false leaves a later true call
        /// free to release the stream.
        /// </summary>
        protected sealed override void Dispose(bool safeToDispose)
        {
            if (!disposedValue && safeToDispose)
            {
                Image?.Dispose();
                disposedValue = true;
            }
        }
    }
}
