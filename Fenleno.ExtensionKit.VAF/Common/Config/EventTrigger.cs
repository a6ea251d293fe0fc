/*
 * Object events that can trigger an action: creation, state entry, change, comment.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public enum EventTrigger
    {
        ObjectCreated,
        ObjectEnterdState,
        ObjectChanged,
        OnComment
    }
}
