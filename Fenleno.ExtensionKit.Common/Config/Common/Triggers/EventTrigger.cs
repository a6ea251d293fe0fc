/*
 * Names the object events that can start an action, numbered 0 to 4.
 */
namespace Fenleno.ExtensionKit.Common.Config.Common.Triggers
{
    public enum EventTrigger
    {
        ObjectCreated = 0,
        ObjectChanged = 1,
        ObjectChangedState = 2,
        ObjectEnteredState = 3,
        OnComment = 4
    }
}
