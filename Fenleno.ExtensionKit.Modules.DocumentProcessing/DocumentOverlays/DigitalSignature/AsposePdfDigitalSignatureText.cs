/*
 * Places a visible PDF signature drawn as text, with labels, font and date format from
 * configuration. The two constructors choose positioning by anchor and offsets or by placeholder
 * text. Each draw method first builds the signature object with its text appearance and returns
 * without drawing if none can be made. It then sizes the rectangle from the configured signature
 * width and from a height computed by GetBorderHeight. Finally it calls DrawSignature with no
 * image. The height allows for the optional location, reason and contact lines the appearance can
 * show.
 */
using Aspose.Pdf.Forms;
using MFiles.VAF.Common;
using System.IO;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.DigitalSignature
{
    /// <summary>
    /// Represents a digital signature custom appearance with text for PDF documents.
    /// </summary>
    public sealed class AsposePdfDigitalSignatureText : AsposePdfDigitalSignature
    {


        /// <summary>
        /// Makes Dispose release the certificate stream at most once.
        /// </summary>
        private bool _disposedValue;

        
        /// <summary>
        /// Text settings: labels, font, date format, signature width and which optional lines to
        /// show.
        /// </summary>
        private DigitalSignatureText DigitalSignatureText { get; }

        
        /// <summary>
        /// Object version used to fill the signature details and to decide which optional lines
        /// count toward the height.
        /// </summary>
        private ObjVerEx ObjVerEx { get; }

        /// <summary>
        /// Creates a new instance of <see cref="AsposePdfDigitalSignatureText"/>.
        /// </summary>
        /// <param name="objVerEx"></param>
        /// <param name="pageLocation"></param>
        /// <param name="pageSelector"></param>
        /// <param name="pageSpecify"></param>
        /// <param name="digitalCertificate"></param>
        /// <param name="digitalCertificatePassword"></param>
        /// <param name="digitalSignatureMetadata"></param>
        /// <param name="digitalSignatureText"></param>
        public AsposePdfDigitalSignatureText(ObjVerEx objVerEx, LocationConfig pageLocation,
            PageSelector pageSelector, int pageSpecify, Stream digitalCertificate, string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata, DigitalSignatureText digitalSignatureText)
            : base(pageSelector, pageSpecify, pageLocation.Anchor, (float)pageLocation.Offset.X,
                  (float)pageLocation.Offset.Y, digitalCertificate, digitalCertificatePassword, digitalSignatureMetadata)
        {
            // Anchor-and-offset form, used by DrawAtLocation.
            ObjVerEx = objVerEx;
            DigitalSignatureText = digitalSignatureText;
        }

        /// <summary>
        /// Creates a new instance of <see cref="AsposePdfDigitalSignatureText"/>.
        /// </summary>
        /// <param name="objVerEx"></param>
        /// <param name="placeholder"></param>
        /// <param name="pageSelector"></param>
        /// <param name="pageSpecify"></param>
        /// <param name="digitalCertificate"></param>
        /// <param name="digitalCertificatePassword"></param>
        /// <param name="digitalSignatureMetadata"></param>
        /// <param name="digitalSignatureText"></param>
        public AsposePdfDigitalSignatureText(ObjVerEx objVerEx, string placeholder,
            PageSelector pageSelector, int pageSpecify, Stream digitalCertificate, string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata, DigitalSignatureText digitalSignatureText)
            : base(pageSelector, pageSpecify, placeholder, digitalCertificate, digitalCertificatePassword,
                  digitalSignatureMetadata)
        {
            // Placeholder form, used by DrawAtPlaceholder.
            ObjVerEx = objVerEx;
            DigitalSignatureText = digitalSignatureText;
        }

        
        protected override void DrawAtLocation(Stream documentStream)
        {
            // Passing true asks for the signature properties to be shown as text in the
            // appearance.
            var digitalSignature = TryGetDigitalSignature(ObjVerEx, true);
            // Null when no certificate could be prepared; nothing is drawn then.
            if (digitalSignature is null)
                return;

            // Width comes straight from configuration; height comes from the number of text lines.
            var page = GetDigitalSignatureTextAtLocationRect(documentStream, DigitalSignatureText.SignatureWidth, GetBorderHeight(ObjVerEx));

            // No image stream and no size limits are passed, because the appearance is text only.
            DrawSignature(documentStream, digitalSignature, page, null, null, null);
        }

        
        protected override void DrawAtPlaceholder(Stream documentStream)
        {
            var digitalSignature = TryGetDigitalSignature(ObjVerEx, true);
            if (digitalSignature is null)
                return;

            // Same sizing as DrawAtLocation, but positioned at the placeholder text.
            var page = GetDigitalSignatureTextAtPlaceholderRect(documentStream, DigitalSignatureText.SignatureWidth, GetBorderHeight(ObjVerEx));

            DrawSignature(documentStream, digitalSignature, page, null, null, null);
        }

        /// <summary>
        /// Gets the base signature through TryGetDigitalCertificate and adds the text appearance;
        /// returns null when that call fails.
        /// </summary>
        protected override PKCS7 TryGetDigitalSignature(ObjVerEx objVerEx, bool showProperties = false)
        {
            if (!TryGetDigitalCertificate(ObjVerEx, DigitalCertificate, DigitalCertificatePassword, out var certificate))
                return null;

            // Each optional line is shown only when configuration turns it on and the signature
            // has a value for it, so an empty reason adds no bare label. The single DateTimeFormat
            // setting feeds both the date format and the local date format.
            certificate.CustomAppearance = new SignatureCustomAppearance
            {
                DateSignedAtLabel = DigitalSignatureText.DateLabel,
                DateTimeFormat = DigitalSignatureText.DateTimeFormat,
                DateTimeLocalFormat = DigitalSignatureText.DateTimeFormat,
                DigitalSignedLabel = DigitalSignatureText.DigitalSignedLabel,
                FontFamilyName = DigitalSignatureText.FontFamily,
                FontSize = DigitalSignatureText.FontSize,
                ShowContactInfo = !string.IsNullOrEmpty(certificate.ContactInfo) && DigitalSignatureText.ShowContactInfo,
                ContactInfoLabel = DigitalSignatureText.ContactInfoLabel,
                ShowLocation = !string.IsNullOrEmpty(certificate.Location) && DigitalSignatureText.ShowLocation,
                LocationLabel = DigitalSignatureText.LocationLabel,
                ShowReason = !string.IsNullOrEmpty(certificate.Reason) && DigitalSignatureText.ShowReason,
                ReasonLabel = DigitalSignatureText.ReasonLabel
            };
            // Set after the appearance is built; both draw methods pass true.
            certificate.ShowProperties = showProperties;

            return certificate;
        }

        /// <summary>
        /// Reserves two lines of FontSize + 2 each, then adds one more such line for every optional
        /// field that is turned on and has a value. Example: FontSize 10 gives (10 + 2) * 2 = 24;
        /// with location and reason shown and filled, 24 + 12 + 12 = 48.
        /// </summary>
        private int GetBorderHeight(ObjVerEx objVerEx)
        {
            int borderHeight = (DigitalSignatureText.FontSize + 2) * 2;
            if (DigitalSignatureText.ShowLocation)
            {
                // If DigitalSignatureMetadata is null, the condition fails and the line is not
                // counted.
                if (!string.IsNullOrEmpty(DigitalSignatureMetadata?.GetLocation(objVerEx)))
                    borderHeight += DigitalSignatureText.FontSize + 2;
            }
            if (DigitalSignatureText.ShowReason)
            {
                if (!string.IsNullOrEmpty(DigitalSignatureMetadata?.GetReason(objVerEx)))
                    borderHeight += DigitalSignatureText.FontSize + 2;
            }
            if (DigitalSignatureText.ShowContactInfo)
            {
                if (!string.IsNullOrEmpty(DigitalSignatureMetadata?.GetContact(objVerEx)))
                    borderHeight += DigitalSignatureText.FontSize + 2;
            }
            return borderHeight;
        }
        
        /// <summary>
        /// Only a call with true disposes the certificate stream; the flag is set either way, so
        /// repeat calls do nothing.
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
