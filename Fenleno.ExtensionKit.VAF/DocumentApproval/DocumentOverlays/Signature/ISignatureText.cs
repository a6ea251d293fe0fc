/*
 * A text signature, with settable text, colour and size.
 */
using System.Drawing;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature
{
    public interface ISignatureText : ISignature
    {
        string Text { get; set; }

        Color Color { get; set; }

        float Size { get; set; }
    }
}
