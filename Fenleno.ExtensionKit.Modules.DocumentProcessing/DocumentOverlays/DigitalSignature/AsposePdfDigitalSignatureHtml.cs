using Aspose.Html;
using Aspose.Html.Converters;
using Aspose.Html.IO;
using Aspose.Html.Rendering;
using Aspose.Html.Rendering.Image;
using Aspose.Html.Saving;
using Aspose.Pdf.Forms;
using MFiles.VAF.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.DigitalSignature
{
    /// <summary>
    /// Represents a digital signature custom appearance with html for PDF documents.
    /// </summary>
    public sealed class AsposePdfDigitalSignatureHtml : AsposePdfDigitalSignature
    {
        


        private bool _disposedValue;

        
        private DigitalSignatureHtml DigitalSignatureHtml { get; }

        
        private ObjVerEx ObjVerEx { get; }

        /// <summary>
        /// Creates a new instance of <see cref="AsposePdfDigitalSignatureHtml"/>.
        /// </summary>
        /// <param name="objVerEx"></param>
        /// <param name="pageLocation"></param>
        /// <param name="pageSelector"></param>
        /// <param name="pageSpecify"></param>
        /// <param name="digitalCertificate"></param>
        /// <param name="digitalCertificatePassword"></param>
        /// <param name="digitalSignatureMetadata"></param>
        /// <param name="digitalSignatureHtml"></param>
        public AsposePdfDigitalSignatureHtml(ObjVerEx objVerEx, LocationConfig pageLocation,
            PageSelector pageSelector, int pageSpecify, Stream digitalCertificate, string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata, DigitalSignatureHtml digitalSignatureHtml)
            : base(pageSelector, pageSpecify, pageLocation.Anchor, (float)pageLocation.Offset.X,
                  (float)pageLocation.Offset.Y, digitalCertificate, digitalCertificatePassword, digitalSignatureMetadata)
        {
            ObjVerEx = objVerEx;
            DigitalSignatureHtml = digitalSignatureHtml;
        }

        /// <summary>
        /// Creates a new instance of <see cref="AsposePdfDigitalSignatureHtml"/>.
        /// </summary>
        /// <param name="objVerEx"></param>
        /// <param name="placeholder"></param>
        /// <param name="pageSelector"></param>
        /// <param name="pageSpecify"></param>
        /// <param name="digitalCertificate"></param>
        /// <param name="digitalCertificatePassword"></param>
        /// <param name="digitalSignatureMetadata"></param>
        /// <param name="digitalSignatureHtml"></param>
        public AsposePdfDigitalSignatureHtml(ObjVerEx objVerEx, string placeholder,
            PageSelector pageSelector, int pageSpecify, Stream digitalCertificate, string digitalCertificatePassword,
            DigitalSignatureMetadata digitalSignatureMetadata, DigitalSignatureHtml digitalSignatureHtml)
            : base(pageSelector, pageSpecify, placeholder, digitalCertificate, digitalCertificatePassword,
                  digitalSignatureMetadata)
        {
            ObjVerEx = objVerEx;
            DigitalSignatureHtml = digitalSignatureHtml;
        }

        /// <inheritdoc />
        protected override void DrawAtLocation(Stream documentStream)
        {
            // The base class returns null when no signature object can be built; nothing is
            // drawn then.
            var digitalSignature = TryGetDigitalSignature(ObjVerEx);
            if (digitalSignature == null)
                return;

            using (MemoryStreamProvider memoryProvider = new MemoryStreamProvider())
            {
                // The HTML is rendered to a bitmap whose page size fits the content, so the image
                // size below reflects the rendered markup rather than a fixed page.
                GenerateStreamFromString(GetHtmlContent(DigitalSignatureHtml.HtmlContent, digitalSignature), memoryProvider);
                // The provider gets one stream per rendered page; only the first is used, so HTML
                // that spans several pages shows just its first page.
                var stream = memoryProvider.Streams.FirstOrDefault();
                var image = Image.FromStream(stream);
                (float width, float height) size = DocumentHelpers.GetImageSize(image, DigitalSignatureHtml.MaxWidth, DigitalSignatureHtml.MaxHeight);
                float width = size.width;
                float height = size.height;

                // The rectangle is computed from the scaled size, while DrawSignature receives the
                // configured maximums as well.
                var page = GetDigitalSignatureTextAtLocationRect(documentStream, width, height);

                DrawSignature(documentStream, digitalSignature, page, stream, DigitalSignatureHtml.MaxWidth, DigitalSignatureHtml.MaxHeight);

            }
        }

        /// <inheritdoc />
        protected override void DrawAtPlaceholder(Stream documentStream)
        {
            // Same flow as DrawAtLocation; only the way the target rectangle is found differs.
            var digitalSignature = TryGetDigitalSignature(ObjVerEx);
            if (digitalSignature == null)
                return;

            using (MemoryStreamProvider memoryProvider = new MemoryStreamProvider())
            {

                GenerateStreamFromString(GetHtmlContent(DigitalSignatureHtml.HtmlContent, digitalSignature), memoryProvider);
                var stream = memoryProvider.Streams.FirstOrDefault();
                var image = Image.FromStream(stream);
                (float width, float height) size = DocumentHelpers.GetImageSize(image, DigitalSignatureHtml.MaxWidth, DigitalSignatureHtml.MaxHeight);
                float width = size.width;
                float height = size.height;

                // The placeholder text in the document decides where the rectangle goes; width and
                // height come from the rendered HTML.
                var page = GetDigitalSignatureTextAtPlaceholderRect(documentStream, width, height);

                DrawSignature(documentStream, digitalSignature, page, stream, DigitalSignatureHtml.MaxWidth, DigitalSignatureHtml.MaxHeight);

            }
        }

        

        /// <summary>
        /// Renders HTML to BMP images written into the given provider. The "." base URI is the
        /// folder that relative links in the markup resolve against.
        /// </summary>
        private static void GenerateStreamFromString(string htmlContent, ICreateStreamProvider streamProvider)
        {
            using (HTMLDocument document = new HTMLDocument(htmlContent, "."))
            {
                ImageSaveOptions options = new ImageSaveOptions(ImageFormat.Bmp);
                // Both flags let the output page grow or shrink to the content, so no fixed page
                // size crops or pads the signature image.
                options.PageSetup.PageLayoutOptions = PageLayoutOptions.FitToContentWidth | PageLayoutOptions.FitToContentHeight;
                Converter.ConvertHTML(document, options, streamProvider);
            }
        }

        /// <summary>
        /// Gets the interpreted html placeholder content.
        /// </summary>
        /// <param name="htmlContent"></param>
        /// <param name="digitalSignature"></param>
        /// <returns></returns>
        public string GetHtmlContent(EkPlaceholderText htmlContent, PKCS7 digitalSignature)
        {
            // The certificate is loaded again from the stored bytes and password to read its
            // subject for the @Certificate...@ tokens.
            var cert = new X509Certificate2(DigitalCertificate.ToByteArray(), DigitalCertificatePassword);
            // Turns the subject into a key/value map. For example "CN=Jo; O=Acme" gives {CN: Jo,
            // O: Acme}, which later fills @CertificateCN@ and @CertificateO@. Each part is split
            // on '=', so a value with its own '=' keeps only the text before it, and a repeated
            // key keeps only its first value.
            var subjectAttributes = cert.SubjectName.Decode(X500DistinguishedNameFlags.UseSemicolons)?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)?.Select(certAttr => certAttr.Split('=')).GroupBy(s => s[0].Trim()).ToDictionary(g => g.Key, g => g.First()[1].Trim())
                ?? new Dictionary<string, string>();

            // Vault placeholders are expanded first; the signature and certificate tokens are
            // replaced in the text that results.
            var content = htmlContent.ExpandTextSafe(ObjVerEx);

            // Date and time tokens use the current culture, except @SignatureDateTime@, which uses
            // the invariant culture so it reads the same on every server.
            content = content?.Replace("@SignatureLocation@", digitalSignature.Location)
                ?.Replace("@SignatureContact@", digitalSignature.ContactInfo)
                ?.Replace("@SignatureReason@", digitalSignature.Reason)
                ?.Replace("@SignatureDate@", digitalSignature.Date.ToShortDateString())
                ?.Replace("@SignatureLongDate@", digitalSignature.Date.ToLongDateString())
                ?.Replace("@SignatureTime@", digitalSignature.Date.ToShortTimeString())
                ?.Replace("@SignatureLongTime@", digitalSignature.Date.ToLongTimeString())
                ?.Replace("@SignatureDateTime@", digitalSignature.Date.ToString(System.Globalization.CultureInfo.InvariantCulture))
                ;

            // The general @CertificateSubject@ tokens are replaced before the per-attribute loop.
            // Otherwise a key named "Subject" could match them first.
            content = content?.Replace("@CertificateSubject@", cert.SubjectName.Decode(X500DistinguishedNameFlags.UseCommas))
                ?.Replace("@CertificateSubjectNewLines@", cert.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines))
                ?.Replace("@CertificateSubjectSemicolons@", cert.SubjectName.Decode(X500DistinguishedNameFlags.UseSemicolons));

            // Tokens whose names are not keys of the subject map stay in the HTML unchanged.
            foreach (var item in subjectAttributes)
                content = content?.Replace("@Certificate" + item.Key + "@", item.Value);

            return content;
        }

        
        /// <summary>
        /// Disposes the certificate stream only on explicit dispose. A finalizer call just marks
        /// this instance as disposed.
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


    /// <summary>
    /// Collects every stream the HTML converter asks for, so the caller can read them after
    /// conversion and dispose them all at once.
    /// </summary>
    internal sealed class MemoryStreamProvider : ICreateStreamProvider, IDisposable
    {
        public List<MemoryStream> Streams { get; } = new List<MemoryStream>();

        /// <summary>
        /// Creates a stream object.
        /// </summary>
        /// <param name="name">
        /// The name for a stream.
        /// In the current implementation this parameter is null or empty always.
        /// </param>
        /// <param name="extension">
        /// The stream extension.
        /// Image extension is suitable for this method because
        /// the ImageSaveOptions class uses this method to create the image stream
        /// if the converter should save an HTML document into images.
        /// Should not be null or empty.
        /// </param>
        /// <returns>
        /// Returns a stream for writing a data.
        /// </returns>
        public Stream GetStream(string name, string extension)
        {
            MemoryStream docStream = new MemoryStream();
            Streams.Add(docStream);
            return docStream;
        }
        /// <summary>
        /// Creates a stream object for a specified document page.
        /// </summary>
        /// <param name="name">
        /// The name for a stream.
        /// In the current implementation this parameter is null or empty always.
        /// </param>
        /// <param name="extension">
        /// The stream extension.
        /// PDF extension is suitable for this method because
        /// the PdfSaveOptions class uses this method to create the document stream
        /// if the converter should save an HTML document into PDF.
        /// Should not be null or empty.
        /// </param>
        /// <param name="page">
        /// The 0-based number of the document page.
        /// </param>
        /// <returns>
        /// Returns a stream for writing a data.
        /// </returns>
        public Stream GetStream(string name, string extension, int page)
        {
            MemoryStream docStream = new MemoryStream();
            Streams.Add(docStream);
            return docStream;
        }

        /// <summary>
        /// Releases a stream object.
        /// </summary>
        /// <param name="stream">
        /// The stream is releasing.
        /// The saving class that uses this provider should call this method
        /// when the stream is no longer needed.
        /// </param>
        public void ReleaseStream(Stream stream)
        {

        }

        /// <summary>
        /// Disposing the provider also closes the image stream that was passed to DrawSignature, so
        /// drawing has to finish inside the using block.
        /// </summary>
        public void Dispose()
        {
            foreach (var memoryStream in Streams)
            {
                memoryStream.Dispose();
            }
        }
    }
}
