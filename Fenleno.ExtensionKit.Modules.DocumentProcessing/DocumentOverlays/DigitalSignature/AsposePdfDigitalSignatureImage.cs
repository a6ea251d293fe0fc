/*
 * Places a visible PDF signature whose appearance is an image taken from configuration. The two
 * constructors fix how the position is found: an anchor with X and Y offsets, or a placeholder
 * text in the document. Both draw methods work in the same order. They get the signature object
 * for the object version, load the image and fit its size to the configured maximum width and
 * height. Then they find the target rectangle and pass the signature, rectangle and image stream
 * to DrawSignature. Dispose releases the certificate stream given to the constructor.
 */
using Aspose.Pdf.Forms;
using MFiles.VAF.Common;
using System.IO;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Image;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.DigitalSignature
{
    /// <summary>
    /// Represents a digital signature custom appearance with image for PDF documents.
    /// </summary>
    public sealed class AsposePdfDigitalSignatureImage : AsposePdfDigitalSignature
    {
        

        /// <summary>
        /// Guards Dispose so the certificate stream is released at most once.
        /// </summary>
        private bool _disposedValue;

        
        /// <summary>
        /// Source of the appearance image and of its MaxWidth and MaxHeight limits.
        /// </summary>
        private ImageConfig DigitalSignatureImage { get; }

        
        /// <summary>
        /// Object version used both to resolve the signature details and to fetch the image.
        /// </summary>
        private ObjVerEx ObjVerEx { get; }

        /// <summary>
        /// Creates a new instance of <see cref="AsposePdfDigitalSignatureImage"/>.
        /// </summary>
        /// <param name="objVerEx"></param>
        /// <param name="pageLocation"></param>
        /// <param name="pageSelector"></param>
        /// <param name="pageSpecify"></param>
        /// <param name="digitalCertificate"></param>
        /// <param name="digitalCertificatePassword"></param>
        public AsposePdfDigitalSignatureImage(ObjVerEx objVerEx, LocationConfig pageLocation,
            PageSelector pageSelector, int pageSpecify, Stream digitalCertificate, string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata, ImageConfig digitalSignatureImage)
            : base(pageSelector, pageSpecify, pageLocation.Anchor, (float)pageLocation.Offset.X,
                  (float)pageLocation.Offset.Y, digitalCertificate, digitalCertificatePassword, digitalSignatureMetadata)
        {
            // Anchor-and-offset form; the offsets are converted to float for the base class and
            // place the rectangle used by DrawAtLocation.
            ObjVerEx = objVerEx;
            DigitalSignatureImage = digitalSignatureImage;
        }

        /// <summary>
        /// Creates a new instance of <see cref="AsposePdfDigitalSignatureImage"/>.
        /// </summary>
        /// <param name="objVerEx"></param>
        /// <param name="placeholder"></param>
        /// <param name="pageSelector"></param>
        /// <param name="pageSpecify"></param>
        /// <param name="digitalCertificate"></param>
        /// <param name="digitalCertificatePassword"></param>
        public AsposePdfDigitalSignatureImage(ObjVerEx objVerEx, string placeholder,
            PageSelector pageSelector, int pageSpecify, Stream digitalCertificate, string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata, ImageConfig digitalSignatureImage)
            : base(pageSelector, pageSpecify, placeholder, digitalCertificate, digitalCertificatePassword,
                  digitalSignatureMetadata)
        {
            // Placeholder form; the rectangle is found from the given text and used by
            // DrawAtPlaceholder.
            ObjVerEx = objVerEx;
            DigitalSignatureImage = digitalSignatureImage;
        }

        /// <inheritdoc />
        protected override void DrawAtLocation(Stream documentStream)
        {
            // Built from the certificate and metadata for this object version.
            var digitalSignature = TryGetDigitalSignature(ObjVerEx);

            // The image stream is disposed when this block ends, so DrawSignature has to finish
            // with it inside the block.
            using (var signatureImageStream = DigitalSignatureImage.GetFile(ObjVerEx))
            {
                // The decoded image is used here only to learn its pixel size; the stream itself
                // is what gets drawn.
                var signatureImageFile = System.Drawing.Image.FromStream(signatureImageStream);
                (float width, float height) size = DocumentHelpers.GetImageSize(signatureImageFile, DigitalSignatureImage.MaxWidth, DigitalSignatureImage.MaxHeight);
                // Width and height after DocumentHelpers.GetImageSize fits the image within the
                // configured maxima; they set the rectangle size.
                float width = size.width;
                float height = size.height;
                // Rectangle sized to the fitted image and placed by the anchor and offsets.
                var page = GetDigitalSignatureTextAtLocationRect(documentStream, width, height);

                // The maxima are passed again so the drawing step gets the same limits used for
                // the rectangle.
                DrawSignature(documentStream, digitalSignature, page, signatureImageStream, DigitalSignatureImage.MaxWidth, DigitalSignatureImage.MaxHeight);

            }
        }

        /// <inheritdoc />
        protected override void DrawAtPlaceholder(Stream documentStream)
        {
            var digitalSignature = TryGetDigitalSignature(ObjVerEx);

            using (var signatureImageStream = DigitalSignatureImage.GetFile(ObjVerEx))
            {
                var signatureImageFile = System.Drawing.Image.FromStream(signatureImageStream);
                (float width, float height) size = DocumentHelpers.GetImageSize(signatureImageFile, DigitalSignatureImage.MaxWidth, DigitalSignatureImage.MaxHeight);
                float width = size.width;
                float height = size.height;
                // Same steps as DrawAtLocation, except the rectangle is placed at the placeholder
                // text instead of by offsets.
                var page = GetDigitalSignatureTextAtPlaceholderRect(documentStream, width, height);

                DrawSignature(documentStream, digitalSignature, page, signatureImageStream, DigitalSignatureImage.MaxWidth, DigitalSignatureImage.MaxHeight);

            }
        }

        
        /// <summary>
        /// Only a call with true disposes the certificate stream; any call sets the flag, so later
        /// calls do nothing.
        /// </summary>
        protected override void Dispose(bool safeToDispose)
        {
            if (!_disposedValue)
            {
                if (safeToDispose)
                {
                    DigitalCertificate.Dispose();
                    _disposedValue = true;
                }
                _disposedValue = true;
            }
        }
    }
}
