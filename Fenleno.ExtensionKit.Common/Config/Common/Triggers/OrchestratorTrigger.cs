/*
 * Extends the event triggers with Scheduled and RunOnce, keeping the same numbers 0 to 4 for the
 * shared names.
 */
namespace Fenleno.ExtensionKit.Common.Config.Common.Triggers
{
    public enum OrchestratorTrigger
    {
        ObjectCreated = 0,

        ObjectChanged = 1,

        ObjectChangedState = 2,

        ObjectEnteredState = 3,

        OnComment = 4,

        Scheduled = 5,

        RunOnce = 6,
    }
}
