using System;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Actions;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Triggers
{
    /// <summary>
    /// Maps a rule's configured trigger type to a new trigger instance; each call returns a fresh
    /// object.
    /// </summary>
    public static class TriggersFactory
    {
        public static ITrigger CreateTrigger(TriggerBasedRule rule)
        {
            // A null rule yields a null trigger, which falls to the default branch and throws.
            var trigger = rule?.Trigger;
            switch (trigger)
            {
                case Trigger.ObjCreated:
                    return new ObjCreatedTrigger();
                case Trigger.ObjEnterState:
                    return new ObjEnteredStateTrigger();
                case Trigger.ObjChangedState:
                    return new ObjChangedStateTrigger();
                case Trigger.ObjLeftState:
                    return new ObjLeftStateTrigger();
                case Trigger.OnDemand:
                    return new OnDemandTrigger();
                case Trigger.ObjOnComment:
                    return new ObjOnCommentTrigger();
                case Trigger.ObjChanged:
                    return new ObjChangedTrigger();
                case Trigger.ObjMetadataChanged:
                    return new ObjMetadataChangedTrigger();
                // Any trigger value not listed here, including a missing rule, is rejected with an
                // exception instead of being silently skipped.
                default:
                    throw new Exception("Unsupported trigger " + rule?.Trigger);
            }
        }
    }
}
