using Aspose.Pdf;
using Aspose.Pdf.Operators;
using Aspose.Pdf.Text;
using System.IO;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;
using PageFilter = Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.PageFilter;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Barcode
{
    /// <summary>
    /// Represents a barcode image overlay for PDF documents using Aspose.Pdf.
    /// </summary>
    public sealed class AsposePdfBarcodeImage : AsposePdfBarcode, IBarcodeImage
    {
        private bool disposedValue;

        /// <inheritdoc/>
        public Stream Image { get; }
        /// <inheritdoc/>
        public double Width { get; }
        /// <inheritdoc/>
        public double Height { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsposePdfBarcodeImage"/> class with specified placeholder.
        /// </summary>
        /// <param name="image">The image stream.</param>
        /// <param name="width">The width of the barcode.</param>
        /// <param name="height">The height of the barcode.</param>
        /// <param name="placeholder">The placeholder text.</param>
        public AsposePdfBarcodeImage(Stream image, double width, double height, string placeholder) : base(placeholder)
        {
            Image = image;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsposePdfBarcodeImage"/> class with specified anchor and offsets.
        /// </summary>
        /// <param name="image">The image stream.</param>
        /// <param name="width">The width of the barcode.</param>
        /// <param name="height">The height of the barcode.</param>
        /// <param name="anchor">The anchor position.</param>
        /// <param name="offsetX">The horizontal offset.</param>
        /// <param name="offsetY">The vertical offset.</param>
        /// <param name="pageFilter">Filter for which pages to apply the overlay.</param>
        public AsposePdfBarcodeImage(Stream image, double width, double height, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
            : base(anchor, offsetX, offsetY, pageFilter)
        {
            Image = image;
            Width = width;
            Height = height;
        }

        /// <inheritdoc/>
        protected override void DrawAtLocation(Page page)
        {
            // A missing image is skipped quietly so the page stays unchanged instead of failing
            // the whole document.
            if (Image == null) return;

            // Add image to page's resources
            XImage img = AddImageToPageResources(page);

            // Get image's size and position based on the page's size
            var (width, height) = DocumentHelpers.GetImageSize(img, Width, Height);
            // Page size comes from the page rectangle with rotation taken into account, so anchors
            // follow the page as it is displayed.
            var rect = page.GetPageRect(true);
            var (x, y) = GetPosition((width, height), Anchor, (OffsetX, OffsetY), ((float)rect.Width, (float)rect.Height));

            // Draw image to page
            DrawImageToPage(page, img, width, height, x, y);
        }
        /// <inheritdoc/>
        protected override void DrawAtPlaceholder(Page page)
        {
            if (Image == null) return;

            // Search for placeholder's instances
            var absorber = new TextFragmentAbsorber(Placeholder);
            // The absorber only collects fragments from this page, so one overlay instance must be
            // drawn on each page separately.
            page.Accept(absorber);

            // Iterate through the placeholders and draw image if found
            foreach (TextFragment fragment in absorber.TextFragments)
            {
                // Clear the placeholder's text
                fragment.Text = new string(' ', Placeholder.Length);

                // Add image to page's resources
                XImage img = AddImageToPageResources(page);

                // Get image's size based on the page's size
                var (width, height) = DocumentHelpers.GetImageSize(img, Width, Height);
                // Centres the image on the fragment, e.g. a 100-wide fragment at XIndent 50 with
                // an 80-wide image gives x = 50 + 10 = 60.
                double x = fragment.Position.XIndent + (fragment.Rectangle.Width - width) / 2;
                double y = fragment.Position.YIndent + (fragment.Rectangle.Height - height) / 2;

                // Draw image to page
                DrawImageToPage(page, img, width, height, (float)x, (float)y);
            }
        }
        /// <summary>
        /// Adds the image to the page's resources.
        /// </summary>
        /// <param name="page">The page to add the image to.</param>
        /// <returns>The added image.</returns>
        private XImage AddImageToPageResources(Page page)
        {
            // Add image to page's resources
            if (Image.CanSeek) Image.Position = 0;
            page.Resources.Images.Add(Image);

            // Save the current state
            page.Contents.Add(new GSave());

            // Aspose.Pdf resource collections are indexed from 1, so Count is the image added just
            // above. The GSave pushed before returning must be matched by the GRestore in
            // DrawImageToPage, so the two methods are always called in pairs.
            return page.Resources.Images[page.Resources.Images.Count];
        }

        /// <summary>
        /// Draws the image to the page.
        /// </summary>
        /// <param name="page">The page to draw the image on.</param>
        /// <param name="ximage">The image to draw.</param>
        /// <param name="imgWidth">The width of the image.</param>
        /// <param name="imgHeight">The height of the image.</param>
        /// <param name="x">The x-coordinate of the image.</param>
        /// <param name="y">The y-coordinate of the image.</param>
        private static void DrawImageToPage(Page page, XImage ximage, float imgWidth, float imgHeight, float x, float y)
        {
            // Casting to int truncates fractional points, so position and size may shift by up to
            // one point.
            Rectangle rect = Rectangle.FromRect(new System.Drawing.Rectangle((int)x, (int)y, (int)imgWidth, (int)imgHeight));

            // Using ConcatenateMatrix (concatenate matrix operator) to define how image must be placed
            page.Contents.Add(new ConcatenateMatrix(new Matrix(new[] { rect.URX - rect.LLX, 0, 0, rect.URY - rect.LLY, rect.LLX, rect.LLY })));

            // Using Do operator to draw image
            page.Contents.Add(new Do(ximage.Name));

            // Restore the saved state
            page.Contents.Add(new GRestore());
        }

        /// <inheritdoc/>
        protected override void Dispose(bool safeToDispose)
        {
            // Only the first disposing call releases the stream, and it does so only when called
            // with true; the image stream is owned by this overlay and is closed with it.
            if (disposedValue || !safeToDispose) return;
            
            Image?.Dispose();

            disposedValue = true;
        }
    }
}
