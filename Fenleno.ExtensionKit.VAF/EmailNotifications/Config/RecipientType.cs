/*
 * How recipients are given: dynamically, as a user or as a group.
 */
namespace Fenleno.ExtensionKit.VAF.EmailNotifications.Config
{
    public enum RecipientType
    {
        Dynamic,
        User,
        Group
    }
}
