using Aspose.Pdf;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Signature;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Signature
{
    /// <summary>
    /// Factory used for creating signatures which are inserted to PDF documents.
    /// </summary>
    public class AsposePdfSignatureFactory : PdfSignatureFactory<Document, Page, AsposePdfOverlay> 
    {
        /// <summary>
        /// Creates a file at a given path based on a given source file with inserted
        /// overlays on it.
        /// </summary>
        /// <param name="sourceFile">A path to a source file.</param>
        /// <param name="destFile">A path to a destination file.</param>
        /// <param name="overlays">Overlays that are inserted in a source file.</param>
        public override void CreateFile(string sourceFile, string destFile, IEnumerable<AsposePdfOverlay> overlays)
            => AsposePdfHelpers.CreateFile(sourceFile, destFile, overlays);

        /// <summary>
        /// Creates a signature text with a given config for anchor, offset and border.
        /// </summary>
        /// <param name="text">A text that is to be used when generating a text overlay.</param>
        /// <param name="color">A color that is to be used when generating a text overlay.</param>
        /// <param name="size">A size that is to be used when generating a text overlay.</param>
        /// <param name="border">A border configuration that is to be used when
        /// generating a text overlay.</param>
        /// <param name="anchor">A anchor configuration that is to be used when
        /// generating a text overlay.</param>
        /// <param name="offsetX">How much should text overlay be offset from
        /// left or right border depending its its anchored. If no anchoring is
        /// defined that it offsets text from left border.</param>
        /// <param name="offsetY">How much should text overlay be offset from
        /// top or bottom border depending its its anchored. If no anchoring is
        /// defined that it offsets text from top border.</param>
        /// <param name="pageFilter">A page filter on which pages will text
        /// overlay be inserted.</param>
        /// <returns>A signature text overlay.</returns>
        public override AsposePdfOverlay CreateSignatureText(string text, Color color, float size, BorderConfig border, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
            => new AsposePdfSignatureText(text, color, size, border, anchor, offsetX, offsetY, pageFilter);

        /// <summary>
        /// Creates a signature text with a given config for a border and a placeholder.
        /// </summary>
        /// <param name="text">A text that is to be used when generating a text overlay.</param>
        /// <param name="color">A color that is to be used when generating a text overlay.</param>
        /// <param name="size">A size that is to be used when generating a text overlay.</param>
        /// <param name="placeholder">A placeholder in which the signature text will be inserted.</param>
        /// <param name="border">A border configuration that is to be used when
        /// generating a text overlay.</param>
        /// <returns>A signature text overlay.</returns>
        public override AsposePdfOverlay CreateSignatureText(string text, Color color, float size, string placeholder, BorderConfig border)
            => new AsposePdfSignatureText(text, color, size, placeholder, border);

        /// <summary>
        /// Creates a signature image with a given config for anchor and offset.
        /// </summary>
        /// <param name="image">A stream in which the object file contents are loaded.</param>
        /// <param name="maxWidth">A maximal width of an image which is used when resizing
        /// an image.</param>
        /// <param name="maxHeight">A maximal height of an image which is used when resizing
        /// an image.</param>
        /// <param name="anchor">A anchor configuration that is to be used when
        /// generating a text overlay.</param>
        /// <param name="offsetX">How much should text overlay be offset from
        /// left or right border depending its its anchored. If no anchoring is
        /// defined that it offsets text from left border.</param>
        /// <param name="offsetY">How much should text overlay be offset from
        /// top or bottom border depending its its anchored. If no anchoring is
        /// defined that it offsets text from top border.</param>
        /// <param name="pageFilter">A page filter on which pages will text
        /// overlay be inserted.</param>
        /// <returns>A signature image overlay.</returns>
        public override AsposePdfOverlay CreateSignatureImage(System.IO.Stream image, double? maxWidth, double? maxHeight, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter)
            => new AsposePdfSignatureImage(image, maxWidth, maxHeight, anchor, offsetX, offsetY, pageFilter);

        /// <summary>
        /// Creates a signature image with a given config for a placeholder.
        /// </summary>
        /// <param name="image">A stream in which the object file contents are loaded.</param>
        /// <param name="maxWidth">A maximal width of an image which is used when resizing
        /// an image.</param>
        /// <param name="maxHeight">A maximal height of an image which is used when resizing
        /// an image.</param>
        /// <param name="placeholder">A placeholder in which the signature image will be inserted.</param>
        /// <returns>A signature image overlay.</returns>
        public override AsposePdfOverlay CreateSignatureImage(System.IO.Stream image, double? maxWidth, double? maxHeight, string placeholder)
            => new AsposePdfSignatureImage(image, maxWidth, maxHeight, placeholder);
    }
}
