/*
 * Narrows the barcode factory to PDF overlays. D and P are only constrained to reference types,
 * and the class adds no members.
 */
using System.Security.Permissions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Barcode
{
    public abstract class PdfBarcodeFactory<D, P, O> : BarcodeFactory<O>
        where D : class
        where P : class
        where O : PdfOverlay
    {
    }
}
