/*
 * Creates Aspose.Words watermark overlays and stamps them onto Word documents. CreateTextWatermark
 * and CreateImageWatermark each wrap their inputs in an AsposeWordWatermark marked with the
 * matching watermark type. CreateFile then loads the source stream into a document, lets each
 * overlay insert itself in enumeration order, and saves the result to the destination stream.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Aspose.Words;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Watermark;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Watermark
{
    public class AsposeWordWatermarkFactory : WordWatermarkFactory<AsposeWordOverlay>
    {
        public override void CreateFile(Stream sourceFile, Stream destFile, IEnumerable<AsposeWordOverlay> overlays, ModifiedDocumentInfo docInfo)
        {
            // With no overlays the document is still loaded and re-saved, so an RTF input, for
            // example, comes out as DOCX.
            var sourceAsposeDocument = new Document(sourceFile);

            foreach (var overlay in overlays)
            {
                // Overlays are applied one after another to the same document, so later overlays
                // see the changes made by earlier ones.
                overlay.Insert(sourceAsposeDocument);
            }

            // Legacy DOC input stays DOC; every other load format is written as DOCX.
            sourceAsposeDocument.Save(destFile, sourceAsposeDocument.OriginalLoadFormat == LoadFormat.Doc ? SaveFormat.Doc : SaveFormat.Docx);
        }

        public override AsposeWordOverlay CreateTextWatermark(
            string text,
            Color color,
            float size,
            PageFilter pageFilter)
        {
            // size becomes the overlay's font size; no image, size limits or opacity are set for
            // text.
            return new AsposeWordWatermark(
                pageFilter,
                text: text,
                color: color,
                fontSize: size,
                watermarkType: WatermarkType.Text
            );
        }

        public override AsposeWordOverlay CreateImageWatermark(
            Stream image,
            double? maxWidth,
            double? maxHeight,
            int opacity,
            PageFilter pageFilter)
        {
            // Image watermarks do not draw text, but the overlay still takes a color, so black is
            // supplied.
            var color = Color.Black; // Default color for image watermark
            // maxWidth and maxHeight are passed on as given, even when null, and fontSize is 0
            // because no text is drawn; the image stream is handed over without being read here.
            return new AsposeWordWatermark(pageFilter, watermarkType: WatermarkType.Image, imageStream: image, maxWidth: maxWidth, maxHeight: maxHeight, opacity: opacity, fontSize: 0, text: null, color: color);
        }
    }
}
