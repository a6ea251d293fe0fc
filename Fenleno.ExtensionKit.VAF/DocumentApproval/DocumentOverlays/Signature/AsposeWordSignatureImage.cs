using System;
using System.Drawing;
using System.IO;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Replacing;
using Aspose.Words.Rendering;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;
using Image = System.Drawing.Image;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature
{
    /// <summary>
    /// Class representing image signature overlay used for AsposeWords.
    /// </summary>
    /// <seealso cref="AsposeWordSignature" />
    public class AsposeWordSignatureImage : AsposeWordSignature, ISignatureImage
    {
        private bool _disposed;

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>Image.</value>
        public Stream Image { get; }

        /// <summary>
        /// Gets the maximum width of the image.
        /// </summary>
        /// <value>The maximum width of the image.</value>
        public double? MaxWidth { get; }

        /// <summary>
        /// Gets the maximum height of the image.
        /// </summary>
        /// <value>The maximum height of the image.</value>
        public double? MaxHeight { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsposeWordSignatureImage" /> class for <see cref="SignaturePlacement.Placeholder"/> placement.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="maxWidth">The maximum width.</param>
        /// <param name="maxHeight">The maximum height.</param>
        /// <param name="placeholder">The placeholder.</param>
        public AsposeWordSignatureImage(Stream image, double? maxWidth, double? maxHeight, string placeholder)
            : base(placeholder)
        {
            Image = image;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsposeWordSignatureImage" /> class for <see cref="SignaturePlacement.Location"/> placement.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="maxWidth">The maximum width.</param>
        /// <param name="maxHeight">The maximum height.</param>
        /// <param name="anchor">The anchor.</param>
        /// <param name="offsetX">The offset x.</param>
        /// <param name="offsetY">The offset y.</param>
        /// <param name="pageFilter">The page filter.</param>
        public AsposeWordSignatureImage(Stream image, double? maxWidth, double? maxHeight, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
            : base(anchor, offsetX, offsetY, pageFilter)
        {
            Image = image;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        /// <summary>
        /// Method to insert the image at placeholder.
        /// </summary>
        /// <param name="document">Document in which the image will be inserted.</param>
        protected override void InsertAtPlaceholder(Document document)
        {
            // The search runs backward, ignores case and matches whole words only. The callback
            // inserts the image at each match, and the empty replacement removes the placeholder
            // text.
            var options = new FindReplaceOptions
            {
                Direction = FindReplaceDirection.Backward,
                MatchCase = false,
                FindWholeWordsOnly = true,
                ReplacingCallback = new FindAndInsertImageCallback(Image, MaxWidth, MaxHeight),
            };

            document.Range.Replace(Placeholder, "", options);
        }

        /// <summary>
        /// Method to insert the image at specific document location.
        /// </summary>
        /// <param name="doc">Document in which the image will be inserted.</param>
        /// <param name="pageInfo">Information about a page.</param>
        /// <param name="builder">The builder.</param>
        protected override void InsertAtPageLocation(Document doc, PageInfo pageInfo, DocumentBuilder builder)
        {
            // The stream is read once here to measure the image and read again by InsertImage.
            // It is rewound before each read, so both reads see the whole image on every page
            // of the loop that reuses the same stream.
            Image.Position = 0;
            var (width, height) = DocumentHelpers.GetImageSize(System.Drawing.Image.FromStream(Image), MaxWidth, MaxHeight);

            // Width and height are already capped by MaxWidth and MaxHeight, so the anchor maths
            // uses the final drawn size.
            var (x, y) = GetRectPosition(width, height,
                Anchor, OffsetX, OffsetY,
                pageInfo.WidthInPoints, pageInfo.HeightInPoints);

            // X is measured from the left margin and Y from the page edge, so the horizontal
            // result includes the margin width on top of GetRectPosition's page-based value.
            Image.Position = 0;
            builder.InsertImage(Image, RelativeHorizontalPosition.LeftMargin, x,
                RelativeVerticalPosition.Page, y, width, height, WrapType.None);
        }

        /// <summary>
        /// Releases the image stream.
        /// </summary>
        /// <param name="safeToDispose">Whether managed resources may be disposed.</param>
        protected sealed override void Dispose(bool safeToDispose)
        {
            // Repeated Dispose calls are ignored, so the shared stream is disposed at most once.
            if (_disposed)
                return;

            // Only a managed dispose releases the image stream. A finalizer path must not touch
            // other managed objects.
            if (safeToDispose)
                Image?.Dispose();

            _disposed = true;
        }
    }
}
