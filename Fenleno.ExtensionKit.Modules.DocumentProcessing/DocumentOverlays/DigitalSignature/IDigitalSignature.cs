using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.DigitalSignature
{
    /// <summary>
    /// Interface that is shared between all specific DigitalSignature implementations
    /// </summary>
    public interface IDigitalSignature
    {
        /// <summary>
        /// Where the signature goes; Anchor and the offsets position it relative to that placement.
        /// </summary>
        SignaturePlacement Placement { get; }

        Anchor Anchor { get; }

        float OffsetX { get; }

        float OffsetY { get; }

        string Placeholder { get; }
    }
}
