/*
 * Maps a rule's configured Trigger value to a new ITrigger instance on every call. Callers use
 * that instance to decide whether a source object matches the rule.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Common.Triggers
{
  public static class TriggersFactory
  {
    public static ITrigger CreateTrigger(TriggerBasedRule rule)
    {
      // The null-conditional operator sends a null rule to the default branch, which throws
      // instead of returning null.
      switch (rule?.Trigger)
      {
        // Orchestrated, run-once and scheduled rules all map to OnDemandTrigger rather than to an
        // object-event trigger.
        case Trigger.Orchestrated:
        case Trigger.RunOnce:
        case Trigger.Scheduled:
          return new OnDemandTrigger();
        case Trigger.ObjectCreated:
          return new ObjCreatedTrigger();
        case Trigger.ObjectChanged:
          return new ObjChangedTrigger();
        case Trigger.ObjectChangedState:
          return new ObjChangedStateTrigger();
        case Trigger.ObjectEnteredState:
          return new ObjEnteredStateTrigger();
        case Trigger.ObjectLeftState:
          return new ObjLeftStateTrigger();
        case Trigger.OnComment:
          return new ObjOnCommentTrigger();
        case Trigger.ObjectMetadataChanged:
          return new ObjMetadataChangedTrigger();
        case Trigger.ObjectDeleted:
          return new ObjDeletedTrigger();
        case Trigger.ObjectDestroyed:
          return new ObjDestroyedTrigger();
        default:
          throw new System.Exception($"Unsupported trigger {rule?.Trigger}");
      }
    }
  }
}
