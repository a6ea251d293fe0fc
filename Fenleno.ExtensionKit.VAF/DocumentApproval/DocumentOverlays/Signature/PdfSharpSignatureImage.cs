/*
 * Draws an image signature onto a PDF page with PdfSharp. The stream given to the constructor is
 * kept and read on each Draw. The image is sized using the optional maximum width and height,
 * placed by the base class from the anchor and offsets, and drawn at that spot. The stream is
 * disposed together with this object.
 */
using System;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature
{
    /// <summary>
    ///     PdfSharp signature implementation for images.
    /// </summary>
    public sealed class PdfSharpSignatureImage : PdfSharpSignature, ISignatureImage
    {
        #region properties

        /// <summary>
        ///     (ISignatureImage) Image stream.
        /// </summary>
        public Stream Image { get; set; }

        /// <summary>
        ///     (ISignatureImage) Maximum width.
        /// </summary>
        public double? MaxWidth { get; set; }

        /// <summary>
        ///     (ISignatureImage) Maximum height.
        /// </summary>
        public double? MaxHeight { get; set; }

        #endregion properties

        #region constructors

        /// <summary>
        ///     Initialises an instance of class PdfSharpSignatureImage.
        /// </summary>
        /// <param name="image">Image stream.</param>
        /// <param name="maxWidth">Maximum width.</param>
        /// <param name="maxHeight">Maximum height.</param>
        /// <param name="anchor">Anchor.</param>
        /// <param name="offsetX">X offset.</param>
        /// <param name="offsetY">Y offset.</param>
        /// <param name="pageFilter">Page filter.</param>
        public PdfSharpSignatureImage(
            Stream image,
            double? maxWidth,
            double? maxHeight,
            Anchor anchor,
            float offsetX,
            float offsetY,
            PageFilter pageFilter)
            : base(anchor, offsetX, offsetY, pageFilter)
        {
            // The stream is held until Dispose, and this class does not copy it.
            Image = image;

            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        #endregion constructors

        #region methods

        /// <inheritdoc />
        public override void Draw(
            PdfPage page,
            XGraphics gfx)
        {
            // No image means no signature, so Draw returns without drawing and the null-stream
            // check in GetImage is not reached from here.
            if (Image == null) return;

            var image = GetImage(Image);

            // Item1 is used as the width and Item2 as the height, both for positioning and for
            // drawing.
            var imageSize = image.GetImageSize(MaxWidth, MaxHeight);

            // Only X and Y of this rectangle are used when drawing; the drawn size comes from
            // imageSize.
            var drawingRect = OffsetDrawingRectangle(new XSize(imageSize.Item1, imageSize.Item2), Anchor, page, OffsetX, OffsetY);

            gfx.DrawImage(image, drawingRect.X, drawingRect.Y, imageSize.Item1, imageSize.Item2);
        }

        /// <summary>
        /// Loads an image from disk, rejecting a blank path or a missing file with a plain
        /// Exception before PdfSharp reads it.
        /// </summary>
        public static XImage GetImage(string imagePath)
        {
            if (string.IsNullOrWhiteSpace(imagePath))
                throw new Exception("Empty image path.");

            if (!File.Exists(imagePath))
                throw new Exception("Image does not exist.");

            return XImage.FromFile(imagePath);
        }

        /// <summary>
        /// Loads from a stream, and a null stream raises a plain Exception before XImage.FromStream
        /// is called.
        /// </summary>
        public static XImage GetImage(Stream imageStream)
        {
            if (imageStream == null)
                throw new Exception("Empty image stream.");

            return XImage.FromStream(imageStream);
        }

        #endregion methods

        #region disposable

        /// <summary>
        /// Lets the cleanup below run once; later calls return immediately.
        /// </summary>
        private bool _disposed;

        /// <inheritdoc />
        protected override void Dispose(
            bool safeToDispose)
        {
            if (_disposed)
                return;

            // The stream is disposed only when safeToDispose is true; otherwise it is left
            // untouched.
            if (safeToDispose)
            {
                Image?.Dispose();
            }

            // Set on both paths, so a call with safeToDispose false also stops any later call from
            // disposing the stream.
            _disposed = true;
        }

        #endregion disposable
    }
}
