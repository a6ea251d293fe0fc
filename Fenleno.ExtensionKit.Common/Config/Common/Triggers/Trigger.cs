/*
 * Adds Orchestrated as 7 to the orchestrator set, and shared names keep identical numbers across
 * all three enums.
 */
namespace Fenleno.ExtensionKit.Common.Config.Common.Triggers
{
    public enum Trigger
    {
        ObjectCreated = 0,

        ObjectChanged = 1,

        ObjectChangedState = 2,

        ObjectEnteredState = 3,

        OnComment = 4,

        Scheduled = 5,

        RunOnce = 6,

        Orchestrated = 7
    }
}
