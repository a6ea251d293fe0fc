/*
 * Whether recipients share one email or each gets a separate email.
 */
namespace Fenleno.ExtensionKit.VAF.Notifications.Config
{
    public enum EmailSendType
    {
        SingleEmail,
        SeparateEmails
    }
}
