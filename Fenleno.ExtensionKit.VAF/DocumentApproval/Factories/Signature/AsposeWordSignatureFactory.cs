/*
 * Adapts the generic signature factory to Aspose.Words documents. The Create methods wrap
 * configuration values in Word overlay objects, and CreateFile loads the source document, lets
 * each overlay insert itself, and saves the result to the destination path. Unlike the PDF
 * factories, it needs no page type and does its file handling itself rather than through a helper
 * class.
 */
using System.Collections.Generic;
using Aspose.Words;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature;
using System.Drawing;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Signature
{
    public class AsposeWordSignatureFactory : WordSignatureFactory<Document, Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base.AsposeWordOverlay>
    {
        public override void CreateFile(string sourceFile, string destFile, IEnumerable<Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base.AsposeWordOverlay> overlays)
        {
            Document doc = new Document(sourceFile);
            // A null overlay collection is treated as empty, so the document is still loaded and
            // saved to destFile without changes; null entries are skipped.
            foreach (var overlay in overlays ?? new Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base.AsposeWordOverlay[0])
            {
                if (overlay == null)
                    continue;
                // Overlays are inserted in enumeration order, each working on the same in-memory
                // document before a single save.
                overlay.Insert(doc);
            }
            // Aspose.Words picks the output format from the extension of destFile.
            doc.Save(destFile);
        }

        public override Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base.AsposeWordOverlay CreateSignatureImage(System.IO.Stream image, double? maxWidth, double? maxHeight, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
        {
            return new AsposeWordSignatureImage(image, maxWidth, maxHeight, anchor, offsetX, offsetY, pageFilter);
        }

        public override Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base.AsposeWordOverlay CreateSignatureImage(System.IO.Stream image, double? maxWidth, double? maxHeight, string placeholder)
        {
            return new AsposeWordSignatureImage(image, maxWidth, maxHeight, placeholder);
        }

        public override Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base.AsposeWordOverlay CreateSignatureText(string text, Color color, float size, BorderConfig border, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
        {
            return new AsposeWordSignatureText(text, color, size, border, anchor, offsetX, offsetY, pageFilter);
        }

        public override Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base.AsposeWordOverlay CreateSignatureText(string text, string placeholder, BorderConfig border)
        {
            return new AsposeWordSignatureText(text, placeholder, border);
        }
    }
}
