/*
 * Narrows the barcode factory to Word overlays. D is only constrained to a reference type, and no
 * members are added.
 */
using System.Security.Permissions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Barcode
{
    public abstract class WordBarcodeFactory<D, O> : BarcodeFactory<O>
        where D : class
        where O : AsposeWordOverlay
    {
    }
}
