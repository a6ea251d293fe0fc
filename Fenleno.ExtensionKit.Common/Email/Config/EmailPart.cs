/*
 * Distinguishes an email's body (0) from an attachment (1).
 */
namespace Fenleno.ExtensionKit.Common.Email.Config
{
    public enum EmailPart
    {
        Body = 0,
        Attachment = 1
    }
}
