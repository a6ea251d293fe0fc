/*
 * Adapts the generic signature factory to PDFsharp. Location-based text and image signatures
 * become PDFsharp overlays, and CreateFile delegates loading, drawing and saving to
 * PdfSharpHelpers. Placeholder placement throws NotSupportedException; when reached through
 * SignatureFactory.CreateSignatures that exception is caught and logged, so such a configuration
 * is skipped without stopping the other signatures.
 */
using System.Collections.Generic;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;
using PdfSharp.Pdf;
using System.Drawing;
using System.IO;


namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Signature
{
    public class PdfSharpSignatureFactory : PdfSignatureFactory<PdfDocument, PdfPage, PdfSharpOverlay>
    {
        public override void CreateFile(string sourceFile, string destFile, IEnumerable<PdfSharpOverlay> overlays)
        {
            PdfSharpHelpers.CreateFile(sourceFile, destFile, overlays);
        }

        public override PdfSharpOverlay CreateSignatureText(string text, Color color, float size, BorderConfig border, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
        {
            return new PdfSharpSignatureText(text, color, size, border, anchor, offsetX, offsetY, pageFilter);
        }

        public override PdfSharpOverlay CreateSignatureImage(System.IO.Stream image, double? maxWidth, double? maxHeight, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
        {
            return new PdfSharpSignatureImage(image, maxWidth, maxHeight, anchor, offsetX, offsetY, pageFilter);
        }

        /// <summary>
        /// Throws for every input, including a null placeholder; placeholder placement is
        /// implemented by the Aspose factories.
        /// </summary>
        public override PdfSharpOverlay CreateSignatureText(string text, string placeholder, BorderConfig border)
        {
            throw new System.NotSupportedException("Placeholder-based signature placement is not yet supported.");
        }

        /// <summary>
        /// Same rule as the text overload: the image stream passed here is neither read nor
        /// disposed by this method.
        /// </summary>
        public override PdfSharpOverlay CreateSignatureImage(System.IO.Stream image, double? maxWidth, double? maxHeight, string placeholder)
        {
            throw new System.NotSupportedException("Placeholder-based signature placement is not yet supported.");
        }
    }
}
