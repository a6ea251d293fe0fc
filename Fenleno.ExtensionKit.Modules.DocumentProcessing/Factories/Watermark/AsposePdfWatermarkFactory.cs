using Aspose.Pdf;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Watermark;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Watermark
{
    /// <summary>
    /// Factory used for creating watermarks which are inserted to PDF documents.
    /// </summary>
    public class AsposePdfWatermarkFactory : PdfWatermarkFactory<Document, Page, AsposePdfOverlay>
    {
        /// <summary>
        /// Creates a text watermark.
        /// </summary>
        /// <param name="pageFilter">A page filter which filters pages into which
        /// the watermark will be inserted.</param>
        /// <param name="text">Text that is will be used to generate watermark</param>
        /// <param name="color">Color in which the watermark will be created.</param>
        /// <param name="size">Size of the watermark.</param>
        /// <returns>A watermark.</returns>
        public override AsposePdfOverlay CreateWatermark(PageFilter pageFilter, string text, Color color, float size)
            => new AsposePdfWatermark(pageFilter, text, color, size);

        /// <summary>
        /// Creates a file at a given path based on a given source file with inserted
        /// overlays on it.
        /// </summary>
        /// <param name="sourceFile">A path to a source file.</param>
        /// <param name="destFile">A path to a destination file.</param>
        /// <param name="overlays">Overlays that are inserted in a source file.</param>
        public override void CreateFile(string sourceFile, string destFile, IEnumerable<AsposePdfOverlay> overlays)
            => AsposePdfHelpers.CreateFile(sourceFile, destFile, overlays);
    }
}
