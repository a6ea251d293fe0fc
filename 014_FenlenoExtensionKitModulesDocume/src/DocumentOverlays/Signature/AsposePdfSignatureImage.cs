using System.IO;
using Aspose.Pdf;
using Aspose.Pdf.Operators;
using Aspose.Pdf.Text;
using Drawing = System.Drawing;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Signature
{
    /// <summary>
    /// Signature image drawn by Aspose.Pdf, on this part's base, for Factories/Signature/AsposePdfSignatureFactory.cs
    /// (007 holds an older copy in DocumentApproval/DocumentOverlays/Signature/AsposePdfSignatureImage.cs).
    /// </summary>
    public sealed class AsposePdfSignatureImage : AsposePdfSignature, ISignatureImage
    {
        private readonly Stream _image;
        private readonly double? _maxWidth;
        private readonly double? _maxHeight;
        private bool _disposed;

        public Stream Image => _image;

        public double? MaxWidth => _maxWidth;

        public double? MaxHeight => _maxHeight;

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

            var pr = page.GetPageRect(true);

            var (x, y) = GetRectPosition(imgWidth, imgHeight, Anchor, OffsetX, OffsetY, (float)pr.Width, (float)pr.Height);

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
                // The placeholder is blanked with spaces, so the fragment keeps its rectangle, which
                // centres the image.
                tf.Text = new string(' ', Placeholder.Length);

                var ximage = AddImageToPageResources(page);

                var (imgWidth, imgHeight) = DocumentHelpers.GetImageSize(ximage, MaxWidth, MaxHeight);

                var x = tf.Position.XIndent + (tf.Rectangle.Width - imgWidth) / 2d;
                var y = tf.Position.YIndent + (tf.Rectangle.Height - imgHeight) / 2d;

                DrawImageToPage(page, ximage, imgWidth, imgHeight, (float)x, (float)y);
            }
        }

        private XImage AddImageToPageResources(Page page)
        {
            if (Image.CanSeek) Image.Position = 0;
            page.Resources.Images.Add(Image);
            page.Contents.Add(new GSave());

            // Resource collections are 1-based, so index Count is the image just added.
            return page.Resources.Images[page.Resources.Images.Count];
        }

        private static void DrawImageToPage(Page page, XImage ximage, float imgWidth, float imgHeight, float x, float y)
        {
            var rect = Rectangle.FromRect(new Drawing.Rectangle((int)x, (int)y, (int)imgWidth, (int)imgHeight));

            // The unit image square is scaled to the rectangle and moved to its lower-left corner.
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

            if (safeToDispose)
            {
                Image?.Dispose();
                _disposed = true;
            }
        }
    }
}
