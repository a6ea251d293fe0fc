using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Models
{
    /// <summary>
    /// Draws an image scaled to fit the optional width and height limits, placed at an anchor on
    /// the page.
    /// </summary>
    public sealed class ImageSignature : Signature, IDisposable
    {
        private bool Disposed;

        public XImage Image { get; set; }
        public double? MaxWidth { get; set; }
        public double? MaxHeight { get; set; }

        public ImageSignature(XImage image, double? maxWidth, double? maxHeight, 
            PdfHelpers.Anchor position, XSize offset, PdfHelpers.PageFilter pageFilter) 
            : base(position, offset, pageFilter)
        {
            Image = image;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        public override void Draw(PdfPage page, XGraphics gfx)
        {
            // An absent image draws nothing.
            if (Image == null) return;
            var size = CalculateImageSize(Image, MaxWidth, MaxHeight);
            var rect = PositionDrawingRectangle(size, Position, page, Offset);
            gfx.DrawImage(Image, rect.X, rect.Y, size.Width, size.Height);
        }

        /// <summary>
        /// Uses one scale factor for both axes so the aspect ratio is kept. With a 200-point-wide
        /// image and MaxWidth 100, the factor is 0.5 and the point size is halved. With neither
        /// limit, the point size is unchanged, and a limit above the point size enlarges the image.
        /// </summary>
        private static XSize CalculateImageSize(XImage image, double? maxWidth = null, double? maxHeight = null)
        {
            var width = 1.0;
            var height = 1.0;
            if (maxWidth.HasValue) width = maxWidth.Value / image.PointWidth;
            if (maxHeight.HasValue) height = maxHeight.Value / image.PointHeight;
            var ratio = Math.Min(width, height); // max allowed ratio
            return new XSize(ratio * image.PointWidth, ratio * image.PointHeight);
        }

        private void Dispose(bool disposing)
        {
            // Repeated calls do nothing.
            if (Disposed) return;
            if (disposing)
            {
                Image?.Dispose();
            }
            Disposed = true;
        }
        public sealed override void Dispose()
        {
            Dispose(true);
        }
    }
}
