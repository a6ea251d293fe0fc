/*
 * Whether a signature is text or an image.
 */
namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config
{
    public enum SignatureType
    {
        Text,
        Image
    }
}
