/*
 * Stamps a signature image onto a PDF page in one of two ways: at a position worked out from an
 * anchor, offsets and the page size, or centered over each occurrence of a placeholder text, which
 * is blanked out first. Each draw adds the stream as an image resource of the page and opens a
 * saved graphics state. It then scales and paints the image with a transformation matrix and
 * restores the state. The stream is closed when this object is disposed.
 */
using System.IO;
using Aspose.Pdf;
using Aspose.Pdf.Operators;
using Aspose.Pdf.Text;
using Drawing = System.Drawing;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Signature
{
    public sealed class AsposePdfSignatureImage : AsposePdfSignature, ISignatureImage
    {
        /// <summary>
        /// This object owns the stream: Dispose closes it, and it is rewound before every draw so
        /// the same stream can be added to several pages or placeholders.
        /// </summary>
        private readonly Stream _image;
        private readonly double? _maxWidth;
        private readonly double? _maxHeight;
        private bool _disposed;

        public Stream Image
        {
            get => _image;
        }

        public double? MaxWidth
        {
            get => _maxWidth;
        }

        public double? MaxHeight
        {
            get => _maxHeight;
        }

        public AsposePdfSignatureImage(Stream image, double? maxWidth, double? maxHeight, string placeholder) : base(placeholder)
        {
            _image = image;
            _maxWidth = maxWidth;
            _maxHeight = maxHeight;
        }

        public AsposePdfSignatureImage(Stream image, double? maxWidth, double? maxHeight, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter) : base(anchor, offsetX, offsetY, pageFilter)
        {
            _image = image;
            _maxWidth = maxWidth;
            _maxHeight = maxHeight;
        }

        protected override void DrawAtLocation(Page page)
        {
            if (Image == null)
            {
                return;
            }

            var ximage = AddImageToPageResources(page);

            var (imgWidth, imgHeight) = DocumentHelpers.GetImageSize(ximage, MaxWidth, MaxHeight);

            // GetPageRect(true) takes page rotation into account, so anchors use the visible width
            // and height.
            var pr = page.GetPageRect(true);

            var (x, y) = GetPosition((imgWidth, imgHeight), Anchor, (OffsetX, OffsetY), ((float)pr.Width, (float)pr.Height));

            DrawImageToPage(page, ximage, imgWidth, imgHeight, x, y);
        }

        protected override void DrawAtPlaceholder(Page page)
        {
            if (Image == null)
            {
                return;
            }

            var tfa = new TextFragmentAbsorber(Placeholder);
            page.Accept(tfa);

            foreach (var tf in tfa.TextFragments)
            {
                // Spaces of the same length hide the placeholder, and the image is then centered
                // on the fragment's rectangle.
                tf.Text = new string(' ', Placeholder.Length);

                // A new image resource is added for each match, so a page with three placeholders
                // holds three copies.
                var ximage = AddImageToPageResources(page);

                var (imgWidth, imgHeight) = DocumentHelpers.GetImageSize(ximage, MaxWidth, MaxHeight);

                // For example, XIndent 50, fragment width 120 and image width 80 give x = 50 + 20
                // = 70.
                var x = tf.Position.XIndent + (tf.Rectangle.Width - imgWidth) / 2d;
                var y = tf.Position.YIndent + (tf.Rectangle.Height - imgHeight) / 2d;

                DrawImageToPage(page, ximage, imgWidth, imgHeight, (float)x, (float)y);
            }
        }

        private XImage AddImageToPageResources(Page page)
        {
            // Rewinding lets a stream already read by an earlier draw be added again; a stream
            // that cannot seek is read from wherever it stands.
            if (Image.CanSeek)
            {
                Image.Position = 0;
            }

            page.Resources.Images.Add(Image);
            // DrawImageToPage closes this GSave with a GRestore, so the two methods must be called
            // as a pair and in this order.
            page.Contents.Add(new GSave());

            // Aspose image collections are indexed from 1, so index Count selects the image just
            // added.
            return page.Resources.Images[page.Resources.Images.Count];
        }

        private static void DrawImageToPage(Page page, XImage ximage, float imgWidth, float imgHeight, float x, float y)
        {
            // Position and size are truncated to whole units, so an x of 70.6 becomes 70.
            var rect = Rectangle.FromRect(new Drawing.Rectangle((int)x, (int)y, (int)imgWidth, (int)imgHeight));

            // The matrix scales the unit image square to the rectangle's size and moves its
            // lower-left corner to (LLX, LLY); an 80×40 image at (70, 500) gives [80, 0, 0, 40,
            // 70, 500].
            var matrix = new Matrix(new double[] { rect.URX - rect.LLX, 0, 0, rect.URY - rect.LLY, rect.LLX, rect.LLY });

            page.Contents.Add(new ConcatenateMatrix(matrix));
            page.Contents.Add(new Do(ximage.Name));
            page.Contents.Add(new GRestore());
        }

        protected override void Dispose(bool safeToDispose)
        {
            if (_disposed)
            {
                return;
            }

            // A call with false releases nothing and leaves the flag unset, so a later call with
            // true still closes the stream.
            if (safeToDispose)
            {
                Image?.Dispose();
                _disposed = true;
            }
        }
    }
}
