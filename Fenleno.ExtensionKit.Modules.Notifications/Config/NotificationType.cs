/*
 * Lists the two ways a notification can be sent: per event, or as a digest.
 */
namespace Fenleno.ExtensionKit.Modules.Notifications.Config
{
    public enum NotificationType
    {
        EventTriggered,
        Digest
    }
}
