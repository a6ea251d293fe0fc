/*
 * Narrows the signature factory to PDF overlays and adds no members.
 */
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.DigitalSignature
{
    public abstract class PdfDigitalSignatureFactory<O> : DigitalSignatureFactory<O> 
        where O : PdfOverlay
    {
    }
}
