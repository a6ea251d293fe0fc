/*
 * Builds Word overlays for barcode images and writes them into a copy of a Word document. One
 * CreateBarcodeImage overload places the image by anchor, offset and page filter, and the other
 * places it at a placeholder found in the text. CreateFile then applies the resulting overlays.
 */
using Aspose.Words;
using System.Collections.Generic;
using System.IO;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Barcode;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Barcode
{
    public class AsposeWordBarcodeFactory : WordBarcodeFactory<Document, AsposeWordOverlay>
    {
        public override void CreateFile(string sourceFile, string destFile, IEnumerable<AsposeWordOverlay> overlays)
        {
            var doc = new Document(sourceFile);

            // A null overlay list yields an unchanged copy, and null entries are skipped. Overlays
            // are inserted in enumeration order into one in-memory document, which is saved once
            // at the end.
            foreach (AsposeWordOverlay overlay in overlays ?? new AsposeWordOverlay[0])
            {
                if (overlay is null)
                    continue;
                overlay.Insert(doc);
            }

            doc.Save(destFile);
        }
        public override AsposeWordOverlay CreateBarcodeImage(Stream image, double width, double height, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
        {
            return new AsposeWordBarcodeImage(image, width, height, anchor, offsetX, offsetY, pageFilter);
        }
        public override AsposeWordOverlay CreateBarcodeImage(Stream image, double width, double height, string placeholder)
        {
            return new AsposeWordBarcodeImage(image, width, height, placeholder);
        }
    }
}
