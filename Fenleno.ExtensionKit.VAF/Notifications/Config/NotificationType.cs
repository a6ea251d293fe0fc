/*
 * Notifications sent per event or collected into a digest.
 */
namespace Fenleno.ExtensionKit.VAF.Notifications.Config
{
    public enum NotificationType
    {
        EventTriggered,
        Digest,
    }
}
