using System;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base
{
    /// <summary>
    /// Represents a type that can be placed as an overlay on a document.
    /// </summary>
    public abstract class Overlay : IDisposable
    {
        /// <summary>
        /// Indicates which pages to apply the overlay on.
        /// </summary>
        public DocumentProcessing.Config.PageFilter PageFilter { get; set; }

        /// <summary>
        /// Calculates the overlay's position on the page.
        /// </summary>
        /// <param name="width">The overlay width.</param>
        /// <param name="height">The overlay height.</param>
        /// <param name="position">The overlay's position.</param>
        /// <param name="offsetX">The horizontal offset.</param>
        /// <param name="offsetY">The vertical offset.</param>
        /// <param name="pageWidth">The page width.</param>
        /// <param name="pageHeight">The page height.</param>
        /// <returns>The calculated position.</returns>
        protected abstract (float x, float y) GetRectPosition(float width, float height, DocumentProcessing.Config.Anchor position, float offsetX, float offsetY, float pageWidth, float pageHeight);

        /// <inheritdoc/>
        protected abstract void Dispose(bool safeToDispose);
        /// <inheritdoc/>
        public void Dispose() => Dispose(true);
    }
}
