/*
 * Email body format: plain text or HTML.
 */
namespace Fenleno.ExtensionKit.VAF.EmailNotifications.Config
{
    public enum EmailBodyType
    {
        PlainText,
        HTML
    }
}
