/*
 * Action triggers: object events, plus scheduled and run-once execution.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public enum Trigger
    {
        ObjectCreated,
        ObjectEnteredState,
        ObjectChanged,
        OnComment,
        Scheduled,
        RunOnce
    }
}
