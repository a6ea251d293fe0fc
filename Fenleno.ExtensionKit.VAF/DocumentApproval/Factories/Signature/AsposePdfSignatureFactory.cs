/*
 * Adapts the generic signature factory to Aspose.Pdf. Each Create method wraps configured
 * signature settings in an Aspose PDF overlay, and CreateFile hands the source path, destination
 * path and overlays to AsposePdfHelpers, which writes the stamped copy. The overlays these methods
 * return are the type CreateFile accepts, so the output of SignatureFactory.CreateSignatures can
 * be passed straight to it.
 */
using System.Collections.Generic;
using Aspose.Pdf;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;
using Color = System.Drawing.Color;


namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Signature
{
    public class AsposePdfSignatureFactory : PdfSignatureFactory<Document, Page, Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base.AsposePdfOverlay>
    {
        public override void CreateFile(string sourceFile, string destFile, IEnumerable<Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base.AsposePdfOverlay> overlays)
        {
            // Loading, drawing and saving all happen inside AsposePdfHelpers; this method adds no
            // checks of its own on the paths or the overlays.
            AsposePdfHelpers.CreateFile(sourceFile, destFile, overlays);
        }

        public override Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base.AsposePdfOverlay CreateSignatureText(string text, Color color, float size, BorderConfig border, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
        {
            return new AsposePdfSignatureText(text, color, size, border, anchor, offsetX, offsetY, pageFilter);
        }

        /// <summary>
        /// The placeholder overloads take no colour, size, anchor or page filter; the signature's
        /// position is tied to the placeholder text instead.
        /// </summary>
        public override Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base.AsposePdfOverlay CreateSignatureText(string text, string placeholder, BorderConfig border)
        {
            return new AsposePdfSignatureText(text, placeholder, border);
        }

        public override Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base.AsposePdfOverlay CreateSignatureImage(System.IO.Stream image, double? maxWidth, double? maxHeight, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
        {
            return new AsposePdfSignatureImage(image, maxWidth, maxHeight, anchor, offsetX, offsetY, pageFilter);
        }

        public override Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base.AsposePdfOverlay CreateSignatureImage(System.IO.Stream image, double? maxWidth, double? maxHeight, string placeholder)
        {
            return new AsposePdfSignatureImage(image, maxWidth, maxHeight, placeholder);
        }
    }
}
