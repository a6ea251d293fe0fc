/*
 * Narrows SignatureFactory to PDF overlays; D and P name document and page types, but no member
 * here uses them.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Signature
{
    public abstract class PdfSignatureFactory<D, P, O> : SignatureFactory<O>
        where D : class
        where P : class
        where O : PdfOverlay
    {
    }
}
