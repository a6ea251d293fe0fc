/*
 * Chooses plain-text (0) or HTML (1) formatting for an email body.
 */
namespace Fenleno.ExtensionKit.Common.Email.Config
{
    public enum EmailBodyType
    {
        PlainText = 0,
        HTML = 1
    }
}
