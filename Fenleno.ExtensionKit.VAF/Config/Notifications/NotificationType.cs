/*
 * Whether a notification is sent when an event fires or is collected into a digest.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Notifications
{
    public enum NotificationType
    {
        EventTriggered = 0,
        Digest = 1
    }
}
