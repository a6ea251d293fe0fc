/*
 * Supplies the concrete overlay types for digital signatures that draw from a Stream, and writes
 * the resulting PDF. The base factory reads each signature config and calls one of the six Create
 * overloads here, chosen by signature kind (text, HTML, image) and by placement (fixed location or
 * placeholder text). Each overload only forwards its arguments to the matching overlay
 * constructor. The overlays are later handed to CreateFile, which delegates all PDF work to
 * AsposePdfHelpers.
 */
using System.Collections.Generic;
using System.IO;

using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.DigitalSignature;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

using Fenleno.ExtensionKit.Common.Image;

using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.DigitalSignature
{
    /// <summary>
    /// Fixing the overlay type to AsposePdfOverlay&lt;Stream&gt; means every overlay produced here,
    /// and every overlay CreateFile accepts, draws from a Stream.
    /// </summary>
    public class AsposePdfDigitalSignatureFactory : PdfDigitalSignatureFactory<AsposePdfOverlay<Stream>>
    {
        /// <summary>
        /// This method disposes neither the streams nor the overlays; releasing overlays is done by
        /// the base class's Dispose(overlays).
        /// </summary>
        public override void CreateFile(
            Stream sourceFile, 
            Stream destFile, 
            IEnumerable<AsposePdfOverlay<Stream>> overlays,
            ModifiedDocumentInfo docInfo
        )
        {
            AsposePdfHelpers.CreateFile(sourceFile, destFile, overlays, docInfo);
        }

        /// <summary>
        /// Reached when the config's placement is Location; the page location config goes to the
        /// text overlay unchanged, along with the certificate stream and its password.
        /// </summary>
        public override AsposePdfOverlay<Stream> CreateDigitalSignatureText(
            ObjVerEx objVerEx, 
            LocationConfig pageLocation, 
            PageSelector pageSelector, 
            int pageSpecify, 
            Stream digitalCertificate,
            string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata,
            DigitalSignatureText digitalSignatureText
        )
        {
            return new AsposePdfDigitalSignatureText(
                objVerEx, 
                pageLocation, 
                pageSelector, 
                pageSpecify, 
                digitalCertificate,
                digitalCertificatePassword,
                digitalSignatureMetadata,
                digitalSignatureText
            );
        }

        /// <summary>
        /// In this placeholder variant, placeholder is already the raw text the base class produced
        /// with ToRawText, so the overlay receives plain text rather than the config's placeholder
        /// object.
        /// </summary>
        public override AsposePdfOverlay<Stream> CreateDigitalSignatureText(
            ObjVerEx objVerEx, 
            string placeholder, 
            PageSelector pageSelector, 
            int pageSpecify, 
            Stream digitalCertificate,
            string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata,
            DigitalSignatureText digitalSignatureText
        )
        {
            return new AsposePdfDigitalSignatureText(
                objVerEx, 
                placeholder, 
                pageSelector, 
                pageSpecify, 
                digitalCertificate,
                digitalCertificatePassword,
                digitalSignatureMetadata,
                digitalSignatureText
            );
        }

        /// <summary>
        /// Builds an HTML signature at a fixed page location; pageSelector and pageSpecify are
        /// forwarded as given, and nothing here checks pageSpecify against pageSelector.
        /// </summary>
        public override AsposePdfOverlay<Stream> CreateDigitalSignatureHtml(
            ObjVerEx objVerEx, 
            LocationConfig pageLocation, 
            PageSelector pageSelector, 
            int pageSpecify, 
            Stream digitalCertificate,
            string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata,
            DigitalSignatureHtml digitalSignatureHtml
        )
        {
            return new AsposePdfDigitalSignatureHtml(
                objVerEx, 
                pageLocation, 
                pageSelector, 
                pageSpecify, 
                digitalCertificate,
                digitalCertificatePassword,
                digitalSignatureMetadata,
                digitalSignatureHtml
            );
        }

        /// <summary>
        /// Builds an HTML signature placed by placeholder text; it mirrors the location overload
        /// except for the second argument.
        /// </summary>
        public override AsposePdfOverlay<Stream> CreateDigitalSignatureHtml(
            ObjVerEx objVerEx, 
            string placeholder, 
            PageSelector pageSelector, 
            int pageSpecify, 
            Stream digitalCertificate,
            string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata,
            DigitalSignatureHtml digitalSignatureHtml
        )
        {
            return new AsposePdfDigitalSignatureHtml(
                objVerEx, 
                placeholder, 
                pageSelector, 
                pageSpecify, 
                digitalCertificate,
                digitalCertificatePassword,
                digitalSignatureMetadata,
                digitalSignatureHtml
            );
        }

        /// <summary>
        /// Builds an image signature at a fixed location; digitalSignatureImage is an ImageConfig
        /// rather than image bytes, so the overlay is handed the configuration as is.
        /// </summary>
        public override AsposePdfOverlay<Stream> CreateDigitalSignatureImage(
            ObjVerEx objVerEx, 
            LocationConfig pageLocation, 
            PageSelector pageSelector, 
            int pageSpecify, 
            Stream digitalCertificate,
            string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata,
            ImageConfig digitalSignatureImage)
        {
            return new AsposePdfDigitalSignatureImage(
                objVerEx, 
                pageLocation, 
                pageSelector, 
                pageSpecify, 
                digitalCertificate,
                digitalCertificatePassword,
                digitalSignatureMetadata,
                digitalSignatureImage
            );
        }

        /// <summary>
        /// Builds an image signature placed by placeholder text; the certificate stream is passed
        /// on as received, and nothing here copies or rewinds it.
        /// </summary>
        public override AsposePdfOverlay<Stream> CreateDigitalSignatureImage(
            ObjVerEx objVerEx, 
            string placeholder, 
            PageSelector pageSelector, 
            int pageSpecify,             
            Stream digitalCertificate,
            string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata,
            ImageConfig digitalSignatureImage)
        {
            return new AsposePdfDigitalSignatureImage(
                objVerEx, 
                placeholder, 
                pageSelector, 
                pageSpecify, 
                digitalCertificate,
                digitalCertificatePassword,
                digitalSignatureMetadata,
                digitalSignatureImage
            );
        }
    }
}
