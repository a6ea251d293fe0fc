/*
 * Adds a PKCS#7 digital signature to a PDF held in a stream, placed either at an anchor with
 * offsets or over a placeholder text on a chosen page. Each of the two constructors fixes the
 * placement mode, and Draw passes the stream to the subclass method for that mode. The protected
 * helpers let a subclass build the signature with TryGetDigitalSignature, find a rectangle with
 * one of the two rect methods, and sign with DrawSignature, which writes the signed PDF back into
 * the same stream. Every step picks its page through GetDigitalSignaturePageNumber, so the page
 * rules sit in one place.
 */
using Aspose.Pdf;
using Aspose.Pdf.Forms;
using Aspose.Pdf.Text;
using MFiles.VAF.Common;
using NLog;
using System;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.DigitalSignature
{
    public abstract class AsposePdfDigitalSignature : AsposePdfOverlay<Stream>, IDigitalSignature
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        protected abstract void DrawAtLocation(Stream documentStream);
        protected abstract void DrawAtPlaceholder(Stream documentStream);

        public Stream DigitalCertificate { get; }
        public string DigitalCertificatePassword { get; }
        public DigitalSignatureMetadata DigitalSignatureMetadata { get; }

        public SignaturePlacement Placement { get; }

        // Used for Location
        public Anchor Anchor { get; }
        public float OffsetX { get; }
        public float OffsetY { get; }

        // Used for Placeholder text field
        public string Placeholder { get; }

        public PageSelector PageSelector { get; }
        /// <summary>
        /// PageSpecify is a 1-based page number, read only when PageSelector is Specify, and
        /// checked against the page count when the page is chosen.
        /// </summary>
        public int PageSpecify { get; }

        /// <summary>
        /// Placeholder mode; Anchor and the offsets keep their default values. In both constructors
        /// the base overlay gets PageFilter.All, while the signature page itself is picked by
        /// PageSelector and PageSpecify.
        /// </summary>
        protected AsposePdfDigitalSignature(PageSelector pageSelector, int pageSpecify, string placeholder,
            Stream digitalCertificate, string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata) : base(PageFilter.All)
        {
            Placement = SignaturePlacement.Placeholder;

            PageSelector = pageSelector;
            PageSpecify = pageSpecify;
            DigitalCertificate = digitalCertificate;
            DigitalCertificatePassword = digitalCertificatePassword;
            DigitalSignatureMetadata = digitalSignatureMetadata;

            Placeholder = placeholder;
        }

        /// <summary>
        /// Location mode; Placeholder stays null here.
        /// </summary>
        protected AsposePdfDigitalSignature(PageSelector pageSelector, int pageSpecify, Anchor anchor, float offsetX, float offsetY,
            Stream digitalCertificate, string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata) : base(PageFilter.All)
        {
            Placement = SignaturePlacement.Location;

            PageSelector = pageSelector;
            PageSpecify = pageSpecify;
            DigitalCertificate = digitalCertificate;
            DigitalCertificatePassword = digitalCertificatePassword;
            DigitalSignatureMetadata = digitalSignatureMetadata;

            Anchor = anchor;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        public override void Draw(Stream documentStream)
        {
            // Each constructor sets one of the two handled values, so the throw only guards
            // against other enum values.
            switch (Placement)
            {
                case SignaturePlacement.Location:
                    DrawAtLocation(documentStream);
                    break;

                case SignaturePlacement.Placeholder:
                    DrawAtPlaceholder(documentStream);
                    break;

                default:
                    throw new DigitalSignatureException($"Unsupported signature placement {Placement}");
            }
        }

        protected void DrawSignature(Stream documentStream, PKCS7 digitalSignature, System.Drawing.Rectangle rect, Stream signatureImage = null,
            int? maxWidth = null, int? maxHeight = null)
        {
            // The same stream is both input and output: it is bound here and overwritten by Save
            // before the facade is disposed at the end of the using block.
            using (var pdfSignature = new Aspose.Pdf.Facades.PdfFileSignature())
            {
                // Bind PDF document
                pdfSignature.BindPdf(documentStream);

                // Without an image the appearance is left at the library's default.
                if (signatureImage != null)
                {
                    pdfSignature.SignatureAppearanceStream = signatureImage;
                }

                // Get the signature page
                var pageNumber = GetDigitalSignaturePageNumber(pdfSignature.Document);

                // Sign the document
                pdfSignature.Sign(pageNumber, true, rect, digitalSignature);

                // Save the signed document
                pdfSignature.Save(documentStream);
            }
        }

        /// <summary>
        /// When the certificate cannot be loaded, the out value stays null and null is returned, so
        /// callers must check the result before signing.
        /// </summary>
        protected virtual PKCS7 TryGetDigitalSignature(ObjVerEx objVerEx, bool showProperties = false)
        {
            if (TryGetDigitalCertificate(objVerEx, DigitalCertificate, DigitalCertificatePassword, out var digitalCertificate))
            {
                digitalCertificate.ShowProperties = false;
            }

            return digitalCertificate;
        }

        protected bool TryGetDigitalCertificate(ObjVerEx objVerEx, Stream certFile, string certPassword, out PKCS7 digitalCertificate)
        {
            digitalCertificate = null;

            try
            {
                // Any exception from the PKCS7 constructor or the metadata getters lands in the
                // catch below. Missing metadata gives empty Reason, ContactInfo and Location, and
                // Date is the local time of this call.
                var certificate = new PKCS7(certFile, certPassword)
                {
                    Reason = DigitalSignatureMetadata?.GetReason(objVerEx) ?? string.Empty,
                    ContactInfo = DigitalSignatureMetadata?.GetContact(objVerEx) ?? string.Empty,
                    Location = DigitalSignatureMetadata?.GetLocation(objVerEx) ?? string.Empty,
                    Date = DateTime.Now
                };

                digitalCertificate = certificate;

                return true;
            }
            catch (Exception e)
            {
                // The error is only logged as a warning, and the caller learns of it only through
                // the false return.
                Logger.Warn(e, "Failed to load digital certificate for digital signature action");
            }

            return false;
        }

        public System.Drawing.Rectangle GetDigitalSignatureTextAtLocationRect(Stream documentStream, float width, float height)
        {
            // The document is loaded only to measure the page and is not saved back.
            var document = new Document(documentStream);

            var pageNumber = GetDigitalSignaturePageNumber(document);
            var pdPage = document.Pages[pageNumber];
            var pageRect = pdPage.GetPageRect(true);

            // Anchor and offsets go through GetRectPosition with the page size from
            // GetPageRect(true). The float result is truncated to ints, so (100.7, 50.2) becomes
            // (100, 50).
            var pos = GetRectPosition(width, height, Anchor, OffsetX, OffsetY, (float)pageRect.Width, (float)pageRect.Height);

            return new System.Drawing.Rectangle((int)pos.x, (int)pos.y, (int)width, (int)height);
        }

        public System.Drawing.Rectangle GetDigitalSignatureTextAtPlaceholderRect(Stream documentStream, float width, float height)
        {
            var document = new Document(documentStream);

            var pageNumber = GetDigitalSignaturePageNumber(document);
            var pdPage = document.Pages[pageNumber];

            // Only the first match of the placeholder text on the selected page is used, and any
            // other matches stay as they are.
            var textAbsorber = new TextFragmentAbsorber(Placeholder);
            pdPage.Accept(textAbsorber);

            var textField = textAbsorber.TextFragments.FirstOrDefault();
            if (textField == null)
            {
                throw new DigitalSignatureException($"Placeholder {Placeholder} on page {pageNumber} was not found.");
            }

            // Let's clear this field
            textField.Text = "";

            // The rectangle starts at the placeholder position. For example, a
            // placeholder at (100,200) with a 150x50 size gives (100,200).
            var x = textField.Position.XIndent;
            var y = textField.Position.YIndent;

            // The blanked placeholder is written back into the same stream, so later steps that
            // read the stream see the text removed.
            document.Save(documentStream);

            // Width and height come from the caller, not from the size of the placeholder text.
            return new System.Drawing.Rectangle((int)x, (int)y, (int)width, (int)height);
        }

        public int GetDigitalSignaturePageNumber(Document document)
        {
            var pageNumber = -1;

            switch (PageSelector)
            {
                case PageSelector.First:
                    pageNumber = 1;
                    break;

                case PageSelector.Last:
                    // Example: Last on a 5-page document gives 5, while Specify with 7 on the same
                    // document throws below. A null document makes Last yield -1.
                    pageNumber = document?.Pages?.Count ?? -1;
                    break;

                case PageSelector.Specify:
                    pageNumber = PageSpecify;
                    break;

                default:
                    throw new DigitalSignatureException($"Unrecognized PageSelector option: {PageSelector}");
            }

            // With a null document, the upper-bound comparison against a null count is false, so
            // only the lower bound can reject the page.
            if (pageNumber < 1 || pageNumber > document?.Pages?.Count)
            {
                throw new DigitalSignatureException($"Cannot set digital signature of page {PageSpecify} when it does not exist");
            }

            return pageNumber;
        }
    }
}
