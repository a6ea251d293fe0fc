/*
 * Limits the watermark factory to overlays derived from PdfOverlay and ties it to one PDF
 * library's document and page types.
 */
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Watermark
{
    public abstract class PdfWatermarkFactory<D, P, O> : WatermarkFactory<O>
        where D: class
        where P : class
        where O : PdfOverlay
    {
    }
}
