/*
 * Placement shared by text and image signatures: at an anchor corner with X and Y offsets, or at a
 * placeholder string.
 */
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature
{
    public interface ISignature
    {
        SignaturePlacement Placement { get; }

        Anchor Anchor { get; }

        float OffsetX { get; }

        float OffsetY { get; }

        string Placeholder { get; }
    }
}
