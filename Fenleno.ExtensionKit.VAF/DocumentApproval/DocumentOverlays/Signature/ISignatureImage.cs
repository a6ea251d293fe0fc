/*
 * An image signature, with the image as a stream and an optional maximum width and height.
 */
using System.IO;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature
{
    public interface ISignatureImage : ISignature
    {
        Stream Image { get; }

        double? MaxWidth { get; }

        double? MaxHeight { get; }
    }
}
