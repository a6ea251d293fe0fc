/*
 * Narrows SignatureFactory to Aspose.Words overlays; the document type D is not used by any member
 * here.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Signature
{
    public abstract class WordSignatureFactory<D, O> : SignatureFactory<O>
        where D : class
        where O : AsposeWordOverlay
    {
    }
}
