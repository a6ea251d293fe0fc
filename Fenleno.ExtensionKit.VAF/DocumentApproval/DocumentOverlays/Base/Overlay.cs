using System;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base
{
    /// <summary>
    /// Abstraction that represents a document overlay that can be applied to a document during conversion or preview.
    /// </summary>
    public abstract class Overlay : IDisposable
    {
        
        /// <summary>
        /// Which pages an overlay applies to; each base constructor sets it.
        /// </summary>
        public PageFilter PageFilter { get; set; }
        
        /// <summary>
        /// Gets the x and y positioning for a rect of specific size inside a page defined by the <see cref="Anchor"/>, offset and page size.
        /// </summary>
        /// <param name="width">Width of the rect to position</param>
        /// <param name="height">Height of the rect to position</param>
        /// <param name="position">Relative position</param>
        /// <param name="offsetX">Horizontal offset</param>
        /// <param name="offsetY">Vertical Offset</param>
        /// <param name="pageWidth">Width of the page</param>
        /// <param name="pageHeight">Height of the page</param>
        /// <returns></returns>
        protected abstract (float x, float y) GetRectPosition(float width, float height, Anchor position, float offsetX, float offsetY, float pageWidth, float pageHeight);

        #region IDisposable
        
        /// <summary>
        /// Each subclass releases its own resources here; the public Dispose always passes true.
        /// </summary>
        protected abstract void Dispose(bool safeToDispose);
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        public void Dispose()
        {
            // There is no finalizer here, so this is the only route into Dispose(bool).
            Dispose(true);
        }
        
        #endregion
        
    }
}
