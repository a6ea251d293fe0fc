/*
 * Builds signature overlays for an object from signature configs. Its results have the overlay
 * type that CreateFile and Dispose accept.
 */
using MFilesAPI;
using System.Collections.Generic;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Signature
{
    public interface ISignatureFactory<O> : IFactory<O>
        where O : Overlay
    {
        IEnumerable<O> CreateSignatures(ObjID obj, Vault vault, IEnumerable<SignatureConfig> configs);
    }
}
